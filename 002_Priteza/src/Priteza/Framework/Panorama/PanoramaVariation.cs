using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Priteza.Framework.Util;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// One variation of a panorama: its preview, its day and optional night cube faces, and the
    /// equirectangular panorama previews of both.
    /// </summary>
    public class PanoramaVariation : IDisposable
    {
        private const int PANORAMA_PREVIEW_QUALITY = 90;

        public string Name { get; set; }
        public PanoramaVariationDescriptor Descriptor { get; set; }
        public IClonableReadOnlyStream<Stream> Preview { get; set; }
        public PanoramaImagesSet Images { get; set; }
        public PanoramaImagesSet NightImages { get; set; }
        public IClonableReadOnlyStream<Stream> PanoramaPreview { get; set; }
        public IClonableReadOnlyStream<Stream> PanoramaNightPreview { get; set; }

        /// <summary>
        /// A clone of the day faces, so each caller reads them from the start.
        /// </summary>
        public PanoramaImagesSet GetImages()
        {
            return Images.Clone();
        }

        /// <summary>
        /// A clone of the night faces, or null when the variation has none.
        /// </summary>
        public PanoramaImagesSet GetNightImages()
        {
            return NightImages != null ? NightImages.Clone() : null;
        }

        /// <summary>
        /// Renders the day or night faces into one equirectangular (2:1) JPEG, four faces wide,
        /// and records its length where FromFile reads it: the day preview's right after the
        /// preview and the six day faces, the night preview's last.
        /// </summary>
        public void GeneratePanoramaPreview(bool day)
        {
            var sizes = new Size[6];
            int[][] faces;
            using (var images = day ? GetImages() : GetNightImages())
            {
                var streams = new[] { images.Front, images.Back, images.Right, images.Left, images.Top, images.Bottom };
                faces = streams.Select((s, i) => ReadPixels(s, out sizes[i])).ToArray();
            }
            var height = 2 * sizes[0].Width;
            var width = 2 * height;
            var pixels = new int[width * height];
            for (var y = 0; y < height; y++)
            {
                var latitude = Math.PI * (0.5 - (y + 0.5) / height);
                for (var x = 0; x < width; x++)
                {
                    // Looking direction with the viewer's camera axes: front is -z, right is +x, up
                    // is +y. Each face is sampled with the texture coordinates of its mesh in
                    // CubicPanoramaViewer.
                    var longitude = 2 * Math.PI * ((x + 0.5) / width - 0.5);
                    double dx = Math.Cos(latitude) * Math.Sin(longitude), dy = Math.Sin(latitude),
                        dz = -Math.Cos(latitude) * Math.Cos(longitude);
                    double ax = Math.Abs(dx), ay = Math.Abs(dy), az = Math.Abs(dz), u, v;
                    int face;
                    if (az >= ax && az >= ay)
                    {
                        face = dz < 0 ? 0 : 1;
                        u = (1 + (dz < 0 ? dx : -dx) / az) / 2;
                        v = (1 - dy / az) / 2;
                    }
                    else if (ax >= ay)
                    {
                        face = dx > 0 ? 2 : 3;
                        u = (1 + (dx > 0 ? dz : -dz) / ax) / 2;
                        v = (1 - dy / ax) / 2;
                    }
                    else
                    {
                        face = dy > 0 ? 4 : 5;
                        u = (1 + dx / ay) / 2;
                        v = (1 + (dy > 0 ? -dz : dz) / ay) / 2;
                    }
                    var size = sizes[face];
                    pixels[y * width + x] = faces[face][Math.Min((int)(v * size.Height), size.Height - 1) * size.Width +
                        Math.Min((int)(u * size.Width), size.Width - 1)];
                }
            }
            IClonableReadOnlyStream<Stream> preview;
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                bitmap.UnlockBits(data);
                preview = PanoramaFile.ClonableReadOnlyStreamFromImage(bitmap, PANORAMA_PREVIEW_QUALITY);
            }
            if (day)
            {
                PanoramaPreview = preview;
                Descriptor.ImagesLengths.Insert(7, (int)preview.AsIoStream.Length);
            }
            else
            {
                PanoramaNightPreview = preview;
                Descriptor.ImagesLengths.Add((int)preview.AsIoStream.Length);
            }
        }

        private static int[] ReadPixels(IClonableReadOnlyStream<Stream> image, out Size size)
        {
            using (var bitmap = new Bitmap(image.AsIoStream))
            {
                size = bitmap.Size;
                var pixels = new int[size.Width * size.Height];
                var data = bitmap.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                bitmap.UnlockBits(data);
                return pixels;
            }
        }

        public void Dispose()
        {
            foreach (var disposable in new IDisposable[] { Preview, Images, NightImages, PanoramaPreview, PanoramaNightPreview })
            {
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
