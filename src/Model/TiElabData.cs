/*
 * Data carriers for processing recorded signals. They hold three groups of processing parameters
 * with a JSON-based copy, per-sensor settings, timed samples from one or three channels, summary
 * statistics, and the results with their plotted series. XML attributes on several members decide
 * which values a serializer writes and how. The result class raises no notifications from its
 * auto-properties.
 */
namespace Sdmt.Model
{
    using GalaSoft.MvvmLight;
    using Newtonsoft.Json;
    using Sdmt.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;


    public class SismoElabParameters
    {
        public FilterTI Filter { get; set; }
        public WindowTI Window { get; set; }
        public RephaseTI Rephase { get; set; }

        /// <summary>
        /// Fills all three groups, so a new instance has no null parameter group.
        /// </summary>
        public SismoElabParameters()
        {
            Filter = new FilterTI();
            Window = new WindowTI();
            Rephase = new RephaseTI();
        }

        public SismoElabParameters Copy()
        {
            try
            {
                using (var stream = new System.IO.MemoryStream())
                {
                    // Round-trips through JSON, so the result shares no objects with this
                    // instance, and later edits to either one do not affect the other.
                    var json = JsonConvert.SerializeObject(this);
                    return JsonConvert.DeserializeObject<SismoElabParameters>(json);
                }
            }
            catch (Exception ex)
            {
                // On any failure the message is logged and the method falls through to return
                // null, so callers must be ready for a null copy.
                MainViewModel.log.Error(string.Format(Constants.CultureIT, "SismoElabParameters.Copy() - {0}", ex.Message));
            }

            return null;
        }
    }


    public class FilterTI
    {
        public int Code { get; set; }
        /// <summary>
        /// IsNullable makes an XML serializer write a null as an element marked nil instead of
        /// leaving it out.
        /// </summary>
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public int? P1 { get; set; }
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public int? P2 { get; set; }
    }


    public class WindowTI
    {
        public int Code { get; set; }
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public double? P1 { get; set; }
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public double? P2 { get; set; }
    }


    public class RephaseTI
    {
        public int Code { get; set; }
        [System.Xml.Serialization.XmlElement(IsNullable = true)]
        public double? P1 { get; set; }
    }


    public class Sensor
    {
        public int ID { get; set; }

        public double ZSensor { get; set; }

        public int DelaySample { get; set; }
    }


    public class SensorSample
    {
        /// <summary>
        /// Counter and Time are not written to XML, so after reading back they hold 0.
        /// </summary>
        [XmlIgnore]
        public int Counter { get; set; }
        [XmlIgnore]
        public double Time { get; set; }

        [XmlAttribute]
        public double? S { get; set; }
    }


    public class SismoSample
    {
        [XmlIgnore]
        public int Counter { get; set; }
        [XmlIgnore]
        public double Time { get; set; }

        [XmlAttribute]
        public double? S1 { get; set; }

        [XmlAttribute]
        public double? S2 { get; set; }

        [XmlAttribute]
        public double? S3 { get; set; }
    }


    internal class SismoStatistic
    {
        public double MediaS { get; set; }
        public double SommaS { get; set; }
        public double MinS { get; set; }
        public double MaxS { get; set; }
        public int idxMinS { get; set; }
        public int idxMaxS { get; set; }
    }


    public class TIElabData : ObservableObject
    {
        public double? Vs { get; set; }
        public double MaxTime { get; set; }
        public double? TimeShift { get; set; }
        public int RecordedMax { get; set; }
        public int RephasedMax { get; set; }

        /// <summary>
        /// There is no initializer, so each list of series is null until assigned.
        /// </summary>
        public List<List<SensorSample>> PlotItems { get; set; }
        public List<List<SensorSample>> PlotFilterItems { get; set; }
        public List<List<SensorSample>> PlotRephaseItems { get; set; }
    }
}
