namespace Priteza.Framework.Panorama.Rendering
{
	/// <summary>
	/// Engines that can render a panorama.
	/// </summary>
	public enum RenderEngineTypes
	{
		/// <summary>
		/// Unknown is zero, so an unset value reads as Unknown.
		/// </summary>
		Unknown = 0,
		PhotoTuning = 10,
		TurboTuning = 20,
		ThreeD = 30
	}
}
