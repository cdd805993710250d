using Priteza.Serialization.Xml;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// The part of the panorama description that holds one sanitary item.
    /// </summary>
    public class SaniInfoDescriptor : IXmlSerializable
    {
        public string SaniID { get; private set; }
        public string BrandId { get; private set; }
        public string UniqueId { get; private set; }
        public string Brand { get; private set; }
        public string Series { get; private set; }
        public string Description { get; private set; }
        public string OrderNumber { get; private set; }
        public string SaniSize { get; private set; }
        public int Quantity { get; private set; }
        public float SinglePrice { get; private set; }
        public float Price { get; private set; }

        public SaniInfoDescriptor(string id, string brandId, string uniqueId, string brand, string series,
            string description, string orderNumber, string size, int quantity, float sinPrice, float price)
        {
            SaniID = id;
            BrandId = brandId;
            UniqueId = uniqueId;
            Brand = brand;
            Series = series;
            Description = description;
            OrderNumber = orderNumber;
            SaniSize = size;
            Quantity = quantity;
            SinglePrice = sinPrice;
            Price = price;
        }

        public void ToXml(XmlSerializationInfo info)
        {
            info.AddStringElement("SaniID", SaniID);
            info.AddStringElement("BrandId", BrandId);
            info.AddStringElement("UniqueId", UniqueId);
            info.AddStringElement("Brand", Brand);
            info.AddStringElement("Series", Series);
            info.AddStringElement("Description", Description);
            info.AddStringElement("OrderNumber", OrderNumber);
            info.AddStringElement("SaniSize", SaniSize);
            info.AddIntElement("Quantity", Quantity);
            info.AddFloatElement("SinglePrice", SinglePrice);
            info.AddFloatElement("Price", Price);
        }

        public static SaniInfoDescriptor FromXml(XmlDeserializationInfo info)
        {
            return new SaniInfoDescriptor(info.GetStringElement("SaniID", null), info.GetStringElement("BrandId", null),
                info.GetStringElement("UniqueId", null), info.GetStringElement("Brand", null),
                info.GetStringElement("Series", null), info.GetStringElement("Description", null),
                info.GetStringElement("OrderNumber", null), info.GetStringElement("SaniSize", null),
                info.GetIntElement("Quantity", 0), info.GetFloatElement("SinglePrice", 0), info.GetFloatElement("Price", 0));
        }
    }
}
