// Stand-in for the ALGLIB numerical library (alglib): the cubic spline through a curve's points
// and its derivatives, handed on to MathNet.Numerics.
using MathNet.Numerics.Interpolation;

public static class alglib
{
    public class spline1dinterpolant
    {
        internal CubicSpline Spline;
    }

    /// <summary>The cubic spline through the points, parabolically terminated at both ends.</summary>
    public static void spline1dbuildcubic(double[] x, double[] y, out spline1dinterpolant c)
    {
        c = new spline1dinterpolant
        {
            Spline = CubicSpline.InterpolateBoundaries(x, y,
                SplineBoundaryCondition.ParabolicallyTerminated, 0, SplineBoundaryCondition.ParabolicallyTerminated, 0),
        };
    }

    /// <summary>The spline's value, first and second derivative at x.</summary>
    public static void spline1ddiff(spline1dinterpolant c, double x, out double s, out double ds, out double d2s)
    {
        s = c.Spline.Interpolate(x);
        ds = c.Spline.Differentiate(x);
        d2s = c.Spline.Differentiate2(x);
    }
}
