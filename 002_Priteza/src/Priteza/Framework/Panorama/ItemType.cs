namespace Priteza.Framework.Panorama
{
	/// <summary>
	/// Kinds of items shown in a panorama.
	/// </summary>
	public enum ItemType
	{
		/// <summary>
		/// Explicit values spaced by ten, unlike HotspotObjectType, so numbers of the two enums
		/// differ.
		/// </summary>
		Tile = 10,
		Sanitary = 20
	}
}
