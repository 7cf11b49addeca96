/*
 * Plain holder for a horizontal axis maximum and a time shift value.
 */
namespace Sdmt.MessengerClass
{
    public class HorizontalAxis
    {
        public double Max {get;set;}
        public double TimeShift { get; set; }
    }
}
