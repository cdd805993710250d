namespace Priteza.Framework.Panorama
{
	/// <summary>
	/// Types of faces (walls) that can have the hotspot.
	/// </summary>
	public enum HotspotFace
	{
		/// <summary>
		/// Back wall.
		/// </summary>
		Back,

		/// <summary>
		/// Bottom wall.
		/// </summary>
		Bottom,

		/// <summary>
		/// Front wall.
		/// </summary>
		Front,

		/// <summary>
		/// Left wall.
		/// </summary>
		Left,

		/// <summary>
		/// Right wall.
		/// </summary>
		Right,

		/// <summary>
		/// Top wall.
		/// </summary>
		Top
	}
}
