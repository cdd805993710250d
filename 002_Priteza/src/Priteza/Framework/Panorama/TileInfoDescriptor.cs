using System.Xml;
using Priteza.Serialization.Xml;

namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// The part of the panorama description that holds one tile.
    /// </summary>
    public class TileInfoDescriptor : IXmlSerializable
    {
        public uint TileID { get; private set; }
        public string Brand { get; private set; }
        public string Series { get; private set; }
        public string OrderNumber { get; private set; }
        public string TileType { get; private set; }
        public string TileSize { get; private set; }
        public float Amount { get; private set; }
        public float AmountToOrder { get; private set; }
        public string Unit { get; private set; }
        public float SinglePrice { get; private set; }
        public float Price { get; private set; }

        public TileInfoDescriptor(uint id, string brand, string series, string orderNumber, string tileType, string size,
            float amount, float amountToOrder, string unit, float sinPrice, float price)
        {
            TileID = id;
            Brand = brand;
            Series = series;
            OrderNumber = orderNumber;
            TileType = tileType;
            TileSize = size;
            Amount = amount;
            AmountToOrder = amountToOrder;
            Unit = unit;
            SinglePrice = sinPrice;
            Price = price;
        }

        public void ToXml(XmlSerializationInfo info)
        {
            info.AddStringElement("TileID", XmlConvert.ToString(TileID));
            info.AddStringElement("Brand", Brand);
            info.AddStringElement("Series", Series);
            info.AddStringElement("OrderNumber", OrderNumber);
            info.AddStringElement("TileType", TileType);
            info.AddStringElement("TileSize", TileSize);
            info.AddFloatElement("Amount", Amount);
            info.AddFloatElement("AmountToOrder", AmountToOrder);
            info.AddStringElement("Unit", Unit);
            info.AddFloatElement("SinglePrice", SinglePrice);
            info.AddFloatElement("Price", Price);
        }

        public static TileInfoDescriptor FromXml(XmlDeserializationInfo info)
        {
            return new TileInfoDescriptor(XmlConvert.ToUInt32(info.GetStringElement("TileID", "0")),
                info.GetStringElement("Brand", null), info.GetStringElement("Series", null),
                info.GetStringElement("OrderNumber", null), info.GetStringElement("TileType", null),
                info.GetStringElement("TileSize", null), info.GetFloatElement("Amount", 0),
                info.GetFloatElement("AmountToOrder", 0), info.GetStringElement("Unit", null),
                info.GetFloatElement("SinglePrice", 0), info.GetFloatElement("Price", 0));
        }
    }
}
