/*
 * Names processor architectures; Unknown is implicitly zero, so it is the default.
 */
namespace Priteza.Datamodel
{
	public enum Platform
	{
		Unknown,
		X86,
		X64
	}
}
