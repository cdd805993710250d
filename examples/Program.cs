namespace Examples
{
    /// <summary>
    /// Runs one short example for each library of the program.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            AlphaExample.Run();
            GalmeRelExample.Run();
            PanoramaExample.Run();
        }
    }
}
