namespace Priteza.Framework.Util
{
	/// <summary>
	/// Defines various algorithms for encrypting/decrypting image streams.
	/// </summary>
	public enum ImageEncryptionMethod
	{
		/// <summary>
		/// The legacy encryption method where all bytes are always XORed in the same manner.
		/// </summary>
		Legacy,

		/// <summary>
		/// "Improved security" version where the bits are swapped too.
		/// </summary>
		SwappedBits
	}
}
