/*
 * Runs a second-order IIR filter forward over a signal and then backward over the result, which
 * cancels the filter's phase shift so that features stay aligned with the input.
 */
using System;
using MathNet.Filtering.IIR;

namespace zenmeNo
{
    // 正反向滤波器
    public class FiltfiltFilter
    {
        public FiltfiltFilter()
        {
        }

        // 执行滤波运算
        public bool OnRun(double[] b, double[] a, double[] input,out double[]?output)
        {
            output = null;
            if(b == null)
            {
                return false;
            }
            // Only biquad coefficients are accepted: b and a must each hold exactly three values.
            if (b.Length != 3)
            {
                return false;
            }
            if(a == null)
            {
                return false;
            }
            if (a.Length != 3)
            {
                return false;
            }
            if(input == null)
            {
                return false;
            }
            if(input.Length <= 0)
            {
                return false;
            }
            try
            {
                // 第三方组件中 b 系数 且 a 系数是合并的，先合并到一个数组中
                double[] ba = new double[6];
                // The MathNet filter takes numerator and denominator in one array, laid out as
                // [b0, b1, b2, a0, a1, a2].
                for(int i=0;i<3;i++)
                {
                    ba[i] = b[i];
                    ba[i+3] = a[i];
                }
                // 创建滤波器
                OnlineIirFilter iirFilter = new OnlineIirFilter(ba);
                // 正向滤波
                double[] outputFirst = iirFilter.ProcessSamples(input);
                // 反转
                Array.Reverse(outputFirst);
                // 反向滤波
                iirFilter.Reset();
                // The Reset just before this pass clears the state left by the forward pass.
                // Reversing before and after this pass makes it run from the last sample to the
                // first, while the output keeps the input's order.
                output = iirFilter.ProcessSamples(outputFirst);
                // 再次反转
                Array.Reverse(output);
                return true;
            }
            catch
            {
                // Any exception thrown by the library becomes a false return.
                return false;
            }
        }
    }
}
