/*
 * Round-trips the panorama container format through bytes, a temp file and back, and checks what
 * survives. The helpers build a file with two cubic variations: one with day faces only, and one
 * that also has night faces at half brightness. It also gets a company logo and one tile and one
 * sanitary record. Every face is an 8×8 JPEG painted in one or two palette colours, so rendered
 * previews can be checked by classifying pixels to the nearest palette colour rather than
 * comparing exact bytes. Beyond the round trip, the tests cover hotspot encoding and its count
 * checks, JPEG quality, malformed or non-seekable input, which streams disposal releases, and
 * files with no panorama preview images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Priteza.Datamodel.Architect;
using Priteza.Framework.Panorama;
using Priteza.Framework.Panorama.Rendering;
using Priteza.Framework.Util;
using Priteza.Serialization.Xml;
using Xunit;

namespace Priteza.Tests
{
    /// <summary>
    /// Holds no instance state; each test builds, saves and reads its own file, so tests share
    /// nothing but the static palette.
    /// </summary>
    public class PanoramaFileTests
    {
        // Colours the previews are classified against; faces are drawn from them, halved for night.
        private static readonly Color[] Palette = { Color.Blue, Color.Magenta, Color.Red, Color.White,
            Color.Yellow, Color.Lime, Color.Cyan, Color.Black };

        /// <summary>
        /// Paints the whole 8×8 bitmap in the first colour, then covers the right half (x 4..7) or,
        /// when not side by side, the bottom half (y 4..7) with the second. It returns the
        /// quality-90 JPEG stream. The bitmap is disposed on return, so the returned stream must
        /// stand without it.
        /// </summary>
        private static IClonableReadOnlyStream<Stream> Image(Color first, Color second, bool sideBySide = true)
        {
            using (var bitmap = new Bitmap(8, 8))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(second))
            {
                graphics.Clear(first);
                graphics.FillRectangle(brush, sideBySide ? new Rectangle(4, 0, 4, 8) : new Rectangle(0, 4, 8, 4));
                return PanoramaFile.ClonableReadOnlyStreamFromImage(bitmap, 90);
            }
        }

        /// <summary>
        /// Integer division per channel with alpha left opaque, e.g. Red (255,0,0) at dim 2 becomes
        /// (127,0,0); black stays black at any dim.
        /// </summary>
        private static Color Dim(Color color, int dim)
        {
            return Color.FromArgb(color.R / dim, color.G / dim, color.B / dim);
        }

        // Back blue, bottom magenta, front red | white, left yellow, right lime, top cyan over black.
        private static PanoramaImagesSet Faces(int dim)
        {
            // The faces are passed in back, bottom, front, left, right, top order using palette
            // entries 0 to 6. Only front is split left/right (red | white) and top is split
            // top/bottom (cyan over black), so the preview test can tell which half of each face
            // lands where.
            var c = Palette.Select(p => Dim(p, dim)).ToArray();
            return new PanoramaImagesSet(Image(c[0], c[0]), Image(c[1], c[1]), Image(c[2], c[3]), Image(c[4], c[4]),
                Image(c[5], c[5]), Image(c[6], c[7], false), true);
        }

        /// <summary>
        /// Hands the night face set back to the caller so tests can compare what is read against
        /// the caller's own streams, which the file is expected to have cloned.
        /// </summary>
        private static PanoramaFile Build(out PanoramaImagesSet night)
        {
            var file = new PanoramaFile
            {
                Name = "Bath", Author = "Ann", PritezaVersion = "3.1", Description = "Blue bath", Company = "Co", Collection = "Spring", Keywords = "tiles",
                RoomType = RoomTypes.Bathroom, RenderQuality = RenderQuality.High, RenderType = RenderEngineTypes.ThreeD,
                ShowInfo = true, CreatedTime = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc),
                CompanyLogo = Image(Color.White, Color.Red)
            };
            file.AddCubicVariation("Day only", Image(Color.Gray, Color.Gray), Faces(1));
            // The night set is captured in the call itself; its faces are half as bright as the
            // day faces.
            file.AddCubicVariation("With night", Image(Color.Black, Color.Gray), Faces(1), night = Faces(2));
            // Only the id, size, amount to order and price are asserted after reading; the other
            // arguments still go through serialization.
            file.AddTileInfo(7, "Brand", "Series", "T-1", "Floor", "30x60", 12.5f, 14f, "m2", 20.25f, 283.5f);
            file.AddSaniInfo("s1", "b1", "u1", "Brand", "Series", "Basin", "S-1", "60", 2, 99.5f, 199f);
            return file;
        }

        private static byte[] Save(PanoramaFile file)
        {
            // ToArray copies the buffer regardless of position, so the stream need not be rewound
            // or disposed.
            var output = new MemoryStream();
            file.Save(output);
            return output.ToArray();
        }

        private static byte[] Bytes(IClonableReadOnlyStream<Stream> stream)
        {
            // Reading through a clone keeps the original stream's position untouched, so the same
            // image can be compared several times within one test.
            using (var clone = stream.Clone())
            {
                var output = new MemoryStream();
                clone.AsIoStream.CopyTo(output);
                return output.ToArray();
            }
        }

        private static PanoramaFile Read(byte[] data)
        {
            // The caller owns the returned file and disposes it; every test reads inside a using
            // block.
            return PanoramaFile.FromFile(new MemoryStream(data));
        }

        [Fact]
        public void SavedPanoramaReadsBackFromStreamAndFromPath()
        {
            PanoramaImagesSet night;
            var file = Build(out night);
            var data = Save(file);
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            try
            {
                // The same assertions run for the in-memory read and the path read, so both entry
                // points must produce identical results.
                foreach (var read in new[] { Read(data), PanoramaFile.FromFile(path) })
                {
                    using (read)
                    {
                        Assert.Equal(new[] { "Day only", "With night" }, read.Variations.Select(v => v.Name));
                        // The read file reports version 2 and keeps the saved file's GUID rather
                        // than generating a new one.
                        Assert.Equal((2, file.Guid), (read.Version, read.Guid));
                        Assert.Equal(("Bath", "Ann", "3.1", "Blue bath", "Co", "Spring", "tiles"),
                            (read.Name, read.Author, read.PritezaVersion, read.Description, read.Company, read.Collection, read.Keywords));
                        Assert.Equal((RoomTypes.Bathroom, RenderQuality.High, RenderEngineTypes.ThreeD, true, file.CreatedTime),
                            (read.RoomType, read.RenderQuality, read.RenderType, read.ShowInfo, read.CreatedTime));
                        Assert.False(read.NightImagesAvailable(0));
                        Assert.Null(read.Variations[0].GetNightImages());
                        Assert.True(read.NightImagesAvailable(1));
                        // 8 = preview + six day faces + one panorama preview; 15 = preview + six
                        // day + six night faces + day and night panorama previews.
                        Assert.Equal(new[] { 8, 15 }, read.FileDescriptorVariations.Select(d => d.ImagesLengths.Count));
                        Assert.Equal(Bytes(night.Top), Bytes(read.Variations[1].GetNightImages().Top));
                        // No main preview was set when building, so the first variation's preview
                        // is what gets written and read back as the main preview.
                        Assert.Equal(Bytes(file.Variations[0].Preview), Bytes(read.MainPreview));
                        Assert.Equal(Bytes(file.CompanyLogo), Bytes(read.CompanyLogo));
                        var tile = read.TileInfos.Single();
                        Assert.Equal((7u, "30x60", 14f, 283.5f), (tile.TileID, tile.TileSize, tile.AmountToOrder, tile.Price));
                        var sani = read.SaniInfos.Single();
                        Assert.Equal(("u1", "Basin", 2, 99.5f), (sani.UniqueId, sani.Description, sani.Quantity, sani.SinglePrice));
                        // Saving what was read writes the same bytes: nothing is lost or regenerated.
                        Assert.Equal(data, Save(read));
                    }
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SaveRendersEquirectangularPreviewsAsTheViewerMapsTheFaces()
        {
            PanoramaImagesSet night;
            using (var read = Read(Save(Build(out night))))
            {
                // Variation 0 has no night faces, so no night panorama is rendered for it.
                Assert.Null(read.Variations[0].PanoramaNightPreview);
                var previews = new[] { read.Variations[0].PanoramaPreview, read.Variations[1].PanoramaPreview,
                    read.Variations[1].PanoramaNightPreview };
                for (var i = 0; i < previews.Length; i++)
                {
                    // Index 2 is the night preview, whose faces were drawn from the palette
                    // halved, so it is classified against halved colours.
                    var dim = i == 2 ? 2 : 1;
                    using (var bitmap = new Bitmap(new MemoryStream(Bytes(previews[i]))))
                    {
                        // 32 columns span 360 degrees at 8 pixels per face width, and 16 rows span
                        // top to bottom; row 8 is the horizon.
                        Assert.Equal(new Size(32, 16), bitmap.Size);
                        // Back at the seam, left, front's left and right halves, right, the top's
                        // half towards the front and towards the back, bottom.
                        var expected = new[] { (0, 8, 0), (8, 8, 4), (13, 8, 2), (18, 8, 3), (24, 8, 5), (16, 1, 7), (0, 1, 6), (16, 15, 1) };
                        foreach (var (x, y, colour) in expected)
                        {
                            var pixel = bitmap.GetPixel(x, y);
                            // Nearest palette entry by channel distance absorbs JPEG and
                            // resampling error; an exact pixel comparison would fail on those
                            // small shifts.
                            var nearest = Enumerable.Range(0, Palette.Length).OrderBy(p => Distance(Dim(Palette[p], dim), pixel)).First();
                            Assert.Equal(colour, nearest);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sum of absolute channel differences, 0 for equal colours up to 765 for black against
        /// white.
        /// </summary>
        private static int Distance(Color a, Color b)
        {
            return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
        }

        [Fact]
        public void HotspotsTravelWithTheirVariation()
        {
            PanoramaImagesSet night;
            var file = Build(out night);
            // Negative vertices and the index 65535 check that the full signed and unsigned 16-bit
            // ranges survive the trip.
            file.FileDescriptorVariations[1].Hotspots.Add(new Hotspot(HotspotType.Action, HotspotObjectType.Sanitary,
                HotspotFace.Left, 2.5, new short[] { 1, -2, 3, 4, 5, -6 }, new ushort[] { 0, 1, 65535 }));
            using (var read = Read(Save(file)))
            {
                // The hotspot was added only to the second variation's descriptor, so the first
                // must read back with none.
                Assert.Empty(read.FileDescriptorVariations[0].Hotspots);
                var hotspot = read.FileDescriptorVariations[1].Hotspots.Single();
                Assert.Equal((HotspotType.Action, HotspotObjectType.Sanitary, HotspotFace.Left, 2.5),
                    (hotspot.Type, hotspot.ObjectType, hotspot.Face, hotspot.CubeSize));
                Assert.Equal(new short[] { 1, -2, 3, 4, 5, -6 }, hotspot.Vertices);
                Assert.Equal(new ushort[] { 0, 1, 65535 }, hotspot.Indices);
            }
        }

        [Theory]
        [InlineData(-1, 0, "Vertex count is not valid")]
        [InlineData(2, 0, "Vertex count is not valid")]
        [InlineData(1, 1, "Index count is not valid")]
        public void HotspotCountsPastItsDataAreRejected(int vertexTriples, int indexTriples, string message)
        {
            // One vertex triple's bytes follow the vertex count, and no index bytes follow the index count.
            var blob = BitConverter.GetBytes(vertexTriples).Concat(new byte[6]).Concat(BitConverter.GetBytes(indexTriples));
            // Counts are in triples of 16-bit values: -1 is negative; 2 triples need 12 bytes but
            // only 6 follow; 1 index triple needs 6 bytes but none follow.
            var xml = "<Hotspot HotspotType=\"Info\" HotspotObjectType=\"Tile\" HotspotFace=\"Top\"><CubeSize>1</CubeSize>" +
                "<Location>" + Convert.ToBase64String(blob.ToArray()) + "</Location></Hotspot>";
            var error = Assert.Throws<FormatException>(() => XmlSerializer.Deserialize<Hotspot>(xml, "Hotspot"));
            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void ImageIsEncodedAsJpegAtTheGivenQuality()
        {
            using (var bitmap = new Bitmap(32, 32))
            {
                // Seeded noise leaves no smooth areas, so the quality setting has a measurable
                // effect on the encoded size.
                var random = new Random(1);
                for (var i = 0; i < 32 * 32; i++)
                {
                    bitmap.SetPixel(i % 32, i / 32, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                }
                var low = PanoramaFile.ClonableReadOnlyStreamFromImage(bitmap, 10);
                var high = PanoramaFile.ClonableReadOnlyStreamFromImage(bitmap, 95);
                // Quality 10 must discard more detail than 95, so its stream is shorter.
                Assert.True(low.AsIoStream.Length < high.AsIoStream.Length);
                using (var decoded = System.Drawing.Image.FromStream(high.AsIoStream))
                {
                    Assert.Equal((ImageFormat.Jpeg.Guid, 32, 32), (decoded.RawFormat.Guid, decoded.Width, decoded.Height));
                }
            }
        }

        [Fact]
        public void MalformedFilesGiveFormatException()
        {
            PanoramaImagesSet night;
            var data = Save(Build(out night));
            // Flipping the lowest bit of byte 0 alters the 16-byte format GUID at the start of the
            // file.
            var wrongGuid = (byte[])data.Clone();
            wrongGuid[0] ^= 1;
            var descriptorPastEnd = (byte[])data.Clone();
            // Offset 16 holds the 4-byte descriptor length after the GUID. Writing the whole
            // file's length there claims more bytes than remain after the header.
            BitConverter.GetBytes(data.Length).CopyTo(descriptorPastEnd, 16);
            // Dropping the last byte cuts short the company logo, which is the last image written.
            var truncated = data.Take(data.Length - 1).ToArray();
            var packed = new MemoryStream();
            // leaveOpen keeps the packed stream alive after the gzip writer is disposed, which
            // flushes the compressed data.
            using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
            {
                gzip.Write(truncated, 0, truncated.Length);
            }
            // Rewound so the decompressing reader starts at the first compressed byte.
            packed.Position = 0;

            Assert.Equal("GUID is not valid", Assert.Throws<FormatException>(() => Read(wrongGuid)).Message);
            Assert.Throws<FormatException>(() => Read(descriptorPastEnd));
            // The company logo, the last image, runs past the end: caught up front when the stream
            // seeks, and by the short read when it does not.
            Assert.Throws<FormatException>(() => Read(truncated));
            // A decompressing GZipStream cannot seek, so only the short read during image loading
            // can detect the truncation.
            Assert.Throws<FormatException>(() => PanoramaFile.FromFile(new GZipStream(packed, CompressionMode.Decompress)));
        }

        [Fact]
        public void RemovedVariationAndClearedFileSaveWhatIsLeft()
        {
            PanoramaImagesSet night;
            var file = Build(out night);
            // Removing index 0 shifts the night variation to index 0, which the next asserts rely
            // on.
            file.RemoveCubicVariation(0);
            using (var read = Read(Save(file)))
            {
                Assert.Equal("With night", read.Variations.Single().Name);
                Assert.True(read.NightImagesAvailable(0));
                Assert.Equal(Bytes(night.Back), Bytes(read.Variations[0].GetNightImages().Back));
            }
            // Clearing empties the records and the name yet still saves a readable file with no
            // variations.
            file.ClearFile();
            Assert.Equal((0, 0), (file.TileInfos.Count, file.SaniInfos.Count));
            using (var read = Read(Save(file)))
            {
                Assert.Equal(("", 0, 0, 0), (read.Name, read.Variations.Count, read.TileInfos.Count, read.SaniInfos.Count));
            }
        }

        [Fact]
        public void DisposingReleasesTheStreamsHandedOver()
        {
            PanoramaImagesSet night;
            var file = Build(out night);
            // References are taken before removal so the test can reach streams the file no longer
            // lists.
            var removed = file.Variations[0];
            var kept = file.Variations[1];
            var logo = new ReadOnlyMemoryStream(new byte[] { 1 });
            var mainPreview = new ReadOnlyMemoryStream(new byte[] { 2 });
            file.CompanyLogo = logo;
            file.MainPreview = mainPreview;
            file.RemoveCubicVariation(0);
            // Removal releases the removed variation's streams at once, not when the file is
            // disposed.
            Assert.Throws<ObjectDisposedException>(() => removed.Preview.AsIoStream.Length);
            file.Dispose();
            // Disposing the file releases the remaining variation's night faces and the logo and
            // main preview assigned directly.
            Assert.Throws<ObjectDisposedException>(() => kept.NightImages.Top.AsIoStream.Length);
            Assert.Throws<ObjectDisposedException>(() => logo.Length);
            Assert.Throws<ObjectDisposedException>(() => mainPreview.Length);
            // The caller's own images were cloned when added, so they stay usable.
            Assert.True(night.Top.AsIoStream.Length > 0);
        }

        [Fact]
        public void VersionZeroFileWithSevenOrThirteenLengthsHasNoPanoramaPreviewsUntilSaved()
        {
            // Hand-writes a file whose descriptor leaves the version unset: GUID, 4-byte
            // descriptor length, UTF-16 descriptor XML, then every image in descriptor order with
            // no main preview block.
            var day = Faces(1);
            var night = Faces(2);
            var preview = Image(Color.Gray, Color.Gray);
            var dayImages = new[] { preview, day.Back, day.Bottom, day.Front, day.Left, day.Right, day.Top };
            var withNight = dayImages.Concat(new[] { night.Back, night.Bottom, night.Front, night.Left, night.Right, night.Top }).ToArray();
            var descriptor = new PanoramaFileDescriptor { PanoramaName = "Old" };
            descriptor.PanoramaVariationsList.Add(new PanoramaVariationDescriptor(PanoramaType.Cubic, "A", false, false,
                dayImages.Select(s => (int)s.AsIoStream.Length).ToList(), new List<Hotspot>()));
            descriptor.PanoramaVariationsList.Add(new PanoramaVariationDescriptor(PanoramaType.Cubic, "B", true, false,
                withNight.Select(s => (int)s.AsIoStream.Length).ToList(), new List<Hotspot>()));
            var xml = Encoding.Unicode.GetBytes(XmlSerializer.SerializeToString("PanoramaDescription", descriptor));
            var output = new MemoryStream();
            output.Write(PanoramaFile.PANORAMA_FORMAT_GUID.ToByteArray(), 0, 16);
            output.Write(BitConverter.GetBytes(xml.Length), 0, 4);
            output.Write(xml, 0, xml.Length);
            // Image bytes must follow the order of the length lists: variation A's preview and six
            // faces, then B's preview, day faces and night faces.
            foreach (var image in dayImages.Concat(withNight))
            {
                output.Write(Bytes(image));
            }

            using (var read = Read(output.ToArray()))
            {
                // With only 7 or 13 lengths there are no panorama preview images, so both stay
                // null after reading.
                Assert.All(read.Variations, v => Assert.Null(v.PanoramaPreview ?? v.PanoramaNightPreview));
                Assert.Equal(Bytes(night.Top), Bytes(read.Variations[1].GetNightImages().Top));
                // Before version 2 there is no main preview block; the first variation's preview stands in.
                Assert.Equal(Bytes(preview), Bytes(read.MainPreview));
                // Saving renders the missing previews, turning 7 and 13 lengths into 8 and 15, and
                // keeps the original night faces.
                using (var saved = Read(Save(read)))
                {
                    Assert.Equal(new[] { 8, 15 }, saved.FileDescriptorVariations.Select(d => d.ImagesLengths.Count));
                    Assert.Equal(Bytes(night.Top), Bytes(saved.Variations[1].GetNightImages().Top));
                    Assert.NotNull(saved.Variations[1].PanoramaNightPreview);
                }
            }
        }
    }
}
