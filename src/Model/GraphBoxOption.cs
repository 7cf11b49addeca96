/*
 * Holds the horizontal zoom and axis range settings of one graph box, and writes them to XML by
 * hand as attributes of a single GraphBoxOption element. WriteXml emits an attribute only for each
 * nullable value that is set, formatted with five decimals under Constants.CultureUS. ReadXml
 * parses the attributes back with the same culture and leaves a property untouched when its
 * attribute is absent or empty, so a value that round-trips comes back rounded to five decimals.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Sdmt.Model
{
	public class GraphBoxOption : IXmlSerializable
	{
		public string BoxId { get; set; }

		public double? HorizontalZoomRangeStart { get; set; }

		public double? HorizontalZoomRangeEnd { get; set; }

		public double? HAxisMin { get; set; }

		public double? HAxisMax { get; set; }

		public double? HAxisMaxDefault { get; set; }

		public double? HAxisMinDefault { get; set; }

		public GraphBoxOption()
		{

		}

		public GraphBoxOption(string id)
		{
			this.BoxId = id;
		}

		public XmlSchema GetSchema()
		{
			// Returning null is the usual IXmlSerializable answer when no schema is supplied.
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// Nothing is read unless the reader is already positioned on a GraphBoxOption element;
			// otherwise every property keeps its current value.
			if (reader.NodeType == XmlNodeType.Element && reader.Name == "GraphBoxOption")
			{
				this.BoxId = reader.GetAttribute("BoxId");

				string str = reader.GetAttribute("HorizontalZoomRangeStart");
				// A missing or empty attribute stays null rather than becoming 0, which matches
				// WriteXml skipping null values.
				if (!string.IsNullOrEmpty(str))
				{
					// Parsing with the same culture used for writing keeps the decimal point
					// consistent whatever the machine's locale is.
					this.HorizontalZoomRangeStart = double.Parse(str, Constants.CultureUS);
				}

				str = reader.GetAttribute("HorizontalZoomRangeEnd");
				if (!string.IsNullOrEmpty(str))
				{
					this.HorizontalZoomRangeEnd = double.Parse(str, Constants.CultureUS);
				}

				str = reader.GetAttribute("HAxisMin");
				if (!string.IsNullOrEmpty(str))
				{
					this.HAxisMin = double.Parse(str, Constants.CultureUS);
				}

				str = reader.GetAttribute("HAxisMax");
				if (!string.IsNullOrEmpty(str))
				{
					this.HAxisMax = double.Parse(str, Constants.CultureUS);
				}

				str = reader.GetAttribute("HAxisMaxDefault");
				if (!string.IsNullOrEmpty(str))
				{
					this.HAxisMaxDefault = double.Parse(str, Constants.CultureUS);
				}

				str = reader.GetAttribute("HAxisMinDefault");
				if (!string.IsNullOrEmpty(str))
				{
					this.HAxisMinDefault = double.Parse(str, Constants.CultureUS);
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("GraphBoxOption");
			writer.WriteAttributeString("BoxId", this.BoxId);
			if (this.HorizontalZoomRangeStart.HasValue)
			{
				// The f5 format rounds to five decimals, so 12.3456789 is written as "12.34568".
				writer.WriteAttributeString("HorizontalZoomRangeStart", string.Format(Constants.CultureUS, "{0:f5}", this.HorizontalZoomRangeStart.Value));
			}
			if (this.HorizontalZoomRangeEnd.HasValue)
			{
				writer.WriteAttributeString("HorizontalZoomRangeEnd", string.Format(Constants.CultureUS, "{0:f5}", this.HorizontalZoomRangeEnd.Value));
			}
			if (this.HAxisMin.HasValue)
			{
				writer.WriteAttributeString("HAxisMin", string.Format(Constants.CultureUS, "{0:f5}", this.HAxisMin.Value));
			}
			if (this.HAxisMax.HasValue)
			{
				writer.WriteAttributeString("HAxisMax", string.Format(Constants.CultureUS, "{0:f5}", this.HAxisMax.Value));
			}
			if (this.HAxisMaxDefault.HasValue)
			{
				writer.WriteAttributeString("HAxisMaxDefault", string.Format(Constants.CultureUS, "{0:f5}", this.HAxisMaxDefault.Value));
			}
			if (this.HAxisMinDefault.HasValue)
			{
				writer.WriteAttributeString("HAxisMinDefault", string.Format(Constants.CultureUS, "{0:f5}", this.HAxisMinDefault.Value));
			}
			writer.WriteEndElement();
		}
	}
}
