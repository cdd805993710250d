using System;
using System.Drawing;
using System.IO;
using Priteza.Framework.Panorama;
using Priteza.Framework.Util;

namespace Examples
{
    /// <summary>
    /// Builds a small cubic panorama, writes it to a .vipr file and reads it back.
    /// </summary>
    public static class PanoramaExample
    {
        private static IClonableReadOnlyStream<Stream> Jpeg(Color color)
        {
            using (var bitmap = new Bitmap(16, 16))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(color);
                return PanoramaFile.ClonableReadOnlyStreamFromImage(bitmap, 90);
            }
        }

        private static PanoramaImagesSet Cube(int dim)
        {
            return new PanoramaImagesSet(Jpeg(Color.FromArgb(0, 0, 255 / dim)), Jpeg(Color.FromArgb(128 / dim, 128 / dim, 128 / dim)),
                Jpeg(Color.FromArgb(255 / dim, 0, 0)), Jpeg(Color.FromArgb(255 / dim, 255 / dim, 0)),
                Jpeg(Color.FromArgb(0, 255 / dim, 0)), Jpeg(Color.FromArgb(0, 255 / dim, 255 / dim)), true);
        }

        public static void Run()
        {
            Console.WriteLine("== Panorama file");
            var path = Path.Combine(Path.GetTempPath(), "example" + PanoramaFile.EXTENSION);
            using (var file = new PanoramaFile { Name = "Example bathroom", Author = "Examples" })
            {
                file.AddCubicVariation("Daylight", Jpeg(Color.White), Cube(1));
                file.AddCubicVariation("Day and night", Jpeg(Color.Gray), Cube(1), Cube(3));
                file.AddTileInfo(1, "Brand", "Series", "T-100", "Floor", "30x30", 12f, 13f, "m2", 25f, 325f);
                using (var output = File.Create(path))
                {
                    file.Save(output);
                }
            }
            Console.WriteLine("Wrote {0} ({1} bytes)", path, new FileInfo(path).Length);

            using (var read = PanoramaFile.FromFile(path))
            {
                Console.WriteLine("Read '{0}', version {1}, {2} variation(s), {3} tile(s)",
                    read.Name, read.Version, read.Variations.Count, read.TileInfos.Count);
                for (var i = 0; i < read.Variations.Count; i++)
                {
                    using (var preview = Image.FromStream(read.Variations[i].PanoramaPreview.Clone().AsIoStream))
                    {
                        Console.WriteLine("  {0}: night images {1}, panorama preview {2}x{3}", read.Variations[i].Name,
                            read.NightImagesAvailable(i) ? "yes" : "no", preview.Width, preview.Height);
                    }
                }
            }
            File.Delete(path);
        }
    }
}
