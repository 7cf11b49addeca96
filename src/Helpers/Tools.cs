/*
 * Provides static helpers for the input and display code: parsing and rounding numbers typed with
 * either separator, testing whether text parses, choosing the test to act on and checking for a
 * fractional part. ClearDoubleNumber, OnlyNumber and RoundText turn commas into dots before
 * parsing, so both separators are accepted, while OnlyIntegerNumber does not. GetTest reads the
 * shared selection held by ReportDataSource and MainViewModel.
 */
using Sdmt.BusinessObjects;
using Sdmt.Model;
using Sdmt.ViewModel;
using System;
using System.Globalization;

namespace Sdmt.Helpers
{
    internal static class Tools
    {

        /// <summary>
        /// Accepts a comma or a dot as the decimal point: "3,5" becomes 3.5, but "1,234.5" turns
        /// into "1.234.5" and gives null. text must not be null.
        /// </summary>
        internal static double? ClearDoubleNumber(string text)
        {
            double lFinalResult;
            string prevText = text.Replace(",", ".");

            NumberStyles style = NumberStyles.Float;

            if (double.TryParse(prevText, style, CultureInfo.InvariantCulture, out lFinalResult))
            {
                // Parsed with the invariant culture so the dot made above is always read as
                // the decimal point, whatever the current culture.
                lFinalResult = double.Parse(prevText, NumberFormatInfo.InvariantInfo);
                return lFinalResult;
            }
            return null;
        }

        /// <summary>
        /// Joins prevText and then text, trims the result, and returns true when it is not a valid
        /// int in the current culture. For example, "12" + "a" gives true, "12" + "3" gives false,
        /// and a lone "-" also gives false.
        /// </summary>
        internal static bool OnlyIntegerNumber(string text, string prevText = "")
        {
            int lFinalResult;

            prevText += text;
            prevText = prevText.Trim();

            bool isNumber = !int.TryParse(prevText, out lFinalResult);
            if (prevText == "-") { isNumber = false; }
            return isNumber;
        }

        internal static bool OnlyNumber(string text, string prevText = "")
        {
            double lFinalResult;
            // Joins in the opposite order to OnlyIntegerNumber, text before prevText, then returns
            // true when the result is not a double; a lone "-" returns false.
            prevText = text + prevText;
            prevText = prevText.Trim().Replace(",", ".");

            bool isNumber = !double.TryParse(prevText, out lFinalResult);
            if (prevText == "-") { isNumber = false; }
            return isNumber;
        }

        internal static bool RoundText(string text, int dec, out string resp)
        {
            double db;
            // For example, "2,3456" with dec 2 rounds to 2.35. The result is formatted in the
            // current culture, so it may come back with a comma.
            if (double.TryParse(text.Trim().Replace(",", "."), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out db))
            {
                double res = Convert.ToDouble(db);
                res = Math.Round(res, dec);

                resp = res.ToString();
                return true;
            }
            resp = "";
            return false;
        }

        /// <summary>
        /// In overlay mode, a placeholder Test named "Overlay" is always returned. Otherwise the
        /// combo selection wins when it is set and differs from the current test.
        /// </summary>
        public static Test GetTest()
        {
            var test = ReportDataSource.CurrentTest;
            if (MainViewModel.IsOverlay)
            {
                test = new Test { FolderName = "Overlay" };
            }
            else
            {
                if (MainViewModel.CurrentComboSelectedTest != null && ReportDataSource.CurrentTest != MainViewModel.CurrentComboSelectedTest)
                {
                    test = MainViewModel.CurrentComboSelectedTest;
                }

                // With neither a current test nor a combo selection, the same placeholder is
                // returned, so callers never receive null.
                if (test == null) { test = new Test { FolderName = "Overlay" }; }
            }

            return test;
        }


        /// <summary>
        /// For example, 2.5 and -2.5 both leave 0.5 and return true, while 3.00000000001 leaves
        /// 1e-11 and returns false.
        /// </summary>
        public static bool HasDecimals(double value)
        {
            // Verifica se il valore ha decimali significativi (più precisi di 0.0000000001)
            return Math.Abs(value - Math.Truncate(value)) > 0.0000000001;
        }
    }
}
