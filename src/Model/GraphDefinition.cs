/*
 * Describes one graph, including its axes, plotted fields, annotation lines and data source, and
 * decides whether it should be shown. The single-test IsVisible overload requires the data source
 * to be present and licensed, then checks every entry in Conditions. The collection overload
 * applies similar checks to each test and reports visible when at least one test passes them all.
 */
using Sdmt.BusinessObjects;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Sdmt.Model
{
	public class GraphDefinition
	{
		/// <summary>
		/// The collection overload of IsVisible never counts a graph whose GraphType is 1, so that
		/// overload returns false for it.
		/// </summary>
		public int GraphType { get; set; }

		public string Id { get; set; }

		/// <summary>
		/// Each value is cast to GraphConditions. All of them must hold, and values without a
		/// matching case are ignored.
		/// </summary>
		public List<int> Conditions { get; set; }

		public string Title { get; set; }

		public string Unit { get; set; }

		public string UnicodeTitle { get; set; }

		public string NumberDecimal { get; set; }

		public AxisDefinition HAxis { get; set; }

		public AxisDefinition VAxis { get; set; }

		/// <summary>
		/// This value is cast to GraphDataSource. Values without a case add no data-source check.
		/// </summary>
		public int DataSource { get; set; }

		public int LineType { get; set; }

		public List<string> PlotFields { get; set; }

		public List<string> VertFields { get; set; }

		public double? MaxDeltaZ { get; set; }

		/// <summary>
		/// XmlSerializer pairs a bool named after a property with a "Specified" suffix to that
		/// property, so MaxDeltaZ is omitted from the output whenever it is null.
		/// </summary>
		public bool MaxDeltaZSpecified { get { return MaxDeltaZ.HasValue; } }

		public bool ShowWaterMark { get; set; }

		public List<AnnotationLineDefinition> HorizontalLines { get; set; }
		public List<AnnotationLineDefinition> VerticalLines { get; set; }

		public GraphDefinition()
		{
			Conditions = new List<int>();
			PlotFields = new List<string>();
			VertFields = new List<string>();
			HorizontalLines = new List<AnnotationLineDefinition>();
			VerticalLines = new List<AnnotationLineDefinition>();
		}

		public bool IsVisible(GraphTest model)
		{
			if (model == null)
				return false;

			// The model's data must exist and its license must be active. Vs accepts HasVs or
			// HasVsPi, and Vp accepts any of HasVp, HasVpPi or HasVpTi.
			GraphDataSource dsEnum = (GraphDataSource)DataSource;
			switch (dsEnum)
			{
				case GraphDataSource.Dmt:
					if (model == null || !model.HasDmt || !ReportDataSource.DmtLicense)
						return false;
					break;
				case GraphDataSource.Vs:
					if (model == null || !(model.HasVs || model.HasVsPi) || !ReportDataSource.VsLicense)
						return false;
					break;
				case GraphDataSource.Vp:
					if (model == null || !(model.HasVp || model.HasVpPi || model.HasVpTi) || !ReportDataSource.VpLicense)
						return false;
					break;
				// These sources are never visible through this method.
				case GraphDataSource.Incl:
				case GraphDataSource.Diss:
				case GraphDataSource.LoadCycle:
					return false;
			}
			foreach (int condition in this.Conditions)
			{
				GraphConditions currCondition = (GraphConditions)condition;
				switch (currCondition)
				{
					case GraphConditions.HasDmt:
						if (model == null || !model.HasDmt || !ReportDataSource.DmtLicense)
							return false;
						break;
					case GraphConditions.HasC:
						if (model == null || !model.HasC || !ReportDataSource.DmtLicense)
							return false;
						break;
					// This condition fails when the test does have C.
					case GraphConditions.NotHasC:
						if (model == null || model.HasC || !ReportDataSource.DmtLicense)
							return false;
						break;
					case GraphConditions.HasSeismic:
						// Seismic data passes when either the Vs or the Vp license is active.
						if (model == null || !model.HasSeismic || (!ReportDataSource.VsLicense && !ReportDataSource.VpLicense))
							return false;
						break;
					case GraphConditions.HasVs:
						if (model == null || !model.HasVs || !ReportDataSource.VsLicense)
							return false;
						break;
					case GraphConditions.HasVp:
						if (model == null || !model.HasVp || !ReportDataSource.VpLicense)
							return false;
						break;
					case GraphConditions.HasVsPi:
						if (model == null || !model.HasVsPi || !ReportDataSource.VsLicense)
							return false;
						break;
					case GraphConditions.HasPhiPk:
						// One DmtItem with a PhiPk value is enough to pass.
						if (model == null || !model.DmtItems.Any(x => x.PhiPk.HasValue))
							return false;
						break;
					case GraphConditions.HasPhiAx:
						if (model == null || !model.DmtItems.Any(x => x.PhiAx.HasValue))
							return false;
						break;
					case GraphConditions.HasPhiPs:
						if (model == null || !model.DmtItems.Any(x => x.PhiPs.HasValue))
							return false;
						break;
					case GraphConditions.HasThrust:
						if (model == null || !model.DmtItems.Any(x => x.Thrust.HasValue))
							return false;
						break;
					case GraphConditions.NotHasThrust:
						if (model == null || model.DmtItems.Any(x => x.Thrust.HasValue))
							return false;
						break;
					case GraphConditions.ShowSigma:
						// The ShowSigma option value is returned directly, so any conditions
						// listed after it are not checked.
						return ReportDataSource.CurrentOptions.DmtOptions.ShowSigma;
				}
			}
			return true;
		}

		public bool IsVisible(ObservableCollection<GraphTest> graphTestList)
		{
			// Counts the tests that pass the data-source check and every condition.
			int conditionsSupported = 0;
			if (graphTestList != null)
			{
				foreach (GraphTest model in graphTestList)
				{
					// GraphType 1 skips every test, which leaves the count at zero.
					if (GraphType != 1)
					{
						// Any failing positive condition clears visible, and any failing negative
						// condition clears visibleNot. A test counts only when both stay true.
						bool visible = true;
						bool visibleNot = true;

						GraphDataSource dsEnum = (GraphDataSource)DataSource;
						switch (dsEnum)
						{
							case GraphDataSource.Incl:
							case GraphDataSource.Diss:
							case GraphDataSource.LoadCycle:
								// continue moves to the next test without counting this one.
								continue;
							case GraphDataSource.Dmt:
								if (!model.HasDmt || !ReportDataSource.DmtLicense)
									continue;
								break;
							// Unlike the single-test overload, Vs here needs HasVs and Vp needs
							// HasVpPi.
							case GraphDataSource.Vs:
								if (!model.HasVs || !ReportDataSource.VsLicense)
									continue;
								break;
							case GraphDataSource.Vp:
								if (!model.HasVpPi || !ReportDataSource.VpLicense)
									continue;
								break;
						}

						foreach (int condition in Conditions)
						{
							GraphConditions currCondition = (GraphConditions)condition;
							switch (currCondition)
							{
								case GraphConditions.HasDmt:
									if (!model.HasDmt || !ReportDataSource.DmtLicense)
										visible = false;
									break;
								case GraphConditions.HasC:
									// HasC is checked here without the DMT license.
									if (!model.HasC)
										visible = false;
									break;
								case GraphConditions.NotHasC:
									if (model.HasC)
										visibleNot = false;
									break;
								case GraphConditions.HasSeismic:
									if (!model.HasSeismic || (!ReportDataSource.VsLicense && !ReportDataSource.VpLicense))
										visible = false;
									break;
								case GraphConditions.HasVs:
									if (!model.HasVs || !ReportDataSource.VsLicense)
										visible = false;
									break;
								case GraphConditions.HasVp:
									if (!model.HasVp || !ReportDataSource.VpLicense)
										visible = false;
									break;
								case GraphConditions.HasPhiPk:
									// A test without PhiPk does not count, but other tests
									// may still qualify.
									if (!model.DmtItems.Any(x => x.PhiPk.HasValue))
										visible = false;
									break;
								case GraphConditions.HasPhiAx:
									if (!model.DmtItems.Any(x => x.PhiAx.HasValue))
										visible = false;
									break;
								case GraphConditions.HasPhiPs:
									if (!model.DmtItems.Any(x => x.PhiPs.HasValue))
										visible = false;
									break;
								case GraphConditions.HasThrust:
									if (!model.DmtItems.Any(x => x.Thrust.HasValue))
										visible = false;
									break;
								case GraphConditions.NotHasThrust:
									if (model.DmtItems.Any(x => x.Thrust.HasValue))
										visibleNot = false;
									break;
								case GraphConditions.ShowSigma:
									if (!ReportDataSource.CurrentOptions.DmtOptions.ShowSigma)
										visible = false;
									break;
							}
						}

						if (visible && visibleNot)
						{
							conditionsSupported++;
						}
					}

				}
			}
			// For example, with three tests of which only one passes, the result is true. A null
			// or empty list gives false.
			return conditionsSupported >= 1;
		}
	}
}
