using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Priteza.Serialization.Xml;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// The part of the panorama description that holds one variation: its name, whether it has
    /// night images, the lengths of its images in the order they are stored, and its hotspots.
    /// </summary>
    public class PanoramaVariationDescriptor : IXmlSerializable
    {
        public PanoramaType Type { get; private set; }
        public string Name { get; private set; }
        public bool HasNight { get; private set; }
        /// <summary>
        /// Stored and read back; nothing in the library acts on it.
        /// </summary>
        public bool Flag { get; private set; }
        public List<int> ImagesLengths { get; private set; }
        public List<Hotspot> Hotspots { get; private set; }

        public PanoramaVariationDescriptor(PanoramaType type, string name, bool hasNight, bool flag,
            List<int> imagesLengths, List<Hotspot> hotspots)
        {
            Type = type;
            Name = name;
            HasNight = hasNight;
            Flag = flag;
            ImagesLengths = imagesLengths;
            Hotspots = hotspots;
        }

        public void ToXml(XmlSerializationInfo info)
        {
            info.AddIntElement("Type", (int)Type);
            info.AddStringElement("Name", Name);
            info.AddBoolElement("HasNight", HasNight);
            info.AddBoolElement("Flag", Flag);
            info.AddStringElement("ImagesLengths", string.Join(",", ImagesLengths.Select(l => XmlConvert.ToString(l))));
            info.AddListElement("Hotspots", "Hotspot", Hotspots);
        }

        public static PanoramaVariationDescriptor FromXml(XmlDeserializationInfo info)
        {
            var lengths = info.GetStringElement("ImagesLengths", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return new PanoramaVariationDescriptor((PanoramaType)info.GetIntElement("Type", 0),
                info.GetStringElement("Name", null), info.GetBoolElement("HasNight", false),
                info.GetBoolElement("Flag", false), lengths.Select(XmlConvert.ToInt32).ToList(),
                info.GetListElement("Hotspots", Hotspot.FromXml));
        }
    }
}
