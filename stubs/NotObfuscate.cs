// Stands in for NineRays.Obfuscator.NotObfuscateAttribute, the marker attribute of an obfuscator
// that no package registry serves; it does nothing. Internal, so each project that links it keeps
// its own copy without clashing with another's.
namespace NineRays.Obfuscator
{
    internal sealed class NotObfuscateAttribute : System.Attribute
    {
    }
}
