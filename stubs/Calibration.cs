// Stand-in for the maker's CalibrationUtil: the natural cubic spline and the least-squares
// polynomial of the ignore filter, handed on to MathNet.Numerics.
using System.Linq;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;

namespace CalibrationUtil
{
    public static class Calibration
    {
        /// <summary>
        /// The natural cubic spline through the points, as its values at the knots followed by
        /// its slopes there.
        /// </summary>
        public static double[] CubicSplineThroughPoints(double[] x, double[] y)
        {
            CubicSpline spline = CubicSpline.InterpolateNatural(x, y);
            return y.Concat(x.Select(spline.Differentiate)).ToArray();
        }

        public static double EvalCubicSpline(double x, double[] knots, double[] coefficients)
        {
            int count = knots.Length;
            double[] values = coefficients.Take(count).ToArray();
            double[] slopes = coefficients.Skip(count).ToArray();
            return CubicSpline.InterpolateHermite(knots, values, slopes).Interpolate(x);
        }
    }

    public static class leastsquares
    {
        /// <summary>
        /// The m + 1 coefficients (c[j] of x^j) of the least-squares polynomial of degree m through
        /// the first n points.
        /// </summary>
        public static double[] buildpolynomialleastsquares(double[] x, double[] y, int n, int m)
        {
            return Fit.Polynomial(x.Take(n).ToArray(), y.Take(n).ToArray(), m);
        }
    }
}
