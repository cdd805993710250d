namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// A tile used in the panorama, with its order and price data.
    /// </summary>
    public class TileInfo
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
        public TileInfoDescriptor Descriptor { get; set; }

        public TileInfo(uint id, string brand, string series, string orderNumber, string tileType, string size,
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
    }
}
