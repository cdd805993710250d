/*
 * Reads and writes a binary panorama container made of a 16-byte format GUID, a 4-byte descriptor
 * length, a UTF-16 XML descriptor, and then raw image streams whose byte lengths the descriptor
 * lists. PanoramaFile keeps paired collections in memory: variation, tile and sani objects in its
 * own lists, and their descriptors in the matching lists of m_FileDescriptor. The Add, Remove and
 * Clear methods update both sides together. FromFile rebuilds the object from the XML and then
 * consumes image bytes in descriptor order, while Save first sets Version to 2, then writes the
 * descriptor and the streams. Hotspot packs a mesh of short vertices and ushort indices into a
 * base64 string inside its XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Priteza.Datamodel.Architect;
using Priteza.Framework.Panorama.Rendering;
using Priteza.Framework.Util;
using System.Drawing.Imaging;
using System.Drawing;
using Priteza.Serialization.Xml;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// Triangle mesh tied to one cube face, serialized through XmlSerializationInfo with its
    /// geometry stored as a single base64 "Location" element.
    /// </summary>
    public sealed class Hotspot : IXmlSerializable
    {
        public double CubeSize { get; private set; }

        public HotspotType Type { get; private set; }
        public HotspotObjectType ObjectType { get; private set; }
        public HotspotFace Face { get; private set; }

        public short[] Vertices { get; private set; }
        public ushort[] Indices { get; private set; }
        /// <summary>
        /// These names are shared by ToXml and FromXml, so renaming one changes the stored format
        /// and breaks reading of existing data.
        /// </summary>
        private const string HOTSPOT_TYPE = "HotspotType";
        private const string HOTSPOT_OBJECT_TYPE = "HotspotObjectType";
        private const string HOTSPOT_FACE = "HotspotFace";
        private const string CUBE_SIZE = "CubeSize";
        private const string LOCATION = "Location";
        public Hotspot(HotspotType type, HotspotObjectType objectType, HotspotFace hotspotFace, double cubeSize, short[] vertices, ushort[] indices)
        {
            CubeSize = cubeSize;
            Type = type;
            ObjectType = objectType;
            Face = hotspotFace;
            Indices = indices;
            Vertices = vertices;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Buffer layout is an int32 vertex triple count, each vertex as 2 bytes, an int32 index
        /// triple count, then each index as 2 bytes, all in BitConverter's native byte order; for
        /// example, 9 vertices give a count of 3 followed by 18 bytes.
        /// </summary>
        public void ToXml(XmlSerializationInfo info)
        {
            // Counts are stored in triples using integer division, so the reader multiplies by 3
            // to recover the number of values.
            var indexTripleCount = Indices.Length / 3;
            var indexCountBytes = BitConverter.GetBytes(indexTripleCount);
            var vertexTripleCount = Vertices.Length / 3;
            var vertexCountBytes = BitConverter.GetBytes(vertexTripleCount);
            // The binary block is assembled in memory and base64-encoded so it can travel as plain
            // XML text.
            var ms = new MemoryStream();
            ms.Write(vertexCountBytes, 0, vertexCountBytes.Length);
            for (var i = 0; i < Vertices.Length; i++)
            {
                var vertex = Vertices[i];
                var bytes = BitConverter.GetBytes(vertex);
                ms.Write(bytes, 0, bytes.Length);
            }
            ms.Write(indexCountBytes, 0, indexCountBytes.Length);
            for (var i = 0; i < Indices.Length; i++)
            {
                var index = Indices[i];
                var bytes = BitConverter.GetBytes(index);
                ms.Write(bytes, 0, bytes.Length);
            }
            var buffer = ms.ToArray();
            ms.Dispose();
            var location = Convert.ToBase64String(buffer);

            info.AddStringAttribute(HOTSPOT_TYPE, Type.ToString());
            info.AddStringAttribute(HOTSPOT_OBJECT_TYPE, ObjectType.ToString());
            info.AddStringAttribute(HOTSPOT_FACE, Face.ToString());
            info.AddFloatElement(CUBE_SIZE, (float)CubeSize);
            info.AddStringElement(LOCATION, location);
        }

        /// <summary>
        /// Reverses ToXml: it reads the three enum attributes, CubeSize and the base64 Location,
        /// then decodes the counted vertex and index arrays.
        /// </summary>
        public static Hotspot FromXml(XmlDeserializationInfo info)
        {
            var type = info.GetStringAttribute(HOTSPOT_TYPE, "");
            // Parsing ignores case; a missing attribute falls back to "", which Enum.Parse rejects
            // with an exception.
            var actualType = (HotspotType)Enum.Parse(typeof(HotspotType), type, true);
            var objectType = info.GetStringAttribute(HOTSPOT_OBJECT_TYPE, "");
            var actualObjectType = (HotspotObjectType)Enum.Parse(typeof(HotspotObjectType), objectType, true);
            var face = info.GetStringAttribute(HOTSPOT_FACE, "");
            var actualFace = (HotspotFace)Enum.Parse(typeof(HotspotFace), face, true);
            var cubeSize = info.GetFloatElement(CUBE_SIZE, 0);
            var location = info.GetStringElement(LOCATION, "");
            var buffer = Convert.FromBase64String(location);
            var ms = new MemoryStream(buffer);
            var br = new BinaryReader(ms);
            var vertexCountBytes = new byte[4];
            br.Read(vertexCountBytes, 0, 4);
            var vertexTripleCount = BitConverter.ToInt32(vertexCountBytes, 0);
            // Each vertex triple takes 6 bytes, so a count above the remaining bytes divided by 6
            // cannot fit; with 22 bytes left, at most 3 triples pass. This rejects negative or
            // oversized counts before any list is allocated.
            if (vertexTripleCount < 0 || vertexTripleCount > (ms.Length - ms.Position) / 6)
            {
                throw new FormatException("Vertex count is not valid");
            }
            var vertexCount = vertexTripleCount*3;
            var vertices = new List<short>(vertexCount);
            for (var i = 0; i < vertexCount; i++)
            {
                var shortBytes = new byte[2];
                br.Read(shortBytes, 0, 2);
                var vertex = BitConverter.ToInt16(shortBytes, 0);
                vertices.Add(vertex);
            }

            var indexCountBytes = new byte[4];
            br.Read(indexCountBytes, 0, 4);
            var indexTripleCount = BitConverter.ToInt32(indexCountBytes, 0);
            // Three ushorts also take 6 bytes, so the same bound applies to the index triples.
            if (indexTripleCount < 0 || indexTripleCount > (ms.Length - ms.Position) / 6)
            {
                throw new FormatException("Index count is not valid");
            }
            var indexCount = indexTripleCount * 3;
            var indices = new List<ushort>(indexCount);
            for (var i = 0; i < indexCount; i++)
            {
                var ushortBytes = new byte[2];
                br.Read(ushortBytes, 0, 2);
                var index = BitConverter.ToUInt16(ushortBytes, 0);
                indices.Add(index);
            }
                
            // List contents are copied into fresh arrays for the immutable Hotspot.
            return new Hotspot(actualType, actualObjectType, actualFace, cubeSize, vertices.ToArray(), indices.ToArray());
        }

        #endregion
    }
    /// <summary>
    /// In-memory model of a panorama file, with metadata held in m_FileDescriptor and image streams
    /// held in PanoramaVariation objects. List positions in m_PanoramaVariations must match
    /// positions in the descriptor's PanoramaVariationsList, because RemoveCubicVariation and
    /// NightImagesAvailable index both by the same number.
    /// </summary>
    public class PanoramaFile : IDisposable
    {
        /// <summary>
        /// These 16 bytes open every file; FromFile rejects input that starts with anything else.
        /// </summary>
        public static readonly Guid PANORAMA_FORMAT_GUID = new Guid("{3E65A13F-353A-4648-AA88-B7337EA6F37E}");
        public static readonly string EXTENSION = ".vipr";
        /// <summary>
        /// Null until it is set, or until the getter lazily fills it from the first variation's
        /// preview.
        /// </summary>
        private IClonableReadOnlyStream<Stream> m_MainPreview;
        private IClonableReadOnlyStream<Stream> m_CompanyLogo;
        /// <summary>
        /// Single descriptor that Save serializes; every metadata property below reads and writes
        /// through it.
        /// </summary>
        private readonly PanoramaFileDescriptor m_FileDescriptor;
        private readonly List<PanoramaVariation> m_PanoramaVariations;
        private readonly List<TileInfo> m_TileInfos;
        private readonly List<SaniInfo> m_SaniInfos;

        /// <summary>
        /// When nothing has been set, the first read clones the first variation's preview and
        /// caches it, so later changes to the variations do not replace it. With no variations, the
        /// getter returns null and caches nothing.
        /// </summary>
        public IClonableReadOnlyStream<Stream> MainPreview
        {
            get
            {
                if (m_MainPreview == null)
                {
                    if (m_PanoramaVariations.Count > 0)
                    {
                        m_MainPreview = m_PanoramaVariations[0].Preview.Clone();
                    }
                    else
                    {
                        return null;
                    }
                }
                return m_MainPreview;
            }
            set { m_MainPreview = value; }
        }

        /// <summary>
        /// Each read returns a new clone, while Save and Dispose use the stored field directly.
        /// </summary>
        public IClonableReadOnlyStream<Stream> CompanyLogo
        {
            get
            {
                if (m_CompanyLogo == null)
                {
                    return null;
                }
                return m_CompanyLogo.Clone();
            }
            set { m_CompanyLogo = value; }
        }
        /// <summary>
        /// Starts with a fresh descriptor and empty lists, so a new file holds no variations, tiles
        /// or sani items.
        /// </summary>
        public PanoramaFile()
        {
            m_FileDescriptor = new PanoramaFileDescriptor();
            m_PanoramaVariations = new List<PanoramaVariation>();
            m_TileInfos = new List<TileInfo>();
            m_SaniInfos = new List<SaniInfo>();
        }

        /// <summary>
        /// The metadata properties up to PublishedTime forward straight to the descriptor and add
        /// no checks of their own.
        /// </summary>
        public string Name
        {
            get { return m_FileDescriptor.PanoramaName; }
            set { m_FileDescriptor.PanoramaName = value; }
        }
        public int Version
        {
            get { return m_FileDescriptor.PanoramaVersion; }
            set { m_FileDescriptor.PanoramaVersion = value; }
        }
        public string PritezaVersion
        {
            get { return m_FileDescriptor.PritezaVersion; }
            set { m_FileDescriptor.PritezaVersion = value; }
        }
        public string Description
        {
            get { return m_FileDescriptor.PanoramaDescription; }
            set { m_FileDescriptor.PanoramaDescription = value; }
        }

        public RenderEngineTypes RenderType
        {
            get { return m_FileDescriptor.EngineType; }
            set { m_FileDescriptor.EngineType = value; }
        }

        public bool ShowInfo
        {
            get { return m_FileDescriptor.AllowShowProjectItemsInfo; }
            set { m_FileDescriptor.AllowShowProjectItemsInfo = value; }
        }

        public RenderQuality RenderQuality
        {
            get { return m_FileDescriptor.Quality; }
            set { m_FileDescriptor.Quality = value; }
        }
        public RoomTypes RoomType
        {
            get { return m_FileDescriptor.RoomType; }
            set { m_FileDescriptor.RoomType = value; }
        }

        public string Company
        {
            get { return m_FileDescriptor.Company; }
            set { m_FileDescriptor.Company = value; }
        }

        public string Collection
        {
            get { return m_FileDescriptor.Collection; }
            set { m_FileDescriptor.Collection = value; }
        }

        public string Keywords
        {
            get { return m_FileDescriptor.Keywords; }
            set { m_FileDescriptor.Keywords = value; }
        }
        public string Author
        {
            get { return m_FileDescriptor.PanoramaAuthor; }
            set { m_FileDescriptor.PanoramaAuthor = value; }
        }

        public DateTime CreatedTime
        {
            get { return m_FileDescriptor.CreatedTime; }
            set { m_FileDescriptor.CreatedTime = value; }
        }

        public DateTime PublishedTime
        {
            get { return m_FileDescriptor.PublishedTime; }
            set { m_FileDescriptor.PublishedTime = value; }
        }

        /// <summary>
        /// Formatted as "D", meaning 32 hex digits separated by hyphens. There is no setter;
        /// FromFile copies the value into the descriptor directly.
        /// </summary>
        public string Guid { get { return m_FileDescriptor.PanoramaGuid.ToString("D"); } }

        /// <summary>
        /// These return the live descriptor lists, so a caller that edits them directly breaks the
        /// pairing with Variations, TileInfos and SaniInfos.
        /// </summary>
        public List<PanoramaVariationDescriptor> FileDescriptorVariations { get { return m_FileDescriptor.PanoramaVariationsList; } }
        public List<TileInfoDescriptor> FileDescriptorTileInfo { get { return m_FileDescriptor.TileInfoList; } }
        public List<SaniInfoDescriptor> FileDescriptorSaniInfo { get { return m_FileDescriptor.SaniInfoList; } }

        /// <summary>
        /// These expose the live object lists; adding through them skips creation of the matching
        /// descriptor.
        /// </summary>
        public List<PanoramaVariation> Variations { get { return m_PanoramaVariations; } }
        public List<TileInfo> TileInfos { get { return m_TileInfos; } }
        public List<SaniInfo> SaniInfos { get { return m_SaniInfos; } }

        /// <summary>
        /// Builds a cubic variation and registers it together with its descriptor. Streams are
        /// cloned, so the caller keeps ownership of the ones it passed in.
        /// </summary>
        public void AddCubicVariation(string variationName,
            IClonableReadOnlyStream<Stream> preview,
            PanoramaImagesSet dayImages,
            PanoramaImagesSet nightImages=null)
        {
            var pv = new PanoramaVariation() { Name = variationName };

            // Lengths are listed in the exact order FromFile reads them: preview, then back,
            // bottom, front, left, right and top. Each length is cast to int, so streams of 2 GB
            // or more do not fit.
            var imagesLengths = new List<int> { (int)preview.AsIoStream.Length,(int) dayImages.Back.AsIoStream.Length,
                (int)dayImages.Bottom.AsIoStream.Length, (int)dayImages.Front.AsIoStream.Length, 
                (int)dayImages.Left.AsIoStream.Length, (int)dayImages.Right.AsIoStream.Length, 
                (int)dayImages.Top.AsIoStream.Length};
            // Six night lengths follow in the same face order, giving 13 entries instead of 7.
            if (nightImages != null)
            {
                imagesLengths.Add((int)nightImages.Back.AsIoStream.Length);
                imagesLengths.Add((int)nightImages.Bottom.AsIoStream.Length);
                imagesLengths.Add((int)nightImages.Front.AsIoStream.Length);
                imagesLengths.Add((int)nightImages.Left.AsIoStream.Length);
                imagesLengths.Add((int)nightImages.Right.AsIoStream.Length);
                imagesLengths.Add((int)nightImages.Top.AsIoStream.Length);
            }

            var hotspots = new List<Hotspot>();
            // The descriptor records HasNight from whether nightImages was supplied, and starts
            // with an empty hotspot list.
            pv.Descriptor = new PanoramaVariationDescriptor(PanoramaType.Cubic,
                pv.Name,
                nightImages != null,
                false,
                imagesLengths,
                hotspots);
            // Clones are stored so that disposing the variation does not affect the caller's
            // streams.
            pv.Images = dayImages.Clone();
            pv.NightImages = nightImages != null ? nightImages.Clone() : null;
            pv.Preview = preview.Clone();
            m_PanoramaVariations.Add(pv);
            m_FileDescriptor.PanoramaVariationsList.Add(pv.Descriptor);
        }

        /// <summary>
        /// Builds a TileInfo and a descriptor from the same values, then appends them to the paired
        /// lists.
        /// </summary>
        public void AddTileInfo(uint id, string brand, string series, string orderNumber, string tileType, string size, 
            float amount, float amountToOrder, string unit, float sinPrice, float price)
        {
            var tf = new TileInfo(id, brand, series, orderNumber, tileType, size, amount, 
                amountToOrder, unit, sinPrice, price);
            tf.Descriptor = new TileInfoDescriptor(tf.TileID, tf.Brand, tf.Series, tf.OrderNumber, 
                tf.TileType, tf.TileSize, tf.Amount, tf.AmountToOrder, tf.Unit, tf.SinglePrice, tf.Price);
            m_TileInfos.Add(tf);
            m_FileDescriptor.TileInfoList.Add(tf.Descriptor);
        }

        /// <summary>
        /// The descriptor is rebuilt from the object's current values and assigned to it. Values
        /// changed on the TileInfo after this call do not reach the stored descriptor.
        /// </summary>
        public void AddTileInfo(TileInfo tileInfo)
        {
            m_TileInfos.Add(tileInfo);
            tileInfo.Descriptor = new TileInfoDescriptor(tileInfo.TileID, tileInfo.Brand, tileInfo.Series, 
                tileInfo.OrderNumber, tileInfo.TileType, tileInfo.TileSize, tileInfo.Amount, tileInfo.AmountToOrder,
                tileInfo.Unit, tileInfo.SinglePrice, tileInfo.Price);
            m_FileDescriptor.TileInfoList.Add(tileInfo.Descriptor);
        }

        /// <summary>
        /// Builds a SaniInfo and a matching descriptor from the same arguments, then appends each
        /// to its list.
        /// </summary>
        public void AddSaniInfo(string id, string brandId, string uniqueId, string brand,
            string series, string description, string orderNumber, string size, int quantity,
            float sinPrice, float price)
        {

            var sani = new SaniInfo(id, brandId, uniqueId, brand, series, description, 
                orderNumber, size, quantity, sinPrice, price);
            sani.Descriptor = new SaniInfoDescriptor(sani.SaniID, sani.BrandId, sani.UniqueId, sani.Brand, 
                sani.Series, sani.Description, sani.OrderNumber, sani.SaniSize,
                sani.Quantity, sani.SinglePrice, sani.Price);
            m_SaniInfos.Add(sani);
            m_FileDescriptor.SaniInfoList.Add(sani.Descriptor);
        }

        /// <summary>
        /// Replaces the object's Descriptor with one built from its current values and pairs the
        /// two.
        /// </summary>
        public void AddSaniInfo(SaniInfo saniInfo)
        {
            m_SaniInfos.Add(saniInfo);
            saniInfo.Descriptor = new SaniInfoDescriptor(saniInfo.SaniID, saniInfo.BrandId, saniInfo.UniqueId, saniInfo.Brand,
                saniInfo.Series, saniInfo.Description, saniInfo.OrderNumber, saniInfo.SaniSize,
                saniInfo.Quantity, saniInfo.SinglePrice, saniInfo.Price);
            m_FileDescriptor.SaniInfoList.Add(saniInfo.Descriptor);
        }

        /// <summary>
        /// Uses the same index in both lists, which relies on their alignment. An out-of-range
        /// index throws from the List indexer.
        /// </summary>
        public void RemoveCubicVariation(int variationIndex)
        {
            if (m_PanoramaVariations[variationIndex] != null)
            {
                var pv = m_PanoramaVariations[variationIndex];
                m_PanoramaVariations.RemoveAt(variationIndex);
                // Disposal happens after the variation leaves the list, so the file no longer
                // refers to a disposed variation.
                pv.Dispose();
                m_FileDescriptor.PanoramaVariationsList.RemoveAt(variationIndex);
            }
        }

        /// <summary>
        /// Name and Description are reset, while the other metadata fields, MainPreview and
        /// CompanyLogo keep their values.
        /// </summary>
        public void ClearFile()
        {
            // Variations are disposed and cleared, and the tile and sani object lists are cleared
            // with their descriptors.
            foreach (var panoramaVariation in m_PanoramaVariations)
            {
                panoramaVariation.Dispose();
            }
            m_PanoramaVariations.Clear();
            m_TileInfos.Clear();
            m_SaniInfos.Clear();
            m_FileDescriptor.PanoramaName = "";
            m_FileDescriptor.PanoramaDescription = "";
            m_FileDescriptor.PanoramaVariationsList.Clear();
            m_FileDescriptor.TileInfoList.Clear();
            m_FileDescriptor.SaniInfoList.Clear();
        }
        #region Static
        /// <summary>
        /// Returns the next len bytes of input as a read-only stream. With a filename, it
        /// references that byte range in the file instead of copying it, so input must be a
        /// seekable stream of that same file, positioned at the range's start.
        /// </summary>
        private static IClonableReadOnlyStream<Stream> ReadToReadOnlyStream(Stream input, int len, string filename)
        {
            CheckLength(input, len);
            if (filename != null)
            {
                // A substream is created at the current position, then input skips past the range
                // so the next read starts at the following image.
                var subStream = new ReadOnlyFileSubStream(filename, input.Position, len);
                input.Seek(len, SeekOrigin.Current);
                return subStream;
            }

            // Without a filename, the bytes are copied into memory, so the stream does not need to
            // be seekable.
            var bytes = ReadBytes(input, len);
            return new ReadOnlyMemoryStream(bytes);
        }

        /// <summary>
        /// Negative lengths are always rejected. The remaining-byte check only applies to seekable
        /// streams; for example, with Length 10, Position 4 and len 7, it throws. Other streams
        /// rely on ReadBytes detecting an early end.
        /// </summary>
        private static void CheckLength(Stream input, int len)
        {
            if (len < 0 || (input.CanSeek && len > input.Length - input.Position))
            {
                throw new FormatException("Length is not valid");
            }
        }

        /// <summary>
        /// Reads exactly len bytes or throws FormatException; a len of 0 yields an empty array.
        /// </summary>
        private static byte[] ReadBytes(Stream input, int len)
        {
            CheckLength(input, len);
            using (var ms = new MemoryStream())
            {
                // Reading happens in chunks of at most 80 KB, so large lengths never need one
                // large temporary read.
                var buffer = new byte[81920];
                var remaining = len;
                while (remaining > 0)
                {
                    var read = input.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                    // A zero return means the stream ended before len bytes arrived, so the
                    // declared length was wrong.
                    if (read <= 0)
                    {
                        throw new FormatException("Length is not valid");
                    }
                    ms.Write(buffer, 0, read);
                    remaining -= read;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Encodes the image as JPEG at the given Encoder.Quality level (0 to 100) and wraps the
        /// encoded bytes in memory.
        /// </summary>
        public static IClonableReadOnlyStream<Stream> ClonableReadOnlyStreamFromImage(Image image, int quality)
        {
            using(var stream = new MemoryStream())
            {
                var encoderParameter = new EncoderParameter(Encoder.Quality, quality);
                // Returns null when no encoder reports the image/jpeg MIME type.
                ImageCodecInfo encoderInfo = GetEncoderInfo(@"image/jpeg");
                var encoderParameters = new EncoderParameters(1);
                encoderParameters.Param[0] = encoderParameter;
                image.Save(stream, encoderInfo, encoderParameters);
                // ToArray copies the bytes, so the returned stream remains valid after the
                // MemoryStream is disposed.
                return new ReadOnlyMemoryStream(stream.ToArray());
            }
        }
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            return  encoders.FirstOrDefault(t => t.MimeType == mimeType);
        }
        /// <summary>
        /// Each entry is a stream from a fresh clone, one per variation, in list order; the caller
        /// owns these clones.
        /// </summary>
        public IList<Stream> GetVariationsPreviews()
        {
            return m_PanoramaVariations.Select(t => t.Preview.Clone().AsIoStream).ToList();
        }

        /// <summary>
        /// Reads the flag from the descriptor, not from the variation object, so the index must be
        /// valid in the descriptor list.
        /// </summary>
        public bool NightImagesAvailable(int variationIndex)
        {
            return m_FileDescriptor.PanoramaVariationsList[variationIndex].HasNight;
        }

        /// <summary>
        /// Passes the filename along so image data is referenced as ranges of the file rather than
        /// copied into memory.
        /// </summary>
        public static PanoramaFile FromFile(string filename)
        {
            using (var fileStream = File.OpenRead(filename))
            {
                try
                {
                    return FromFile(fileStream, filename);
                }
                finally
                {
                    fileStream.Close();
                }
            }
        }

        public static PanoramaFile FromFile(Stream input, string filename = null)
        {
            return FromFile(input, out _, filename);
        }
        /// <summary>
        /// Parses the whole container in order: GUID, descriptor length, XML, the image streams of
        /// each variation, and, from version 2 on, the main preview and company logo. The raw XML
        /// is also returned through descriptorXml.
        /// </summary>
        public static PanoramaFile FromFile(Stream input, out string descriptorXml, string filename = null)
        {
            var guidBuf = new byte[16];
            // The count returned by Read is not checked, so the GUID comparison below is the first
            // check on the input.
            input.Read(guidBuf, 0, 16);
            var guid = new Guid(guidBuf);

            if (guid != PANORAMA_FORMAT_GUID)
            {
                throw new FormatException("GUID is not valid");
            }

            var descriptorLengthBytes = new byte[4];
            input.Read(descriptorLengthBytes, 0, 4);

            // The length uses BitConverter's native byte order, matching Save. ReadBytes rejects
            // negative values and values past the end of the stream.
            var descriptorSize = BitConverter.ToInt32(descriptorLengthBytes, 0);
            var descriptorBytes = ReadBytes(input, descriptorSize);
            // Encoding.Unicode is UTF-16 little-endian, the same encoding Save writes with.
            descriptorXml = System.Text.Encoding.Unicode.GetString(descriptorBytes);
            
            // The root element name must match the one Save uses.
            var fileDescriptor = XmlSerializer.Deserialize<PanoramaFileDescriptor>(descriptorXml, "PanoramaDescription");
            var panoramaFile = new PanoramaFile()
            {
                Name = fileDescriptor.PanoramaName,
                Version = fileDescriptor.PanoramaVersion,
                PritezaVersion = fileDescriptor.PritezaVersion,
                Author = fileDescriptor.PanoramaAuthor,
                Description = fileDescriptor.PanoramaDescription,
                Collection = fileDescriptor.Collection,
                Company = fileDescriptor.Company,
                RoomType = fileDescriptor.RoomType,
                Keywords = fileDescriptor.Keywords,
                RenderQuality = fileDescriptor.Quality,
                RenderType = fileDescriptor.EngineType,
                CreatedTime = fileDescriptor.CreatedTime,
                PublishedTime = fileDescriptor.PublishedTime,
                ShowInfo = fileDescriptor.AllowShowProjectItemsInfo
            };
            // Each rebuilt TileInfo reuses the deserialized descriptor object, so the object and
            // its list entry share one descriptor.
            foreach (var tfd in fileDescriptor.TileInfoList)
            {
                var tf = new TileInfo(tfd.TileID, tfd.Brand, tfd.Series, tfd.OrderNumber, tfd.TileType,
                        tfd.TileSize, tfd.Amount, tfd.AmountToOrder, tfd.Unit, tfd.SinglePrice, tfd.Price) 
                    {Descriptor = tfd};
                panoramaFile.m_TileInfos.Add(tf);
                panoramaFile.FileDescriptorTileInfo.Add(tfd);
            }
            foreach (var sfd in fileDescriptor.SaniInfoList)
            {
                var sf = new SaniInfo(sfd.SaniID, sfd.BrandId, sfd.UniqueId, sfd.Brand,
                                        sfd.Series, sfd.Description, sfd.OrderNumber,
                                        sfd.SaniSize, sfd.Quantity, sfd.SinglePrice, sfd.Price) { Descriptor = sfd };
                panoramaFile.m_SaniInfos.Add(sf);
                panoramaFile.FileDescriptorSaniInfo.Add(sfd);
            }
            // There is no public setter for PanoramaGuid, so it is copied straight into the new
            // descriptor.
            panoramaFile.m_FileDescriptor.PanoramaGuid = fileDescriptor.PanoramaGuid;

            // Variations are read in descriptor order, and each image consumes the next
            // ImagesLengths entry, so the index advances by one per read.
            for (int i = 0; i < fileDescriptor.PanoramaVariationsList.Count; i++)
            {
                var pv = new PanoramaVariation()
                {
                    Name = fileDescriptor.PanoramaVariationsList[i].Name
                };

                // Entry 0 is the small preview, and entries 1 to 6 are the day faces in the order
                // back, bottom, front, left, right, top.
                int index = 0;
                var preview = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                var back = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                var bottom = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                var front = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                var left = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                var right = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                var top = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                // A panorama preview is read only from version 1 on and when the count minus one
                // is a multiple of 7. For example, 8 entries (7 plus preview) and 15 entries (7,
                // preview, six night faces, night preview) pass this check, while 7 or 13 entries
                // fail it.
                if (fileDescriptor.PanoramaVersion >= 1 && ((fileDescriptor.PanoramaVariationsList[i].ImagesLengths.Count - 1) % 7 == 0))
                {
                    var panoPreview = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    pv.PanoramaPreview = panoPreview;
                }
                var images = new PanoramaImagesSet(back, bottom, front, left, right, top, true);
                pv.Preview = preview;
                pv.Images = images;

                // Six night faces follow in the same face order as the day set, after the panorama
                // preview when one is present.
                if (fileDescriptor.PanoramaVariationsList[i].HasNight)
                {
                    var backNight = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    var bottomNight = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    var frontNight = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    var leftNight = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    var rightNight = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    var topNight = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index++], filename);
                    var nightImages = new PanoramaImagesSet(backNight, bottomNight, frontNight, 
                        leftNight, rightNight, topNight, true);
                    pv.NightImages = nightImages;
                }
                else
                {
                    pv.NightImages = null;
                }

                // Same version and count test as above, combined with HasNight; 15 entries is the
                // shape that reaches this branch.
                if (fileDescriptor.PanoramaVersion >= 1 && ((fileDescriptor.PanoramaVariationsList[i].ImagesLengths.Count - 1) % 7 == 0) 
                    && fileDescriptor.PanoramaVariationsList[i].HasNight)
                {
                    // Index is not incremented here because this is the variation's last entry.
                    var panoNightPreview = ReadToReadOnlyStream(input, fileDescriptor.PanoramaVariationsList[i].ImagesLengths[index], filename);
                    pv.PanoramaNightPreview = panoNightPreview;
                }
                // Object and list share the same descriptor instance, just as with the tile and
                // sani entries.
                pv.Descriptor = fileDescriptor.PanoramaVariationsList[i];

                panoramaFile.m_PanoramaVariations.Add(pv);
                panoramaFile.m_FileDescriptor.PanoramaVariationsList.Add(fileDescriptor.PanoramaVariationsList[i]);
            }
            // Main preview and company logo follow all variations only from version 2 on. For
            // older files MainPreview stays unset, and its getter falls back to the first
            // variation.
            if (fileDescriptor.PanoramaVersion >= 2)
            {
                var mainPreview = ReadToReadOnlyStream(input, fileDescriptor.MainPreviewLength, filename);
                panoramaFile.MainPreview = mainPreview;
                var companyLogo = ReadToReadOnlyStream(input, fileDescriptor.CompanyLogoLength, filename);
                panoramaFile.CompanyLogo = companyLogo;
            }
            return panoramaFile;
        }
        #endregion

        /// <summary>
        /// Writes in the layout FromFile reads: GUID, int32 XML length, UTF-16 XML, the streams of
        /// each variation, then the main preview and logo. Each stream is copied from its current
        /// position and then rewound to 0, so positions must be 0 on entry.
        /// </summary>
        public void Save(Stream output)
        {
            // Setting version 2 tells FromFile to expect the trailing main preview and logo
            // sections.
            Version = 2;
            // This getter lazily creates a main preview whenever a variation exists, so the length
            // is 0 only when there are no variations. A length of 0 makes FromFile read an empty
            // stream rather than leave the property null.
            m_FileDescriptor.MainPreviewLength = MainPreview != null ?
                (int) MainPreview.AsIoStream.Length : 0;
            // Reads the field directly, so no clone is made just to measure the length.
            m_FileDescriptor.CompanyLogoLength = m_CompanyLogo != null ?
                (int)m_CompanyLogo.AsIoStream.Length : 0;

            // Missing day previews are generated, and night previews too when night images exist,
            // before the descriptor is serialized.
            foreach (var panoramaVariation in m_PanoramaVariations)
            {
                if (panoramaVariation.PanoramaPreview == null)
                {
                    panoramaVariation.GeneratePanoramaPreview(true);
                }
                if (panoramaVariation.GetNightImages() != null && panoramaVariation.PanoramaNightPreview == null)
                {
                    panoramaVariation.GeneratePanoramaPreview(false);
                }
            }
            // The root name "PanoramaDescription" must match the one FromFile passes when
            // deserializing.
            string xml = XmlSerializer.SerializeToString("PanoramaDescription", m_FileDescriptor);
            byte[] xmlData = System.Text.Encoding.Unicode.GetBytes(xml);


            // The header is always 16 GUID bytes plus 4 length bytes before the XML.
            output.Write(PANORAMA_FORMAT_GUID.ToByteArray(), 0, 16);
            output.Write(BitConverter.GetBytes(xmlData.Length), 0, 4);
            output.Write(xmlData, 0, xmlData.Length);


            // Per variation, the order is preview, day images, panorama preview, and then, if
            // present, night images and night preview.
            foreach (var variation in m_PanoramaVariations)
            {
                // Positions are rewound after each copy so the same streams can be saved again or
                // read by other code.
                variation.Preview.AsIoStream.CopyTo(output);
                variation.Preview.AsIoStream.Position = 0;

                variation.GetImages().Write(output);
                variation.GetImages().ResetPositions();

                variation.PanoramaPreview.AsIoStream.CopyTo(output);
                variation.PanoramaPreview.AsIoStream.Position = 0;

                if (variation.GetNightImages() != null)
                {
                    variation.GetNightImages().Write(output);
                    variation.GetNightImages().ResetPositions();
                    variation.PanoramaNightPreview.AsIoStream.CopyTo(output);
                    variation.PanoramaNightPreview.AsIoStream.Position = 0;
                }
            }


            // Written after all variations, matching the version-2 branch in FromFile.
            if (MainPreview != null)
            {
                MainPreview.AsIoStream.CopyTo(output);
                MainPreview.AsIoStream.Position = 0;
            }

            // The logo comes last in the file, so it is written last.
            if (m_CompanyLogo != null)
            {
                m_CompanyLogo.AsIoStream.CopyTo(output);
                m_CompanyLogo.AsIoStream.Position = 0;
            }
        }
        /// <summary>
        /// Releases the main preview, the logo, and every variation's streams.
        /// </summary>
        public void Dispose()
        {
            if (m_MainPreview != null)
            {
                m_MainPreview.Dispose();
                m_MainPreview = null;
            }
            if (m_CompanyLogo != null)
            {
                m_CompanyLogo.Dispose();
            }
            foreach (var panoramaVariation in m_PanoramaVariations)
            {
                panoramaVariation.Dispose();
            }
        }
    }
}
