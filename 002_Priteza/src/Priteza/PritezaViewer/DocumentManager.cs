using System;
using System.IO;
using System.Linq;
using System.Windows;
using Priteza.PritezaViewer.Document;
using Priteza.PritezaViewer.Layout;

namespace Priteza.PritezaViewer
{
    /// <summary>
    /// Opens documents with the provider for their extension and shows the provider's layout.
    /// </summary>
    public class DocumentManager
    {
        private readonly NoDocumentLayout m_noDocumentLayout = new NoDocumentLayout();

        public DocumentManager(params IViewerDocumentProvider[] providers)
        {
            Providers = providers;
        }

        public IViewerDocumentProvider[] Providers { get; private set; }

        public ViewerLayout ActiveLayout { get; private set; }

        public void Open(string path)
        {
            IViewerDocumentProvider provider = Providers.FirstOrDefault(p => string.Equals(p.Name, Path.GetExtension(path), StringComparison.OrdinalIgnoreCase));
            IViewerDocument document;
            try
            {
                if (provider == null)
                {
                    throw new NotSupportedException("The file type is not supported.");
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    document = provider.Read(stream);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot open " + path + ":\n" + e.Message, "Priteza Viewer", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Show(provider.Layout, document);
        }

        public void Close()
        {
            Show(m_noDocumentLayout, null);
        }

        private void Show(ViewerLayout layout, IViewerDocument document)
        {
            if (ActiveLayout != null)
            {
                ActiveLayout.Deactivate();
            }
            ActiveLayout = layout;
            Viewer.Instance.UIManager.MainWindow.Content = layout;
            layout.Activate(document);
        }
    }
}
