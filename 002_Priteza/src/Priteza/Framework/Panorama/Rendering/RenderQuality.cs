namespace Priteza.Framework.Panorama.Rendering
{
	/// <summary>
	/// Quality levels of rendering.
	/// </summary>
	public enum RenderQuality
	{
		/// <summary>
		/// No zero member, so a default value matches no named level.
		/// </summary>
		Low = 10,
		Medium = 20,
		High = 30
	}
}
