using MathNet.Numerics;
using MathNet.Numerics.Statistics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zenmeNo
{
    //
    // Summary:
    //     Ordinary least squares (OLS) is a type of linear least squares method for estimating
    //     the unknown parameters in a linear regression model. OLS chooses the parameters
    //     of a linear function of a set of explanatory variables by minimizing the sum of
    //     the squares of the differences between the observed dependent variable (values
    //     of the variable being observed) in the given dataset and those predicted by the
    //     linear function.
    //
    // Method:
    //     Ordinary least squares (OLS) or linear least squares is a method for finding the
    //     unknown parameters in a linear regression model giving the minimum reconstruction
    //     error. The method finds the solution to the normal equation.
    //
    //     This method is a link to the more complete Math.NET Numerics implementation of
    //     Ordinary Least Squares in Math.NET.
    //  使用方式
    //  var xdataD = xdata.Select(Convert.ToDouble).ToArray();
    //  var ydataD = ydata.Select(Convert.ToDouble).ToArray();
    //  double k = 0; double b = 0;
    //  LineFiter.FitLine(xdataD, ydataD, out k, out b);


    public static class LineFiter
    {
        public static bool FitLine(
            double[] X, double[] Y,
            out double k, out double b)
        {
            k = 0;
            b = 0;

            try
            {
                if (X == null) return false;
                if (Y == null) return false;
                if (X.Length != Y.Length) return false;

                var result = Fit.Line(X, Y);

                b = result.Item1;
                k = result.Item2;

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool FitTopLine(
            double[] X, double[] Y,
            out double k, out double b,
            int iteration = 3)
        {
            k = 0;
            b = 0;

            try
            {
                if (X == null) return false;
                if (Y == null) return false;
                if (X.Length != Y.Length) return false;

                var xdata = new double[X.Length];
                var ydata = new double[Y.Length];

                System.Array.Copy(X, xdata, X.Length);
                System.Array.Copy(Y, ydata, Y.Length);

                for (int i = 0; i < iteration; i++)
                {
                    double k_new, b_new;

                    if (FitLine(xdata, ydata, out k_new, out b_new) == false)
                    {
                        return false;
                    }

                    var diffArray = new double[xdata.Length];

                    for (int j = 0; j < xdata.Length; j++)
                    {
                        var y = k_new * xdata[j] + b_new;
                        var diff = y - ydata[j];

                        diffArray[j] = diff;
                    }

                    var t = ArrayStatistics.StandardDeviation(diffArray);

                    var xdataNew = new List<double>();
                    var ydataNew = new List<double>();

                    for (int j = 0; j < xdata.Length; j++)
                    {
                        if (diffArray[j] <= t)
                        {
                            xdataNew.Add(xdata[j]);
                            ydataNew.Add(ydata[j]);
                        }
                    }

                    xdata = xdataNew.ToArray();
                    ydata = ydataNew.ToArray();

                    k = k_new;
                    b = b_new;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool FitTopLine(
            double[] X, double[] Y,
            out double k, out double b,
            double topRange, int iteration = 3)
        {
            k = 0;
            b = 0;

            try
            {
                if (X == null) return false;
                if (Y == null) return false;
                if (X.Length != Y.Length) return false;

                var Ymax = Y.Maximum();

                var xdataTopList = new List<double>();
                var ydataTopList = new List<double>();

                for (int i = 0; i < Y.Length; i++)
                {
                    if (Math.Abs(Y[i] - Ymax) <= topRange)
                    {
                        xdataTopList.Add(X[i]);
                        ydataTopList.Add(Y[i]);
                    }
                }

                return FitTopLine(
                    xdataTopList.ToArray(),
                    ydataTopList.ToArray(),
                    out k, out b, iteration);
            }
            catch
            {
                return false;
            }
        }
    }
}
