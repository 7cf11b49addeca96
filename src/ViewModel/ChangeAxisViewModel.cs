namespace Sdmt.ViewModel
{
    /// <summary>
    /// The horizontal axis dialog: the vertical axis dialog's range, defaults and checks, with the
    /// axis unit and number format shown beside the values.
    /// </summary>
    public class ChangeAxisViewModel : ChangeVAxisViewModel
    {
        private string unit;
        private string numberDecimal;

        public string Unit { get => unit; set => Set(ref unit, value); }
        public string NumberDecimal { get => numberDecimal; set => Set(ref numberDecimal, value); }
    }
}
