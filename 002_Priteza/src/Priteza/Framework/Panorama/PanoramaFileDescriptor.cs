/*
 * Holds a panorama's metadata and item lists and moves them to and from Xml through the
 * serialization info helpers. ToXml writes one element per property, and FromXml rebuilds a new
 * instance from elements of the same names, giving each Get call a fallback value. Enums travel as
 * ints and the Guid as text, so both methods must keep matching names and conversions.
 */
using System;
using System.Collections.Generic;
using Priteza.Datamodel.Architect;
using Priteza.Framework.Panorama.Rendering;
using Priteza.Serialization.Xml;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// The Xml description at the head of a .vipr file: the panorama's properties, its variations,
    /// tiles and sanitary items, and the lengths of the main preview and company logo.
    /// </summary>
    public class PanoramaFileDescriptor : IXmlSerializable
    {
        public string PanoramaName { get; set; }
        public int PanoramaVersion { get; set; }
        public string PritezaVersion { get; set; }
        public string PanoramaDescription { get; set; }
        /// <summary>
        /// Stored as its int value, so renumbering the enum members changes how existing files read
        /// back.
        /// </summary>
        public RenderEngineTypes EngineType { get; set; }
        public bool AllowShowProjectItemsInfo { get; set; }
        public RenderQuality Quality { get; set; }
        public RoomTypes RoomType { get; set; }
        public string Company { get; set; }
        public string Collection { get; set; }
        public string Keywords { get; set; }
        public string PanoramaAuthor { get; set; }
        /// <summary>
        /// Read back as DateTime.MinValue when FromXml's fallback is used.
        /// </summary>
        public DateTime CreatedTime { get; set; }
        public DateTime PublishedTime { get; set; }
        public Guid PanoramaGuid { get; set; }
        /// <summary>
        /// The three lists have private setters and are created in the constructor, so they are
        /// never null after construction; FromXml fills them with AddRange rather than replacing
        /// them.
        /// </summary>
        public List<PanoramaVariationDescriptor> PanoramaVariationsList { get; private set; }
        public List<TileInfoDescriptor> TileInfoList { get; private set; }
        public List<SaniInfoDescriptor> SaniInfoList { get; private set; }
        public int MainPreviewLength { get; set; }
        public int CompanyLogoLength { get; set; }

        /// <summary>
        /// Every new descriptor gets a fresh Guid; FromXml then overwrites it with the stored one,
        /// or with Guid.Empty when its fallback is used.
        /// </summary>
        public PanoramaFileDescriptor()
        {
            PanoramaGuid = Guid.NewGuid();
            PanoramaVariationsList = new List<PanoramaVariationDescriptor>();
            TileInfoList = new List<TileInfoDescriptor>();
            SaniInfoList = new List<SaniInfoDescriptor>();
        }

        /// <summary>
        /// The element names here are the ones FromXml looks up, so renaming one side alone breaks
        /// the round trip.
        /// </summary>
        public void ToXml(XmlSerializationInfo info)
        {
            info.AddStringElement("PanoramaName", PanoramaName);
            info.AddIntElement("PanoramaVersion", PanoramaVersion);
            info.AddStringElement("PritezaVersion", PritezaVersion);
            info.AddStringElement("PanoramaDescription", PanoramaDescription);
            info.AddIntElement("EngineType", (int)EngineType);
            info.AddBoolElement("AllowShowProjectItemsInfo", AllowShowProjectItemsInfo);
            info.AddIntElement("Quality", (int)Quality);
            info.AddIntElement("RoomType", (int)RoomType);
            info.AddStringElement("Company", Company);
            info.AddStringElement("Collection", Collection);
            info.AddStringElement("Keywords", Keywords);
            info.AddStringElement("PanoramaAuthor", PanoramaAuthor);
            info.AddDateTimeElement("CreatedTime", CreatedTime);
            info.AddDateTimeElement("PublishedTime", PublishedTime);
            // The "D" format writes 32 hex digits in hyphenated groups, which FromXml parses back
            // with the Guid constructor.
            info.AddStringElement("PanoramaGuid", PanoramaGuid.ToString("D"));
            info.AddListElement("PanoramaVariationsList", "PanoramaVariation", PanoramaVariationsList);
            info.AddListElement("TileInfoList", "TileInfo", TileInfoList);
            info.AddListElement("SaniInfoList", "SaniInfo", SaniInfoList);
            info.AddIntElement("MainPreviewLength", MainPreviewLength);
            info.AddIntElement("CompanyLogoLength", CompanyLogoLength);
        }

        public static PanoramaFileDescriptor FromXml(XmlDeserializationInfo info)
        {
            // Properties are set in an object initializer, so the lists made by the constructor
            // stay in place for the AddRange calls below. A malformed Guid string makes the Guid
            // constructor throw FormatException.
            var descriptor = new PanoramaFileDescriptor
            {
                PanoramaName = info.GetStringElement("PanoramaName", null),
                PanoramaVersion = info.GetIntElement("PanoramaVersion", 0),
                PritezaVersion = info.GetStringElement("PritezaVersion", null),
                PanoramaDescription = info.GetStringElement("PanoramaDescription", null),
                EngineType = (RenderEngineTypes)info.GetIntElement("EngineType", 0),
                AllowShowProjectItemsInfo = info.GetBoolElement("AllowShowProjectItemsInfo", false),
                Quality = (RenderQuality)info.GetIntElement("Quality", 0),
                RoomType = (RoomTypes)info.GetIntElement("RoomType", 0),
                Company = info.GetStringElement("Company", null),
                Collection = info.GetStringElement("Collection", null),
                Keywords = info.GetStringElement("Keywords", null),
                PanoramaAuthor = info.GetStringElement("PanoramaAuthor", null),
                CreatedTime = info.GetDateTimeElement("CreatedTime", DateTime.MinValue),
                PublishedTime = info.GetDateTimeElement("PublishedTime", DateTime.MinValue),
                PanoramaGuid = new Guid(info.GetStringElement("PanoramaGuid", Guid.Empty.ToString())),
                MainPreviewLength = info.GetIntElement("MainPreviewLength", 0),
                CompanyLogoLength = info.GetIntElement("CompanyLogoLength", 0)
            };
            // Each list element is turned into an item by that type's own FromXml, and the items
            // are appended in the order returned.
            descriptor.PanoramaVariationsList.AddRange(info.GetListElement("PanoramaVariationsList", PanoramaVariationDescriptor.FromXml));
            descriptor.TileInfoList.AddRange(info.GetListElement("TileInfoList", TileInfoDescriptor.FromXml));
            descriptor.SaniInfoList.AddRange(info.GetListElement("SaniInfoList", SaniInfoDescriptor.FromXml));
            return descriptor;
        }
    }
}
