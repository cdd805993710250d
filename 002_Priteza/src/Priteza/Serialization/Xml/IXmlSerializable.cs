using System.Xml;

namespace Priteza.Serialization.Xml
{
	/// <summary>
	/// Entity that knows how to serialize/deserialize itself from Xml.
	/// </summary>
	public interface IXmlSerializable
	{
		/// <summary>
		/// Writes enity to given (already created) Xml element.
		/// </summary>
		/// <param name="info">Xml element where object must be written.</param>
		void ToXml(XmlSerializationInfo info);
	}
}
