namespace Priteza.Framework.Panorama
{
	/// <summary>
	/// Defines panorama's type 
	/// </summary>
	public enum PanoramaType
	{
		/// <summary>
		/// Way to project 3d panorama into 2d rectangle.
		/// </summary>
		Equirectangular,
		/// <summary>
		/// Cubic is one; adding members before it changes its value.
		/// </summary>
		Cubic
	}
}
