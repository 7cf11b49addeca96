using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Sdmt.BusinessObjects;
using Sdmt.Classes;

namespace Sdmt.Model
{
    /// <summary>
    /// One point of the G0/M against Kd chart; the ratio is stored under the soil class of the
    /// DMT reading (Id below 0.6 clay, up to 1.8 silt, above sand) and the other two stay null.
    /// </summary>
    public class G0MKdItem
    {
        public double Kd { get; set; }
        public double? Argilla { get; set; }
        public double? Limo { get; set; }
        public double? Sabbia { get; set; }
    }

    /// <summary>
    /// Everything the graphs and the report plot for one test: the processed DMT readings, the
    /// true interval Vs and Vp, the pseudo interval results, the values derived from them, and
    /// the test's colours.
    /// </summary>
    public class GraphTest
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? EndDate { get; set; }
        public double Zabs { get; set; }
        public double Zw { get; set; }
        public string Operators { get; set; }
        public string Remarks { get; set; }
        public string GammaType { get; set; }
        public string UType { get; set; }
        public bool IsOverlay { get; set; }
        public int TestNum { get; set; }
        public string StrWave { get; set; }

        public double MaxDepth { get; set; }
        public double MaxAbsZ { get; set; }
        public double MinAbsZ { get; set; }

        public string RGBColor { get; set; }
        public Brush LineBrush { get; set; }
        public Style PointStyle { get; set; }
        public Style DotStyle { get; set; }

        public Dmt ElabDmt { get; set; } = new Dmt();
        public ObservableCollection<DmtElabItem> DmtItems { get; set; } = new ObservableCollection<DmtElabItem>();
        public double? DeltaA { get; set; }
        public double? DeltaB { get; set; }
        public bool HasDmt { get; set; }
        public bool HasC { get; set; }

        public List<SeismicData> VsAcquire { get; set; } = new List<SeismicData>();
        public List<SeismicData> VpAcquire { get; set; } = new List<SeismicData>();
        public ListaElaborazioniTrueInterval TiElabVs { get; set; } = new ListaElaborazioniTrueInterval();
        public ListaElaborazioniTrueInterval TiElabVp { get; set; } = new ListaElaborazioniTrueInterval();
        public ObservableCollection<ElabTIMainListItem> TiElabMainListVs { get; set; } = new ObservableCollection<ElabTIMainListItem>();
        public ObservableCollection<ElabTIMainListItem> TiElabMainListVp { get; set; } = new ObservableCollection<ElabTIMainListItem>();
        public ObservableCollection<ElabTIListItem> TiElabListVp { get; set; } = new ObservableCollection<ElabTIListItem>();
        internal PiElabVs PiElabVs { get; set; }
        internal PiElabVs PiElabNewVp { get; set; }
        public Gamma GammaVs { get; set; }
        public List<G0MKdItem> G0MKdItems { get; set; } = new List<G0MKdItem>();

        public bool HasVs { get; set; }
        public bool HasVp { get; set; }
        public bool HasVsPi { get; set; }
        public bool HasVpPi { get; set; }
        public bool HasVpTi { get; set; }
        public bool HasSeismic => HasVs || HasVp || HasVsPi || HasVpPi;

        /// <summary>
        /// Line, point and dot styles in the test's own colour.
        /// </summary>
        public void InitColor(Test test)
        {
            RGBColor = test.RGBColor;
            var brush = new SolidColorBrush(test.GetColor());
            LineBrush = brush;
            PointStyle = PathStyle(brush, 8d);
            DotStyle = PathStyle(brush, 4d);
        }

        private static Style PathStyle(Brush brush, double size)
        {
            var style = new Style(typeof(Path));
            style.Setters.Add(new Setter(Shape.FillProperty, brush));
            style.Setters.Add(new Setter(FrameworkElement.WidthProperty, size));
            style.Setters.Add(new Setter(FrameworkElement.HeightProperty, size));
            return style;
        }

        /// <summary>
        /// Loads the Vs seismograms, and their true interval processing (mode 1) or their pseudo
        /// interval processing (mode 2).
        /// </summary>
        public void LoadVsAcquire(Test test)
        {
            VsAcquire = ReportDataSource.LoadVxAcquire(test, Constants.WaveS, true) ?? new List<SeismicData>();
            if (test.IsVsActive == 2)
            {
                PiElabVs = new PiElabVs(test.FolderName, Constants.WaveS);
                HasVsPi = PiElabVs.GetVsAvg()?.Count > 0;
                return;
            }
            TiElabVs = ReportDataSource.LoadElabTI(test, Constants.WaveS);
            TiElabMainListVs = MainList(test, TiElabVs, Constants.WaveS);
            HasVs = TiElabMainListVs.Count > 0;
        }

        /// <summary>
        /// Loads the Vp seismograms, and their true interval processing (mode 1) or their pseudo
        /// interval processing (mode 2).
        /// </summary>
        public void LoadVpAcquire(Test test, bool headerOnly)
        {
            VpAcquire = ReportDataSource.LoadVxAcquire(test, Constants.WaveP, headerOnly) ?? new List<SeismicData>();
            if (test.IsVpActive == 2)
            {
                HasVp = VpAcquire.Count > 0;
                CalcVpPI(test.Name);
                return;
            }
            TiElabVp = ReportDataSource.LoadElabTI(test, Constants.WaveP);
            TiElabMainListVp = MainList(test, TiElabVp, Constants.WaveP);
            TiElabListVp = new ObservableCollection<ElabTIListItem>(TiElabMainListVp.SelectMany(x => x.Strikes));
            HasVp = HasVpTi = TiElabMainListVp.Count > 0;
        }

