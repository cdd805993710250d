/*
 * Holds one free-text string in its settable Info property.
 */
namespace Priteza.Framework.Panorama
{
    public class AdditionalInfo
    {
        public string Info { get; set; }
    }
}
