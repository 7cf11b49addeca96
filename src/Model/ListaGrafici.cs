/*
 * The XML root that lists graph definitions, with each one serialized as a repeated Grafico
 * element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sdmt.Model
{
	[XmlRoot]
	public class ListaGrafici
	{
		[XmlElement(typeof(GraphDefinition), ElementName = "Grafico")]
		public List<GraphDefinition> GraphDefinitions { get; set; }

		public ListaGrafici()
		{
			GraphDefinitions = new List<GraphDefinition>();
		}
	}
}