        private static ObservableCollection<ElabTIMainListItem> MainList(Test test, ListaElaborazioniTrueInterval processings, string wave)
        {
            var list = new ObservableCollection<ElabTIMainListItem>();
            foreach (ElaborazioneTrueInterval processing in processings.Processings.OrderBy(x => x.Z))
            {
                // The seismograms of the depth by their file names ("{FileNumber}.sdm"), where the
                // sensors' depths are read back.
                var item = new ElabTIMainListItem(wave)
                {
                    ZRef = processing.Z,
                    Zabs = test.Zabs - processing.Z,
                    Nfile = processing.Sismogrammi.Select(x => x.FileNumber.ToString(CultureInfo.InvariantCulture)).ToList(),
                };
                item.Fill(processings);
                foreach (SismogrammaTrueInterval sismogramma in processing.Sismogrammi)
                {
                    item.Strikes.Add(new ElabTIListItem
                    {
                        ID = sismogramma.FileNumber,
                        ZRef = processing.Z,
                        Selection = sismogramma.Selection,
                        ElabParams = sismogramma.ElabParams,
                        Vs = sismogramma.DeltaT > 0 && sismogramma.Selection.StartsWith("g") ? Math.Round(sismogramma.DeltaS * 1000 / sismogramma.DeltaT.Value) : (double?)null,
                    });
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Vp/Vs at each depth that has both velocities.
        /// </summary>
        public void CalcVpSuVs()
        {
            foreach (ElabTIMainListItem vs in TiElabMainListVs)
            {
                ElabTIMainListItem vp = TiElabMainListVp.FirstOrDefault(x => Math.Round(x.ZRef, 2) == Math.Round(vs.ZRef, 2));
                vs.VpSuVs = vp?.VsMedia > 0 && vs.VsMedia > 0 ? vp.VsMedia / vs.VsMedia : null;
            }
        }

        /// <summary>
        /// The pseudo interval Vp profile of the named test.
        /// </summary>
        public void CalcVpPI(string testName)
        {
            Test test = ReportDataSource.GetTest(testName);
            PiElabNewVp = new PiElabVs(test?.FolderName ?? Code, Constants.WaveP);
            HasVpPi = PiElabNewVp.GetZavg()?.Count > 0;
        }

        /// <summary>
        /// G0 = rho Vs² (MPa) and the density at each Vs depth, from the test's unit weight.
        /// </summary>
        public void CalcG0Rho(Test test, double gammaTop)
        {
            Gamma gamma = GammaVs ?? new Gamma(TiElabMainListVs.ToList(), gammaTop);
            foreach (ElabTIMainListItem item in TiElabMainListVs)
            {
                double gammaZ = gamma.GetYz(item.ZRef, test.IsDmtActive == 1);
                if (item.ZRef > 0 && item.VsMedia != null && gammaZ > 0)
                {
                    item.G0 = Math.Round(gammaZ / Constants.Gravity * Math.Pow(item.VsMedia.Value, 2) * 0.001, 1);
                    item.Rho = Math.Round(gammaZ / Constants.Gravity * 1000, 0);
                }
                else
                {
                    item.G0 = null;
                    item.Rho = null;
                }
            }
        }

        /// <summary>
        /// G0/M at each DMT reading, with G0 from the Vs interpolated at that depth.
        /// </summary>
        public void CalcG0M(Test test)
        {
            G0MKdItems = new List<G0MKdItem>();
            foreach (DmtElabItem dmt in DmtItems.Where(x => x.Kd > 0 && x.M > 0 && x.Id != null))
            {
                double? vs = VsAt(dmt.Depth);
                if (vs == null || dmt.Gamma <= 0)
                {
                    continue;
                }
                double g0 = dmt.Gamma / Constants.Gravity * vs.Value * vs.Value * 0.001;
                double ratio = g0 / dmt.M.Value;
                var point = new G0MKdItem { Kd = dmt.Kd.Value };
                if (dmt.Id < 0.6)
                {
                    point.Argilla = ratio;
                }
                else if (dmt.Id <= 1.8)
                {
                    point.Limo = ratio;
                }
                else
                {
                    point.Sabbia = ratio;
                }
                G0MKdItems.Add(point);
            }
        }

        /// <summary>
        /// The normalized deviation of the measured Vs from the Vs the DMT predicts at the same
        /// depth: (Vs - VsDMT) / VsDMT.
        /// </summary>
        public void CalcCsdmt(Test test)
        {
            foreach (ElabTIMainListItem item in TiElabMainListVs)
            {
                item.VsDMT = DmtAt(item.ZRef, x => x.DmtVs);
                item.Csdmt = item.VsMedia != null && item.VsDMT > 0 ? (item.VsMedia - item.VsDMT) / item.VsDMT : null;
            }
        }

        private double? VsAt(double depth)
        {
            var points = TiElabMainListVs.Where(x => x.VsMedia != null).OrderBy(x => x.ZRef).ToList();
            return Interpolate(points.Select(x => (x.ZRef, x.VsMedia.Value)).ToList(), depth);
        }

        private double? DmtAt(double depth, Func<DmtElabItem, double?> value)
        {
            var points = DmtItems.Where(x => value(x) != null).OrderBy(x => x.Depth).Select(x => (x.Depth, value(x).Value)).ToList();
            return Interpolate(points, depth);
        }

        /// <summary>
        /// Linear interpolation inside the depth range of the points; null outside it.
        /// </summary>
        private static double? Interpolate(List<(double Depth, double Value)> points, double depth)
        {
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i].Depth == depth)
                {
                    return points[i].Value;
                }
                if (i > 0 && points[i - 1].Depth < depth && depth < points[i].Depth)
                {
                    var (z0, v0) = points[i - 1];
                    var (z1, v1) = points[i];
                    return v0 + (v1 - v0) * (depth - z0) / (z1 - z0);
                }
            }
            return null;
        }
    }
}
