/*
 * Solves y ≈ x·β by least squares through Math.NET's normal equations, adding no intercept term.
 */
namespace zenmeNo
{
    public class LSQ
    {
        public static double[] Fit(double[][] x, double[] y)
        {
            return MathNet.Numerics.Fit.MultiDim(
              x,
              y,
              false,
              MathNet.Numerics.LinearRegression.DirectRegressionMethod.NormalEquations);
        }
    }
}
