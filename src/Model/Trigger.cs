/*
 * Settings for four trigger kinds, each a plain class whose scalars are marked so an XML
 * serializer writes them as attributes. None of them validates or notifies; the recorded kind also
 * holds a list of integers.
 */
namespace Sdmt.Model
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class AutomaticTrigger
    {
        private int _loopSamples;
        private int _sensibility;

        [XmlAttribute]
        public int LoopSamples
        {
            get { return _loopSamples; }
            set { _loopSamples = value; }
        }

        [XmlAttribute]
        public int Sensibility
        {
            get { return _sensibility; }
            set { _sensibility = value; }
        }
    }

    public class ExternalTrigger
    {
        private int _delay;

        [XmlAttribute]
        public int Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }
    }

    public class ImmediateTrigger
    {
        private bool _inuse;

        /// <summary>
        /// Excluded from XML, so the flag is never saved and reads back as false.
        /// </summary>
        [XmlIgnore]
        public bool InUse
        {
            get { return _inuse; }
            set { _inuse = value; }
        }
    }

    public class RecordedTrigger
    {
        private int _delay;
        private int _samples;
        private int _sampleTime;
        private int _loopSamples;
        private double _deltaDelay;
        private double _userDelay;
        private List<int> _t;

        [XmlAttribute]
        public int Delay
        {
            get { return _delay; }
            set { _delay = value; }
        }

        [XmlAttribute]
        public int Samples
        {
            get { return _samples; }
            set { _samples = value; }
        }

        [XmlAttribute]
        public int SampleTime
        {
            get { return _sampleTime; }
            set { _sampleTime = value; }
        }

        [XmlAttribute]
        public int LoopSamples
        {
            get { return _loopSamples; }
            set { _loopSamples = value; }
        }

        [XmlAttribute]
        public double DeltaDelay
        {
            get { return _deltaDelay; }
            set { _deltaDelay = value; }
        }

        [XmlAttribute]
        public double UserDelay
        {
            get { return _userDelay; }
            set { _userDelay = value; }
        }

        /// <summary>
        /// With XmlElement on a list, each number is written as its own T element directly inside
        /// the parent, with no wrapping element.
        /// </summary>
        [XmlElement(ElementName = "T", Type = typeof(int))]
        public List<int> T
        {
            get { return _t; }
            set { _t = value; }
        }

        public RecordedTrigger()
        {
            // Starting with an empty list keeps T non-null for a new instance, so code can add to
            // it without a null check.
            _t = new List<int>();
        }
    }
}
