namespace Priteza.Framework.Panorama
{
	/// <summary>
	/// Kinds of objects a hotspot can point at.
	/// </summary>
	public enum HotspotObjectType
	{
		/// <summary>
		/// Implicit values, so the order must stay as it is.
		/// </summary>
		Tile,
		Sanitary
	}
}
