/*
 * Holds the chart display settings as a set of nullable flags plus a tree of per-test, per-page
 * and per-box axis and zoom settings, and saves and loads them as XML. The Set methods walk the
 * tree by test id, then page id, then box id, creating any missing level before they write the
 * values, so callers never have to build the path first. The Get methods walk the same path but
 * only read, returning null as soon as a level is missing. Serialization is hand-written through
 * IXmlSerializable, and Copy reuses it to make a deep copy, so what a copy keeps is exactly what
 * WriteXml writes and ReadXml reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;

using Sdmt.ViewModel;

namespace Sdmt.Model
{
    /// <summary>
    /// Because the class implements IXmlSerializable, XmlSerializer calls ReadXml and WriteXml
    /// instead of reflecting over the properties, so the element layout is set by those two
    /// methods.
    /// </summary>
    public class GraphOption : IXmlSerializable
    {
        [XmlElement(IsNullable = true)]
        public bool? ShowWater { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? ShowZabs { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? HideLegend { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? DmtIntro { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? VsIntro { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? VpIntro { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? OverlayPlots { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? OverlayBefore { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? Formule { get; set; }
        [XmlElement(IsNullable = true)]
        public bool? GPS { get; set; }
        /// <summary>
        /// Neither this nor ReportExcelPath nor GPS is written by WriteXml, so they are not saved
        /// to XML and come back unset after Copy.
        /// </summary>
        public string ReportPath { get; set; }
        public string ReportExcelPath { get; set; }

        /// <summary>
        /// Created empty in the constructor so the lookups below can search it without a null
        /// check; ReadXml appends to it.
        /// </summary>
        public List<GraphTestOption> TestOptions { get; set; }

        public GraphOption()
        {
            TestOptions = new List<GraphTestOption>();
        }

        /// <summary>
        /// Makes a deep copy by serializing into memory and deserializing, so the copy shares no
        /// test, page or box objects with this instance. On any exception it logs the message and
        /// returns null, so callers must handle a null result.
        /// </summary>
        public GraphOption Copy()
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {

                    XmlSerializer xs = new XmlSerializer(typeof(GraphOption));
                    xs.Serialize(ms, this);
                    // Rewinds the stream, which is left at its end after Serialize; without this
                    // Deserialize would find nothing to read.
                    ms.Position = 0;

                    return (GraphOption)xs.Deserialize(ms);
                }
            }
            catch (Exception exc)
            {
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "GraphOption.Copy() - {0}", exc.Message));
            }
            return null;
        }

        /// <summary>
        /// Returns the first page with a matching id under the first test with a matching id, or
        /// null if either is missing; nothing is created.
        /// </summary>
        public GraphPageOption GetPageOption(string testId, string pageId)
        {
            var test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if(test != null)
            {
                return test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            }
            return null;
        }

        /// <summary>
        /// Same path as GetPageOption, one level deeper; a missing test, page or box gives null.
        /// </summary>
        public GraphBoxOption GetBoxOption(string testId, string pageId, string boxId)
        {
            var test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test != null)
            {
                var page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
                if(page != null)
                {
                    return page.BoxOptions.FirstOrDefault(x => x.BoxId == boxId);
                }
            }
            return null;
        }

        /// <summary>
        /// Lets a caller that already holds a page skip the test and page search; a null page gives
        /// null.
        /// </summary>
        public GraphBoxOption GetBoxOption(GraphPageOption page, string boxId)
        {
            if(page != null)
            {
                return page.BoxOptions.FirstOrDefault(x => x.BoxId == boxId);
            }

            return null;
        }

        /// <summary>
        /// Find-or-create walk: for example, with an empty TestOptions a call for ("T1", "P1",
        /// "B1") adds one test, one page and one box, then sets the range. Ids are matched with ==,
        /// and when ids repeat only the first match is used. Leaving both range arguments out
        /// writes null to both bounds, which clears a range that was set before.
        /// </summary>
        public void SetBoxOptionsZoomRange(string testId, string pageId, string boxId, double? zoomRangeStart = null, double? zoomRangeEnd = null)
        {
            GraphTestOption test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test == null)
            {
                test = new GraphTestOption();
                test.TestId = testId;
                TestOptions.Add(test);
            }

            GraphPageOption page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                page = new GraphPageOption();
                page.PageId = pageId;
                test.PageOptions.Add(page);
            }

            GraphBoxOption box = page.BoxOptions.FirstOrDefault(x => x.BoxId == boxId);
            if (box == null)
            {
                box = new GraphBoxOption();
                box.BoxId = boxId;
                page.BoxOptions.Add(box);
            }

            // Both bounds are overwritten together, so passing only a start also sets the end to
            // null.
            box.HorizontalZoomRangeStart = zoomRangeStart;
            box.HorizontalZoomRangeEnd = zoomRangeEnd;
        }

        /// <summary>
        /// Uses the same find-or-create walk as above; all four horizontal axis values are
        /// overwritten, so a null argument clears the stored value.
        /// </summary>
        public void SetBoxOptionsAxis(string testId, string pageId, string boxId, double? min, double? max, double? minDefault, double? maxDefault)
        {
            GraphTestOption test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test == null)
            {
                test = new GraphTestOption();
                test.TestId = testId;
                TestOptions.Add(test);
            }

            GraphPageOption page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                page = new GraphPageOption();
                page.PageId = pageId;
                test.PageOptions.Add(page);
            }

            GraphBoxOption box = page.BoxOptions.FirstOrDefault(x => x.BoxId == boxId);
            if (box == null)
            {
                box = new GraphBoxOption();
                box.BoxId = boxId;
                page.BoxOptions.Add(box);
            }

            box.HAxisMin = min;
            box.HAxisMax = max;
            box.HAxisMinDefault = minDefault;
            box.HAxisMaxDefault = maxDefault;
        }

        /// <summary>
        /// Walks only to the page level, creating the test and page if needed; a call with no range
        /// arguments sets both vertical bounds to null.
        /// </summary>
        public void SetPageOptionsZoomRange(string testId, string pageId, double? zoomRangeStart = null, double? zoomRangeEnd = null)
        {
            GraphTestOption test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test == null)
            {
                test = new GraphTestOption();
                test.TestId = testId;
                TestOptions.Add(test);
            }

            GraphPageOption page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                page = new GraphPageOption();
                page.PageId = pageId;
                test.PageOptions.Add(page);
            }

            page.VerticalZoomRangeStart = zoomRangeStart;
            page.VerticalZoomRangeEnd = zoomRangeEnd;
        }

        /// <summary>
        /// Same as SetPageOptionsZoomRange but stores the bounds in the page's separate absolute
        /// vertical range fields.
        /// </summary>
        public void SetPageOptionsAbsZoomRange(string testId, string pageId, double? zoomRangeStart = null, double? zoomRangeEnd = null)
        {
            GraphTestOption test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test == null)
            {
                test = new GraphTestOption();
                test.TestId = testId;
                TestOptions.Add(test);
            }

            GraphPageOption page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                page = new GraphPageOption();
                page.PageId = pageId;
                test.PageOptions.Add(page);
            }

            page.VerticalZoomAbsRangeStart = zoomRangeStart;
            page.VerticalZoomAbsRangeEnd = zoomRangeEnd;
        }

        /// <summary>
        /// Creates the test and page if missing, then overwrites all four vertical axis values,
        /// nulls included.
        /// </summary>
        public void SetPageOptionsAxis(string testId, string pageId, double? min, double? max, double? minDefault, double? maxDefault)
        {
            GraphTestOption test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test == null)
            {
                test = new GraphTestOption();
                test.TestId = testId;
                TestOptions.Add(test);
            }

            GraphPageOption page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                page = new GraphPageOption();
                page.PageId = pageId;
                test.PageOptions.Add(page);
            }

            page.VAxisMin = min;
            page.VAxisMax = max;
            page.VAxisMinDefault = minDefault;
            page.VAxisMaxDefault = maxDefault;
        }

        /// <summary>
        /// Creates the test and page if missing and then stores min and max in the page's absolute
        /// axis fields.
        /// </summary>
        public void SetPageOptionsAbsAxis(string testId, string pageId, double? min, double? max, double? minDefault, double? maxDefault)
        {
            GraphTestOption test = TestOptions.FirstOrDefault(x => x.TestId == testId);
            if (test == null)
            {
                test = new GraphTestOption();
                test.TestId = testId;
                TestOptions.Add(test);
            }

            GraphPageOption page = test.PageOptions.FirstOrDefault(x => x.PageId == pageId);
            if (page == null)
            {
                page = new GraphPageOption();
                page.PageId = pageId;
                test.PageOptions.Add(page);
            }

            page.VAxisAbsMin = min;
            page.VAxisAbsMax = max;
        }

        /// <summary>
        /// Returns null because no XSD is provided; this is the usual return for IXmlSerializable.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Moves past any declaration or whitespace to the element, so the empty-element check
            // reads the right node.
            reader.MoveToContent();
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            // A self-closing element has already been consumed by ReadStartElement and has no
            // children, so reading further would run into the parent's nodes.
            if (isEmptyElement)
            {
                return;
            }
            // Keeps reading until an end tag named TestOptions or GraphOption. When test options
            // are present the loop stops on the TestOptions end tag and returns with the reader
            // there; when TestOptions was empty, WriteXml wrote no such element and the loop stops
            // on the GraphOption end tag.
            while (reader.NodeType != XmlNodeType.EndElement || (reader.Name != "TestOptions" && reader.Name != "GraphOption"))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string nodeName = reader.Name;
                    switch (nodeName)
                    {
                        case "ShowWater":
                            // ReadElementContentAsBoolean parses the text as an xs:boolean and
                            // moves the reader past the end tag, so the loop needs no extra Read
                            // here.
                            ShowWater = reader.ReadElementContentAsBoolean();
                            break;
                        case "ShowZabs":
                            ShowZabs = reader.ReadElementContentAsBoolean();
                            break;
                        case "HideLegend":
                            HideLegend = reader.ReadElementContentAsBoolean();
                            break;
                        case "DmtIntro":
                            DmtIntro = reader.ReadElementContentAsBoolean();
                            break;
                        case "VsIntro":
                            VsIntro = reader.ReadElementContentAsBoolean();
                            break;
                        case "VpIntro":
                            VpIntro = reader.ReadElementContentAsBoolean();
                            break;
                        case "OverlayPlots":
                            OverlayPlots = reader.ReadElementContentAsBoolean();
                            break;
                        case "OverlayBefore":
                            OverlayBefore = reader.ReadElementContentAsBoolean();
                            break;
                        case "Formule":
                            Formule = reader.ReadElementContentAsBoolean();
                            break;
                        // Wrapper elements are stepped into with a single Read, so their children
                        // are handled by later passes of the loop.
                        case nameof(GraphOption):
                            reader.Read();
                            break;
                        case nameof(TestOptions):
                            reader.Read();
                            break;
                        // Each test entry reads itself; the Read afterwards moves past the node
                        // GraphTestOption.ReadXml leaves the reader on before the loop carries on.
                        case nameof(GraphTestOption):
                            {
                                var val = new GraphTestOption();
                                val.ReadXml(reader);
                                TestOptions.Add(val);
                                reader.Read();
                                break;
                            }
                        // An unknown element is stepped into rather than skipped, so its child
                        // elements also pass through this switch.
                        default:
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    // Text, whitespace and end tags with other names are stepped over one node at
                    // a time.
                    reader.Read();
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // A null writer writes nothing and raises no error.
            if (writer != null)
            {
                // A flag is written only when it has a value, so a null flag leaves no element,
                // and ReadXml then leaves that property null.
                if(ShowWater.HasValue)
                {
                    writer.WriteStartElement("ShowWater");
                    // WriteValue writes the boolean in xs:boolean form, which
                    // ReadElementContentAsBoolean parses back.
                    writer.WriteValue(ShowWater);
                    writer.WriteEndElement();
                }
                if (ShowZabs.HasValue)
                {
                    writer.WriteStartElement("ShowZabs");
                    writer.WriteValue(ShowZabs);
                    writer.WriteEndElement();
                }
                if (HideLegend.HasValue)
                {
                    writer.WriteStartElement("HideLegend");
                    writer.WriteValue(HideLegend);
                    writer.WriteEndElement();
                }
                if (DmtIntro.HasValue)
                {
                    writer.WriteStartElement("DmtIntro");
                    writer.WriteValue(DmtIntro);
                    writer.WriteEndElement();
                }
                if (VsIntro.HasValue)
                {
                    writer.WriteStartElement("VsIntro");
                    writer.WriteValue(VsIntro);
                    writer.WriteEndElement();
                }
                if (VpIntro.HasValue)
                {
                    writer.WriteStartElement("VpIntro");
                    writer.WriteValue(VpIntro);
                    writer.WriteEndElement();
                }
                if (OverlayPlots.HasValue)
                {
                    writer.WriteStartElement("OverlayPlots");
                    writer.WriteValue(OverlayPlots);
                    writer.WriteEndElement();
                }
                if (OverlayBefore.HasValue)
                {
                    writer.WriteStartElement("OverlayBefore");
                    writer.WriteValue(OverlayBefore);
                    writer.WriteEndElement();
                }
                if (Formule.HasValue)
                {
                    writer.WriteStartElement("Formule");
                    writer.WriteValue(Formule);
                    writer.WriteEndElement();
                }
                // The TestOptions wrapper is written only when there is at least one entry. Each
                // test writes its own element inside the wrapper, and ReadXml reads these back
                // under the GraphTestOption name.
                if(TestOptions.Count > 0)
                {
                    writer.WriteStartElement("TestOptions");
                    foreach(var opt in TestOptions)
                    {
                        opt.WriteXml(writer);
                    }

                    writer.WriteEndElement();
                }
            }
        }
    }
}
