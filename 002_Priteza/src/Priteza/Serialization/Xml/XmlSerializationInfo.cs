using System;
using System.Collections.Generic;
using System.Xml;

namespace Priteza.Serialization.Xml
{
	/// <summary>
	/// Writes values as attributes and child elements of one Xml element. Numbers and dates are
	/// written culture-invariant.
	/// </summary>
	public class XmlSerializationInfo
	{
		private readonly XmlElement m_Element;

		public XmlSerializationInfo(XmlElement element)
		{
			m_Element = element;
		}

		public void AddStringAttribute(string name, string value)
		{
			m_Element.SetAttribute(name, value);
		}

		public void AddStringElement(string name, string value)
		{
			AddElement(name).InnerText = value;
		}

		public void AddFloatElement(string name, float value)
		{
			AddStringElement(name, XmlConvert.ToString(value));
		}

		public void AddIntElement(string name, int value)
		{
			AddStringElement(name, XmlConvert.ToString(value));
		}

		public void AddBoolElement(string name, bool value)
		{
			AddStringElement(name, XmlConvert.ToString(value));
		}

		public void AddDateTimeElement(string name, DateTime value)
		{
			AddStringElement(name, XmlConvert.ToString(value, XmlDateTimeSerializationMode.RoundtripKind));
		}

		/// <summary>
		/// Writes each item as a child element named itemName of a new element named name.
		/// </summary>
		public void AddListElement(string name, string itemName, IEnumerable<IXmlSerializable> items)
		{
			var list = new XmlSerializationInfo(AddElement(name));
			foreach (var item in items)
			{
				item.ToXml(new XmlSerializationInfo(list.AddElement(itemName)));
			}
		}

		private XmlElement AddElement(string name)
		{
			var element = m_Element.OwnerDocument.CreateElement(name);
			m_Element.AppendChild(element);
			return element;
		}
	}
}
