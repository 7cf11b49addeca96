using System.IO;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt.ViewModel
{
    /// <summary>
    /// The dissipation chart of the report: one dissipation of a test of the site, processed as
    /// on the processing page with that test's calibration.
    /// </summary>
    public class DissImageViewModel : DissElabViewModel
    {
        private GraphTest graphTest;

        public GraphTest GraphTest
        {
            get { return graphTest; }
            set
            {
                graphTest = value;
                SetCalibration(ReportDataSource.LoadDmtCalibration(Path.Combine(ReportDataSource.SiteFolder, value.Code)));
            }
        }
    }
}
