namespace Priteza.Framework.Panorama
{
	/// <summary>
	/// Kinds of hotspots.
	/// </summary>
	public enum HotspotType
	{
		/// <summary>
		/// Implicit values, so the order must stay as it is.
		/// </summary>
		Info,
		Action
	}
}
