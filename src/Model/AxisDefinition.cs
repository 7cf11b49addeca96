/*
 * Plain settings for one chart axis: type, optional log base and limits, units, title and
 * direction, with read-only flags that are true exactly when each optional value is set.
 */
namespace Sdmt.Model
{
    public class AxisDefinition
    {
        public int AxisType { get; set; }

        public double? LogBase { get; set; }

        public bool LogBaseSpecified { get { return LogBase.HasValue; } }

        public string UnitOfMeasurement { get; set; }

        public string Title { get; set; }

        public bool IsInverse { get; set; }

        public double? MinVal { get; set; }

        public bool MinValSpecified { get { return MinVal.HasValue; } }

        public double? MaxVal { get; set; }

        public bool MaxValSpecified { get { return MaxVal.HasValue; } }
    }
}
