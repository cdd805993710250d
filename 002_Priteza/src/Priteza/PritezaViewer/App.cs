using System;

namespace Priteza.PritezaViewer
{
    public static class App
    {
        /// <summary>
        /// Starts the viewer with no document, or with the file given on the command line.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var viewer = new Viewer();
            viewer.DocumentManager.Close();
            if (args.Length > 0)
            {
                viewer.DocumentManager.Open(args[0]);
            }
            viewer.Run(viewer.UIManager.MainWindow);
        }
    }
}
