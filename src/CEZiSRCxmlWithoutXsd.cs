/*
 * Reads a calibration XML file into an XmlDocument without schema checks and answers the base
 * class's attribute lookups; the write and set operations do nothing. Elements are found by tag
 * name anywhere below the root, then counted, filtered by attribute text, or read by position.
 * Attribute values that parse as dates are returned as DateTime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace PrinterCalibration
{
	internal class CEZiSRCxmlWithoutXsd : CEZiSRCxml
	{
		private XmlDocument m_doc;

		public CEZiSRCxmlWithoutXsd(string xsd_path)
			: base(xsd_path)
		{
			m_doc = new XmlDocument();
			// With no resolver, external references in the loaded file are not resolved.
			m_doc.XmlResolver = null;
		}

		public override void Clear()
		{
			if (m_doc != null)
			{
				m_doc.RemoveAll();
				m_xml_path = String.Empty;
			}
		}

		public override void ReadXml(string path)
		{
			// A missing file leaves the previously loaded document and path unchanged.
			if (File.Exists(path))
			{
				m_doc.Load(path);
				m_xml_path = path;
			}
		}

		public override void WriteXml(string path)
		{
			// no use
		}

		protected override int GetCount(string element)
		{
			try
			{
				XmlNodeList nodeList = m_doc.DocumentElement.GetElementsByTagName(element);
				return nodeList.Count;
			}
			catch
			{
				// An empty document has no DocumentElement, so the failed lookup counts as zero
				// elements.
				return 0;
			}
		}

		protected override int[] GetIndex(string element, string attribute, string value)
		{
			List<int> indexes = new List<int>();
			for (int i = 0; i < GetCount(element); i++)
			{
				// The attribute text is compared, since GetValue gives a date back as DateTime.
				if (value == ((XmlElement)m_doc.DocumentElement.GetElementsByTagName(element).Item(i)).GetAttribute(attribute))
				{
					indexes.Add(i);
				}
			}

			return indexes.ToArray();
		}

		protected override object GetValue(string element, string attribute, int index)
		{
			string value = string.Empty;

			try
			{
				XmlNodeList nodeList = m_doc.DocumentElement.GetElementsByTagName(element);
				XmlElement xmlElement = (XmlElement)nodeList.Item(index);
				value = xmlElement.GetAttribute(attribute);
				// A value that parses as a date is returned as DateTime. Anything else comes back
				// as the string read so far, which is empty when the element lookup failed.
				return DateTime.Parse(value);
			}
			catch
			{
				return value;
			}
		}

		protected override void SetValue(string element, string attribute, string value)
		{
			// no use
		}
	}
}
