/*
 * Holds bindable import settings and message payloads, and builds the list of report pages to
 * render. LoadPages and LoadSitePages walk the configured graph pages and keep each visible page
 * that has at least one visible box. The count helpers count a box once if its id resolves in the
 * box definitions and it is visible, or twice for double graphs. The single-test variant judges
 * visibility against model.GraphTest, the site variant against the model and model.GraphTestList.
 */
using System.Collections.Generic;
using Sdmt.Classes;
using Sdmt.Model;
using Sdmt.ViewModel;
using Telerik.Windows.Controls;

namespace Sdmt
{
    public class MeasureImport : GalaSoft.MvvmLight.ObservableObject
    {
        private ImportMode mode;
        /// <summary>
        /// Private auto-properties serve as the stores behind Source and Destination; the public
        /// setters notify only on real changes.
        /// </summary>
        private string source { get; set; }
        private string destination { get; set; }
        public ImportMode Mode
        {
            get { return mode; }
            set
            {
                if (mode != value)
                {
                    mode = value;
                    RaisePropertyChanged("Mode");
                }
            }
        }
        public string Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                    RaisePropertyChanged("Source");
                }
            }
        }
        public string Destination
        {
            get { return destination; }
            set
            {
                if (destination != value)
                {
                    destination = value;
                    RaisePropertyChanged("Destination");
                }
            }
        }
    }

    public class RedrawChartsMessage
    {
        public string Content { get; set; }
    }

    public class ProgressMessage
    {
        public string Header { get; set; }
        public string StepDescription { get; set; }
        /// <summary>
        /// Percent, Step and TotalSteps are nullable, so a message may carry a percentage, a step
        /// count, both or neither.
        /// </summary>
        public double? Percent { get; set; }
        public int? Step { get; set; }
        public int? TotalSteps { get; set; }
    }

    public class ReportPage
    {
        public GraphPageDefinition GraphPage { get; set; }
        public int BoxCount { get; set; }
        /// <summary>
        /// Returns an empty list when the model or either definition set is null; pages keep their
        /// configured order.
        /// </summary>
        public static List<ReportPage> LoadPages(ReportViewModel model)
        {
            List<ReportPage> pages = new List<ReportPage>();
            if (model != null && model.GraphPages != null && model.BoxDefinitions != null)
            {
                for (int i = 0; i < model.GraphPages.GraphPages.Count; i++)
                {
                    GraphPageDefinition page = model.GraphPages.GraphPages[i];
                    if (page.IsVisible(model.GraphTest))
                    {
                        int count = CountBoxes(model, page.Graphs);
                        // Pages whose graphs resolve to no visible box are left out.
                        if (count > 0)
                        {
                            pages.Add(new ReportPage
                            {
                                GraphPage = page,
                                BoxCount = count
                            });
                        }
                    }
                }
            }
            return pages;
        }

        /// <summary>
        ///     Conta il numero di riquadri del foglio
        /// </summary>
        private static int CountBoxes(ReportViewModel model, List<string> graphs)
        {
            int result = 0;
            for (int i = 0; i < graphs.Count; i++)
            {
                if (model.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == graphs[i]))
                {
                    GraphDefinition box = model.BoxDefinitions.GraphDefinitions.Find(x => x.Id == graphs[i]);
                    if (box.IsVisible(model.GraphTest))
                    {
                        result++;
                        // Conta due riquadri per i grafici doppi (ex. V. e H.)
                        if (box.GraphType == 2)
                        {
                            result++;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same as LoadPages, but page visibility is judged against the whole model rather than a
        /// single test.
        /// </summary>
        public static List<ReportPage> LoadSitePages(ReportViewModel model)
        {
            List<ReportPage> pages = new List<ReportPage>();
            if (model != null && model.GraphPages != null && model.BoxDefinitions != null)
            {
                for (int i = 0; i < model.GraphPages.GraphPages.Count; i++)
                {
                    GraphPageDefinition page = model.GraphPages.GraphPages[i];
                    if (page.IsVisible(model))
                    {
                        int count = CountSiteBoxes(model, page.Graphs);
                        if (count > 0)
                        {
                            pages.Add(new ReportPage
                            {
                                GraphPage = page,
                                BoxCount = count
                            });
                        }
                    }
                }
            }
            return pages;
        }

        /// <summary>
        ///     Conta il numero di riquadri del foglio
        /// </summary>
        private static int CountSiteBoxes(ReportViewModel model, List<string> graphs)
        {
            int result = 0;
            for (int i = 0; i < graphs.Count; i++)
            {
                if (model.BoxDefinitions.GraphDefinitions.Exists(x => x.Id == graphs[i]))
                {
                    GraphDefinition box = model.BoxDefinitions.GraphDefinitions.Find(x => x.Id == graphs[i]);
                    // Box visibility here is judged against the whole list of site tests instead
                    // of one test.
                    if (box.IsVisible(model.GraphTestList))
                    {
                        result++;
                        // Conta due riquadri per i grafici doppi (ex. V. e H.)
                        if (box.GraphType == 2)
                        {
                            result++;
                        }
                    }
                }
            }

            return result;
        }
    }
}
