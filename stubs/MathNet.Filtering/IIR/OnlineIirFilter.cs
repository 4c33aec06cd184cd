// Stand-in for MathNet.Filtering's OnlineIirFilter (the package is not served here): a direct-form IIR filter
// with only the members zenmeNo.FiltfiltFilter calls.
namespace MathNet.Filtering.IIR
{
    public class OnlineIirFilter
    {
        private readonly double[] mB;
        private readonly double[] mA;
        // Past inputs and outputs, newest first; kept from one call of ProcessSamples to the next.
        private readonly double[] mX;
        private readonly double[] mY;

        // coefficients = b0..b(n-1) followed by a0..a(n-1)
        public OnlineIirFilter(double[] coefficients)
        {
            if (coefficients == null || coefficients.Length == 0 || coefficients.Length % 2 != 0)
                throw new ArgumentException("coefficients must hold as many b as a values", nameof(coefficients));
            int n = coefficients.Length / 2;
            mB = coefficients[..n];
            mA = coefficients[n..];
            if (mA[0] == 0)
                throw new ArgumentException("a0 must not be zero", nameof(coefficients));
            mX = new double[n];
            mY = new double[n];
        }

        private double ProcessSample(double sample)
        {
            Array.Copy(mX, 0, mX, 1, mX.Length - 1);
            mX[0] = sample;
            double y = 0;
            for (int i = 0; i < mB.Length; i++)
                y += mB[i] * mX[i];
            for (int i = 1; i < mA.Length; i++)
                y -= mA[i] * mY[i - 1];
            y /= mA[0];
            Array.Copy(mY, 0, mY, 1, mY.Length - 1);
            mY[0] = y;
            return y;
        }

        public void Reset()
        {
            Array.Clear(mX);
            Array.Clear(mY);
        }

        public double[] ProcessSamples(double[] samples)
        {
            double[] output = new double[samples.Length];
            for (int i = 0; i < samples.Length; i++)
                output[i] = ProcessSample(samples[i]);
            return output;
        }
    }
}
