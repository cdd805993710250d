namespace Priteza.Framework.Panorama
{
    /// <summary>
    /// A sanitary item used in the panorama, with its order and price data.
    /// </summary>
    public class SaniInfo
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
        public SaniInfoDescriptor Descriptor { get; set; }

        public SaniInfo(string id, string brandId, string uniqueId, string brand, string series, string description,
            string orderNumber, string size, int quantity, float sinPrice, float price)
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
    }
}
