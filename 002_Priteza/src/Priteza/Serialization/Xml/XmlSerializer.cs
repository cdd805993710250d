using System;
using System.Xml;

namespace Priteza.Serialization.Xml
{
	/// <summary>
	/// Writes an IXmlSerializable to an Xml string, and builds an object back from one through the
	/// static FromXml(XmlDeserializationInfo) of its type.
	/// </summary>
	public static class XmlSerializer
	{
		public static string SerializeToString(string rootName, IXmlSerializable obj)
		{
			var document = new XmlDocument();
			var root = document.CreateElement(rootName);
			document.AppendChild(root);
			obj.ToXml(new XmlSerializationInfo(root));
			return document.OuterXml;
		}

		public static T Deserialize<T>(string xml, string rootName)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			var root = document[rootName];
			if (root == null)
			{
				throw new FormatException("Root element " + rootName + " is missing");
			}
			var fromXml = (Func<XmlDeserializationInfo, T>)Delegate.CreateDelegate(
				typeof(Func<XmlDeserializationInfo, T>), typeof(T), "FromXml");
			return fromXml(new XmlDeserializationInfo(root));
		}
	}
}
