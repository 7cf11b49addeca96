/*
 * Holds the chart pages read from XML and decides, page by page, whether each should be shown.
 * Each page lists integer condition codes, cast to GraphPageConditions, and graph identifiers. The
 * three IsVisible overloads test those codes against one GraphTest, or against every test in a
 * SiteGraphsViewModel or ReportViewModel. Visibility mixes what the test data holds, mainly which
 * fields of its DMT items are filled, with license flags and a Vs option read through
 * ReportDataSource, so a page can change visibility when those values change. The single-test
 * overload stops at the first failing condition, while the two multi-test overloads count passing
 * tests and decide at the end.
 */
using Sdmt.BusinessObjects;
using Sdmt.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Sdmt.Model
{
    /// <summary>
    /// With no name given, the root element takes the class name, ListaPagineGrafici.
    /// </summary>
    [XmlRoot]
    public class ListaPagineGrafici
    {
        /// <summary>
        /// Because the attribute sits on the list itself, each page is written as a repeated
        /// PaginaGrafici element directly under the root, with no wrapping element.
        /// </summary>
        [XmlElement(typeof(GraphPageDefinition), ElementName= "PaginaGrafici")]
        public List<GraphPageDefinition> GraphPages { get; set; }

        /// <summary>
        /// Starting with an empty list means a root with no PaginaGrafici elements gives zero pages
        /// rather than a null list.
        /// </summary>
        public ListaPagineGrafici()
        {
            GraphPages = new List<GraphPageDefinition>();
        }
    }

    /// <summary>
    /// One chart page: an identifier, a title, the condition codes that decide whether it is shown,
    /// and the graphs it holds.
    /// </summary>
    public class GraphPageDefinition
    {
        public string Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Values are read as GraphPageConditions members; a code that matches no case in an
        /// overload's switch has no effect on that overload's result.
        /// </summary>
        public List<int> Conditions { get; set; }

        public List<string> Graphs { get; set; }

        /// <summary>
        /// Both lists start empty, so a page with no conditions passes every check:
        /// IsVisible(GraphTest) returns true for any non-null test, and the multi-test overloads
        /// return true whenever at least one test is present.
        /// </summary>
        public GraphPageDefinition()
        {
            Conditions = new List<int>();
            Graphs = new List<string>();
        }

        /// <summary>
        /// Decides visibility for one test: every condition must pass, and the first failing one
        /// returns false, as does a null model.
        /// </summary>
        public bool IsVisible(GraphTest model)
        {
            if (model == null)
                return false;

            // These counts and flags keep their defaults (zero and false) unless the test has DMT
            // data and the DMT license is on, so without the license thrustPresente reads as zero
            // and, for a DMT test, HasThrust fails while NotHasThrust passes.
            var thrustPresente = 0;
            //area clays
            double suPresenti;
            double phiPresenti;

            //possibile plottare argilla
            var possoPlottareArgilla = false;

            // plot phi come per sabbie
            var phiComeSabbia = false;

            //check specifici per DMT 
            if (model.HasDmt && ReportDataSource.DmtLicense)
            {
                var aBPresente = model.DmtItems.Count(x => x.A != null || x.B != null);
                suPresenti = model.DmtItems.Count(x => x.Su != null);
                phiPresenti = model.DmtItems.Count(x => x.PhiPs != null || x.PhiAx != null || x.PhiPk != null);
                thrustPresente = model.DmtItems.Count(x => x.Thrust != null);

                // Clay plots need at least one item with A or B and at least one with Su, not
                // necessarily the same item: items {A set, Su null} and {A null, B null, Su set}
                // give counts 1 and 1, so this is true. The sand flag likewise needs A or B on
                // some item and any phi value on some item.
                possoPlottareArgilla = aBPresente > 0 && suPresenti > 0;
                phiComeSabbia = aBPresente > 0 && phiPresenti > 0;
            }

            // Conditions are combined with AND in list order; an empty list skips the loop and the
            // method returns true.
            foreach (var condition in Conditions)
            {
                switch ((GraphPageConditions)condition)
                {
                    // In this overload a PagePlot page is never shown, whatever else it lists.
                    case GraphPageConditions.PagePlot:
                        return false;
                    case GraphPageConditions.HasDmt:
                        //dmt non ha licenza
                        if (!model.HasDmt || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                    // NotHasDmt and, below, NotHasVs check only the data here, with no license
                    // flag.
                    case GraphPageConditions.NotHasDmt:
                        if (model.HasDmt)
                            return false;
                        break;
                    case GraphPageConditions.HasC:
                        if (!model.HasDmt || !model.HasC)
                            return false;
                        break;
                    // Unlike NotHasDmt, NotHasC also fails for a test with no DMT data, so it
                    // selects DMT tests that lack C.
                    case GraphPageConditions.NotHasC:
                        if (!model.HasDmt || model.HasC)
                            return false;
                        break;
                    case GraphPageConditions.HasThrust:
                        if (!model.HasDmt || thrustPresente == 0)
                            return false;
                        break;
                    case GraphPageConditions.NotHasThrust:
                        if (!model.HasDmt || thrustPresente > 0)
                            return false;
                        break;
                    case GraphPageConditions.HasVs:
                        if (!model.HasVs || !ReportDataSource.VsLicense)
                            return false;
                        break;
                    case GraphPageConditions.NotHasVs:
                        if (model.HasVs)
                            return false;
                        break;
                    case GraphPageConditions.HasVp:
                        if (!model.HasVp || !ReportDataSource.VpLicense)
                            return false;
                        break;
                    case GraphPageConditions.HasVpTi:
                        if (!model.HasVpTi || !ReportDataSource.VsLicense)
                            return false;
                        break;
                    case GraphPageConditions.HasVpPi:
                        if (!model.HasVpPi || !ReportDataSource.VpLicense)
                            return false;
                        break;
                    case GraphPageConditions.HasVsPi:
                        if (!model.HasVsPi || !ReportDataSource.VsLicense)
                            return false;
                        break;
                    // Passes when the ShowVsDMT option is on or the test has Vs data; it fails
                    // only when both are false.
                    case GraphPageConditions.ShowVsDMT:
                        if (!ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT && !model.HasVs)
                            return false;
                        break;
                    // The five shape cases combine the clay and sand flags; for example clay true
                    // and sand false passes IsClay and IsClayNotSand but fails IsSand,
                    // IsSandAndClay and IsSandNotClay.
                    case GraphPageConditions.IsClay:
                        if (!model.HasDmt || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                    case GraphPageConditions.IsSand:
                        if (!model.HasDmt || !phiComeSabbia || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                    case GraphPageConditions.IsSandAndClay:
                        if (!model.HasDmt || !phiComeSabbia || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                    case GraphPageConditions.IsClayNotSand:
                        if (!model.HasDmt || phiComeSabbia || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                    case GraphPageConditions.IsSandNotClay:
                        if (!model.HasDmt || !phiComeSabbia || possoPlottareArgilla || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                    // && binds tighter than ||, so this fails without DMT data or license, or when
                    // there is no thrust and the test is not clay-only. For a DMT test with the
                    // license, DmtMainQd, DmtMainNotQd and DmtMainOther pass for exactly one of
                    // three groups: any thrust, or clay-only, goes to Qd; no thrust and sand-only
                    // to NotQd; no thrust with both flags or neither to Other.
                    case GraphPageConditions.DmtMainQd:
                        if (!model.HasDmt || (thrustPresente == 0 && (!possoPlottareArgilla || phiComeSabbia) || !ReportDataSource.DmtLicense))
                            return false;
                        break;
                    // Passes only for a DMT test with no thrust, the sand flag set and the clay
                    // flag clear.
                    case GraphPageConditions.DmtMainNotQd:
                        if (!model.HasDmt || ((thrustPresente > 0 || !phiComeSabbia) || possoPlottareArgilla || !ReportDataSource.DmtLicense))
                            return false;
                        break;
                    // Fails when exactly one of the clay and sand flags is set, so with no thrust
                    // a test with both flags or neither passes.
                    case GraphPageConditions.DmtMainOther:
                        if (!model.HasDmt || thrustPresente > 0 || (possoPlottareArgilla && !phiComeSabbia) || (phiComeSabbia && !possoPlottareArgilla) || !ReportDataSource.DmtLicense)
                            return false;
                        break;
                }
            }

            // Reached only when no condition failed.
            return true;
        }

        /// <summary>
        /// Decides visibility for a page that shows several tests at once. Each test gets two
        /// flags: visibile, cleared by failed positive conditions, and notVisibile, cleared by
        /// failed negative ones (NotHasDmt, NotHasC, NotHasThrust, NotHasVs, DmtMainNotQd). The
        /// page is shown when at least one test passes all positive conditions and every test
        /// passes all negative ones; a null model, an empty test list or a SinglePlot condition
        /// gives false.
        /// </summary>
        public bool IsVisible(SiteGraphsViewModel model)
        {
            if (model == null)
                return false;

            // visibili counts tests that pass every positive condition, nonVisibili those that
            // pass every negative one.
            var visibili = 0;
            var nonVisibili = 0;

            foreach (var test in model.GraphTestList)
            {
                var thrustPresente = 0;
                //area clays
                int suPresenti;
                int phiPresenti;

                //possibile plottare argilla
                var possoPlottareArgilla = false;

                // plot phi come per sabbie
                var phiComeSabbia = false;

                //check specifici per DMT 
                if (test.HasDmt)
                {
                    // Here the shape flags are computed whenever the test has DMT data; the DMT
                    // license is instead checked inside each DMT case.
                    var aBPresente = test.DmtItems.Count(x => x.A != null || x.B != null);
                    suPresenti = test.DmtItems.Count(x => x.Su != null);
                    phiPresenti = test.DmtItems.Count(x => x.PhiPs != null || x.PhiAx != null || x.PhiPk != null);
                    thrustPresente = test.DmtItems.Count(x => x.Thrust != null);

                    possoPlottareArgilla = aBPresente > 0 && suPresenti > 0;
                    phiComeSabbia = aBPresente > 0 && phiPresenti > 0;
                }

                // Both flags start true and are only ever cleared, so a single failure of each
                // kind is enough.
                bool visibile = true;
                bool notVisibile = true;

                foreach (var condition in Conditions)
                {
                    switch ((GraphPageConditions)condition)
                    {
                        // SinglePlot returns false for the whole collection as soon as the first
                        // test is examined; with an empty test list the loop never runs and the
                        // result is false anyway.
                        case GraphPageConditions.SinglePlot:
                            return false;
                        case GraphPageConditions.HasDmt:
                            //dmt non ha licenza
                            if (!test.HasDmt || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        // In this overload the negative conditions also need the matching license:
                        // without DmtLicense, NotHasDmt clears notVisibile even for a test with no
                        // DMT data, which hides the page.
                        case GraphPageConditions.NotHasDmt:
                            if (test.HasDmt || !ReportDataSource.DmtLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasC:
                            if (!test.HasDmt || !test.HasC || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasC:
                            if (!test.HasDmt || test.HasC || !ReportDataSource.DmtLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasThrust:
                            if (!test.HasDmt || thrustPresente == 0 || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasThrust:
                            if (!test.HasDmt || thrustPresente > 0 || !ReportDataSource.DmtLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasVs:
                            if (!test.HasVs || !ReportDataSource.VsLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasVs:
                            if (test.HasVs || !ReportDataSource.VsLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasVp:
                            if (!test.HasVp || !ReportDataSource.VpLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.HasVpPi:
                            if (!test.HasVpPi || !ReportDataSource.VpLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.HasVsPi:
                            if (!test.HasVsPi || !ReportDataSource.VsLicense)
                                visibile = false;
                            break;
                        // && binds tighter than ||, so this fails when ShowVsDMT is off and the
                        // test has no Vs, or when the DMT license is off.
                        case GraphPageConditions.ShowVsDMT:
                            if (!ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT && !test.HasVs || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsClay:
                            if (!test.HasDmt || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsSand:
                            if (!test.HasDmt || !phiComeSabbia || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsSandAndClay:
                            if (!test.HasDmt || !phiComeSabbia || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsClayNotSand:
                            if (!test.HasDmt || phiComeSabbia || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsSandNotClay:
                            if (!test.HasDmt || !phiComeSabbia || possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.DmtMainQd:
                            if (!test.HasDmt || (thrustPresente == 0 && (!possoPlottareArgilla || phiComeSabbia) || !ReportDataSource.DmtLicense))
                                visibile = false;
                            break;
                        // DmtMainNotQd counts as a negative condition here: every test must be a
                        // sand-only DMT test with no thrust, or the page is hidden.
                        case GraphPageConditions.DmtMainNotQd:
                            if (!test.HasDmt || ((thrustPresente > 0 || !phiComeSabbia) || possoPlottareArgilla || !ReportDataSource.DmtLicense))
                                notVisibile = false;
                            break;
                        // Unlike the single-test overload, DmtMainOther here asks only for DMT
                        // data and the license, not for a particular mix of the clay and sand
                        // flags.
                        case GraphPageConditions.DmtMainOther:
                            if (!test.HasDmt || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                    }
                }

                // A test can add to both counts, to one, or to neither.
                if (visibile) visibili++;
                if (notVisibile) nonVisibili++;
            }

            // Example with three tests and Conditions {HasVs, NotHasC}, with the DMT and Vs
            // licenses on: if only the first has Vs and all three are DMT tests without C,
            // visibili is 1 and nonVisibili is 3, so the page shows; if one of them had C,
            // nonVisibili would be 2 and the result false.
            if (visibili >= 1)
            {
                return nonVisibili == model.GraphTestList.Count;
            }

            return false;
        }

        /// <summary>
        /// Uses the same two-flag tally and the same final rule as the SiteGraphsViewModel
        /// overload, applied to the report's tests.
        /// </summary>
        public bool IsVisible(ReportViewModel model)
        {
            if (model == null)
                return false;

            var visibili = 0;
            var nonVisibili = 0;

            foreach (var test in model.GraphTestList)
            {
                var thrustPresente = 0;
                //area clays
                int suPresenti;
                int phiPresenti;

                //possibile plottare argilla
                var possoPlottareArgilla = false;

                // plot phi come per sabbie
                var phiComeSabbia = false;

                //check specifici per DMT 
                if (test.HasDmt)
                {
                    var aBPresente = test.DmtItems.Count(x => x.A != null || x.B != null);
                    suPresenti = test.DmtItems.Count(x => x.Su != null);
                    phiPresenti = test.DmtItems.Count(x => x.PhiPs != null || x.PhiAx != null || x.PhiPk != null);
                    thrustPresente = test.DmtItems.Count(x => x.Thrust != null);

                    possoPlottareArgilla = aBPresente > 0 && suPresenti > 0;
                    phiComeSabbia = aBPresente > 0 && phiPresenti > 0;
                }

                bool visibile = true;
                bool notVisibile = true;

                foreach (var condition in Conditions)
                {
                    switch ((GraphPageConditions)condition)
                    {
                        // Returns false for the whole report as soon as the first test is
                        // examined.
                        case GraphPageConditions.SinglePlot:
                            return false;
                        case GraphPageConditions.HasDmt:
                            //dmt non ha licenza
                            if (!test.HasDmt || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasDmt:
                            if (test.HasDmt || !ReportDataSource.DmtLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasC:
                            if (!test.HasDmt || !test.HasC || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasC:
                            if (!test.HasDmt || test.HasC || !ReportDataSource.DmtLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasThrust:
                            if (!test.HasDmt || thrustPresente == 0 || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasThrust:
                            if (!test.HasDmt || thrustPresente > 0 || !ReportDataSource.DmtLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasVs:
                            if (!test.HasVs || !ReportDataSource.VsLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.NotHasVs:
                            if (test.HasVs || !ReportDataSource.VsLicense)
                                notVisibile = false;
                            break;
                        case GraphPageConditions.HasVp:
                            if (!test.HasVp || !ReportDataSource.VpLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.ShowVsDMT:
                            if (!ReportDataSource.CurrentOptions.VsOptions.ShowVsDMT && !test.HasVs || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsClay:
                            if (!test.HasDmt || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsSand:
                            if (!test.HasDmt || !phiComeSabbia || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsSandAndClay:
                            if (!test.HasDmt || !phiComeSabbia || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsClayNotSand:
                            if (!test.HasDmt || phiComeSabbia || !possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.IsSandNotClay:
                            if (!test.HasDmt || !phiComeSabbia || possoPlottareArgilla || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        case GraphPageConditions.DmtMainQd:
                            if (!test.HasDmt || (thrustPresente == 0 && (!possoPlottareArgilla || phiComeSabbia) || !ReportDataSource.DmtLicense))
                                visibile = false;
                            break;
                        case GraphPageConditions.DmtMainNotQd:
                            if (!test.HasDmt || ((thrustPresente > 0 || !phiComeSabbia) || possoPlottareArgilla || !ReportDataSource.DmtLicense))
                                notVisibile = false;
                            break;
                        case GraphPageConditions.DmtMainOther:
                            if (!test.HasDmt || !ReportDataSource.DmtLicense)
                                visibile = false;
                            break;
                        // Unlike the site overload, this switch has no HasVpPi case, so that code
                        // has no effect here, and HasVsPi checks only the data, not VsLicense.
                        case GraphPageConditions.HasVsPi:
                            if (!test.HasVsPi)
                                visibile = false;
                            break;
                    }
                }

                if (visibile) visibili++;
                if (notVisibile) nonVisibili++;
            }

            // Needs a positive match on at least one test and a negative match on every test; an
            // empty list fails the first check.
            if (visibili >= 1)
            {
                return nonVisibili == model.GraphTestList.Count;
            }

            return false;
        }
    }
}
