/*
 * Wraps three MathNet interpolation methods, natural cubic spline, linear spline and step, each
 * held in its own field. A kind must be initialised with key points before its query method is
 * used. The query methods evaluate the stored interpolant at every requested x and return the
 * values in the same order. The kinds are independent, so initialising one leaves the others
 * unchanged.
 */
using MathNet.Numerics.Interpolation;

namespace zenmeNo
{
    // 插值类
    public class Interpolation
    {
        // 三次样条
        private CubicSpline? mCubicSpline;
        // 线性样条
        private LinearSpline? mLinearSpline;
        // 步进折线
        private StepInterpolation? mStepInterpolation;
        public Interpolation()
        {
        }

        #region 三次样条

        // 初始化关键点，关键点必须有序排列
        public bool InitCubicSpline(double[] keyPointX, double[] keyPointY)
        {
            // note: Make sure the keyPointX is sorted.
            mCubicSpline = CubicSpline.InterpolateNaturalSorted(keyPointX, keyPointY);
            // Always reports true, and invalid key points surface as exceptions from MathNet. A
            // natural spline has zero second derivative at both end points.
            return true;
        }

        // 根据关键点，进行插值
        // 对点Xs， 进行插值Ys。
        public bool InterpolateByCubicSpline(double[] X, out double[]? Y)
        {
            // 如果当前没有初始化， 则返回空
            if(mCubicSpline == null)
            {
                Y = null;
                return false;
            }
            // 如果插值点X为空，则Y返回空
            if (X.Length == 0)
            {
                // An empty query fails, and a null X throws as soon as Length is read.
                Y = null;
                return false;
            }

            Y = new double[X.Length];
            for(int i=0;i<X.Length;i++)
            {
                // Y[i] matches X[i], and the query points need no particular order.
                Y[i] = mCubicSpline.Interpolate(X[i]);
            }
            return true;
        }

        #endregion

        #region 线性样条
        // 初始化关键点
        public bool InitLinearSpline(double[] keyPointX, double[] keyPointY)
        {
            mLinearSpline = LinearSpline.Interpolate(keyPointX, keyPointY);
            return true;
        }

        // 根据关键点，进行插值
        // 对点Xs， 进行插值Ys。
        public bool InterpolateByLinearSpline(double[] X, out double[]? Y)
        {
            // 如果当前没有初始化， 则返回空
            if (mLinearSpline == null)
            {
                Y = null;
                return false;
            }
            // 如果插值点X为空，则Y返回空
            if (X.Length == 0)
            {
                Y = null;
                return false;
            }

            Y = new double[X.Length];
            for (int i = 0; i < X.Length; i++)
            {
                Y[i] = mLinearSpline.Interpolate(X[i]);
            }
            return true;
        }
        #endregion

        #region 步进折线
        // 初始化关键点
        public bool InitStepInterpolation(double[] keyPointX, double[] keyPointY)
        {
            // Step interpolation holds each key value constant across its interval, giving a
            // staircase instead of sloped segments.
            mStepInterpolation = StepInterpolation.Interpolate(keyPointX, keyPointY);
            return true;
        }

        // 根据关键点，进行插值
        // 对点Xs， 进行插值Ys。
        public bool InterpolateByStepInterpolation(double[] X, out double[]? Y)
        {
            // 如果当前没有初始化， 则返回空
            if (mStepInterpolation == null)
            {
                Y = null;
                return false;
            }
            // 如果插值点X为空，则Y返回空
            if (X.Length == 0)
            {
                Y = null;
                return false;
            }

            Y = new double[X.Length];
            for (int i = 0; i < X.Length; i++)
            {
                Y[i] = mStepInterpolation.Interpolate(X[i]);
            }
            return true;
        }
        #endregion
    }
}
