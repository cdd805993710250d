using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Priteza.Serialization.Xml
{
	/// <summary>
	/// Reads what XmlSerializationInfo wrote; a missing value gives the default passed in.
	/// </summary>
	public class XmlDeserializationInfo
	{
		private readonly XmlElement m_Element;

		public XmlDeserializationInfo(XmlElement element)
		{
			m_Element = element;
		}

		public string GetStringAttribute(string name, string defaultValue)
		{
			return m_Element.HasAttribute(name) ? m_Element.GetAttribute(name) : defaultValue;
		}

		public string GetStringElement(string name, string defaultValue)
		{
			var element = m_Element[name];
			return element != null ? element.InnerText : defaultValue;
		}

		public float GetFloatElement(string name, float defaultValue)
		{
			return GetElement(name, defaultValue, XmlConvert.ToSingle);
		}

		public int GetIntElement(string name, int defaultValue)
		{
			return GetElement(name, defaultValue, XmlConvert.ToInt32);
		}

		public bool GetBoolElement(string name, bool defaultValue)
		{
			return GetElement(name, defaultValue, XmlConvert.ToBoolean);
		}

		public DateTime GetDateTimeElement(string name, DateTime defaultValue)
		{
			return GetElement(name, defaultValue, s => XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind));
		}

		/// <summary>
		/// Builds one item with fromXml for each child element of the element named name.
		/// </summary>
		public List<T> GetListElement<T>(string name, Func<XmlDeserializationInfo, T> fromXml)
		{
			var element = m_Element[name];
			return element == null ? new List<T>() :
				element.ChildNodes.OfType<XmlElement>().Select(e => fromXml(new XmlDeserializationInfo(e))).ToList();
		}

		private T GetElement<T>(string name, T defaultValue, Func<string, T> parse)
		{
			var value = GetStringElement(name, null);
			return value != null ? parse(value) : defaultValue;
		}
	}
}
