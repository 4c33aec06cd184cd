/*
 * Linear interpolation over one triangle: the constructor stores three vertices with their values,
 * and Interp computes barycentric weights for a point P, blends the values with them and reports
 * whether P falls outside.
 */
using System;
using System.Windows;

namespace zenmeNo
{
    public class InterpolationInTriangle
    {
        // 係數紀錄區
        Point mA;
        Point mB;
        Point mC;

        double mValueA;
        double mValueB;
        double mValueC;

        public InterpolationInTriangle(
            Point A, Point B, Point C,
            double valueA, double valueB, double valueC)
        {
            mA = A; mB = B; mC = C;

            mValueA = valueA;
            mValueB = valueB;
            mValueC = valueC;
        }

        public bool Interp(Point P,
            out double value,
            out bool isExtrapolation,
            bool isEnableExtrapolation = false)
        {
            value = 0;
            isExtrapolation = false;

            try
            {
                // u is the weight of C: line AB evaluated at P divided by the same at C, so u is 0
                // on AB and 1 at C; v does likewise for B with line AC. For A(0,0), B(1,0), C(0,1)
                // and P(0.25,0.25), u = v = 0.25 and w = 0.5.
                var f_a_bc =
                    (mA.Y - mB.Y) * P.X
                    + (mB.X - mA.X) * P.Y
                    + mA.X * mB.Y
                    - mB.X * mA.Y;

                var f_a_bc_Pa =
                    (mA.Y - mB.Y) * mC.X
                    + (mB.X - mA.X) * mC.Y
                    + mA.X * mB.Y
                    - mB.X * mA.Y;

                var u = 0d;

                // A degenerate triangle with C on line AB gives that weight 0 instead of dividing
                // by zero.
                if (Math.Abs(f_a_bc_Pa) > 0.000000001)
                {
                    u = f_a_bc / f_a_bc_Pa;
                }

                var f_b_ca =
                    (mA.Y - mC.Y) * P.X
                    + (mC.X - mA.X) * P.Y
                    + mA.X * mC.Y
                    - mC.X * mA.Y;

                var f_b_ca_Pb =
                    (mA.Y - mC.Y) * mB.X
                    + (mC.X - mA.X) * mB.Y
                    + mA.X * mC.Y
                    - mC.X * mA.Y;

                var v = 0d;

                if (Math.Abs(f_b_ca_Pb) > 0.000000001)
                {
                    v = f_b_ca / f_b_ca_Pb;
                }

                var w = 1 - v - u;

                value = w * mValueA + v * mValueB + u * mValueC;

                // Edges count as inside. Outside, value still holds the linear extrapolation, but
                // true is returned, with isExtrapolation set, only when extrapolation is enabled.
                if (0 <= w && w <= 1 && 0 <= v && v <= 1 && 0 <= u && u <= 1) return true;

                if (isEnableExtrapolation)
                {
                    isExtrapolation = true; return true;
                }

                return false;
            }
            catch
            {
                return false;
            }

        }
    }
}
