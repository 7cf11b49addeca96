/*
 * Computes pore water pressure at a depth. It uses a hydrostatic line below the water table Zw
 * unless measured depth–pressure pairs were supplied. With pairs, the pressure is interpolated
 * between them, and outside their range it is extended with a 9.81 gradient and floored at 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sdmt.BusinessObjects;
using Sdmt.Model;

namespace Sdmt
{
    public class Hydro
    {
        /// <summary>
        /// 0 for the hydrostatic rule; the constructor sets 1 only when hydroData holds at least
        /// one item.
        /// </summary>
        private int method;
        /// <summary>
        /// Owned copies of the supplied items, so later changes to the source items do not reach
        /// this object.
        /// </summary>
        private List<HydroItem> hydroList;

        /// <summary>
        /// True when the pressure comes from the hydrostatic rule rather than supplied readings.
        /// </summary>
        public bool Calculate
        {
            get
            {
                return method != 1;
            }
        }
        public Hydro(HydroData hydroData, double zw)
        {
            Zw = zw;
            hydroList = new List<HydroItem>();
            if (hydroData != null && hydroData.HydroList != null && hydroData.HydroList.Count > 0)
            {
                method = 1;
                foreach (HydroItem item in hydroData.HydroList)
                {
                    hydroList.Add(new HydroItem() { Depth = item.Depth, Pressure = item.Pressure });
                }
            }
        }

        private double Zw { get; set; }

        public double GetUz(double depth)
        {
            double result = 0;
            switch (method)
            {
                case 0:
                    // At or above the water table the pressure is 0. Below it, e.g. Zw 2 and depth
                    // 5, it is 9.81·3 = 29.43.
                    if (depth > Zw)
                    {
                        result = 9.81 * (depth - Zw);
                    }
                    break;
                case 1:
                    result = HydroByZ(depth, Zw);
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Before uses a strict &lt; and after uses ≥, so after.Depth ≥ depth &gt; before.Depth and
        /// the interpolation denominator is always positive. A reading exactly at depth is returned
        /// through the interpolation.
        /// </summary>
        private double HydroByZ(double depth, double Zw)
        {
            double result = 0;
            if (hydroList.Count > 0)
            {
                var gammaW = ReportDataSource.CurrentOptions.DmtOptions.WaterDensity;
                HydroItem before = hydroList.LastOrDefault(x => x.Depth < depth);
                HydroItem after = hydroList.FirstOrDefault(x => x.Depth >= depth);
                var maxValue = hydroList.Max(x => x.Depth);
                if (before != null)
                {
                    Math.Round(before.Depth, 3);
                    Math.Round(depth);
                    if (after == null)
                    {
                        // Deeper than every reading, extends the last item hydrostatically: last
                        // point (10, 50) at depth 12 gives 50 − 98.1 + 117.72 = 69.62.
                        result = hydroList.Last().Pressure - 9.81 * hydroList.Last().Depth + depth * 9.81;
                        if (result < 0)
                        {
                            result = 0;
                        }
                    }
                    else
                    {
                        result = ((depth - before.Depth) / (after.Depth - before.Depth) * (after.Pressure - before.Pressure)) +
                                 before.Pressure;
                    }
                }
                else
                {
                    // Shallower than every reading, extends from the first item the same way; a
                    // negative result is raised to 0.
                    result = hydroList.First().Pressure - 9.81 * hydroList.First().Depth + depth * 9.81;
                    if (result < 0)
                    {
                        result = 0;
                    }
                }
            }

            return result;
        }
    }
}
