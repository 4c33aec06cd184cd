/*
 * Computes a one-sided magnitude spectrum of a real signal with Math.NET's FFT in single
 * precision, returning bin frequencies and magnitudes for the first half of the bins.
 */
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;

namespace zenmeNo
{
    public class PowerSpectrum
    {
        public static bool FourierTransform(
            double[] X, double sampingRate,
            out double[] F, out double[] Spectrum)
        {
            //Fourier Transform
            var l1 = new MathNet.Numerics.Complex32[X.Length];
            for (int i = 0; i < X.Length; i++)
            {
                l1[i] = new MathNet.Numerics.Complex32((float)X[i], 0);
            }
            Fourier.Forward(l1, FourierOptions.AsymmetricScaling);
            var halfcnt = X.Length / 2;
            var spectrum = new double[halfcnt];
            var fft = new double[halfcnt];
            for (int i = 0; i < halfcnt; i++)
            {
                // Bin i sits at i·sampingRate/N for even N: 1000 samples at 100 Hz give bins 0,
                // 0.1, up to 49.9 Hz.
                fft[i] = i * (sampingRate / 2) / halfcnt;
                spectrum[i] = l1[i].Magnitude;
            }

            F = fft;
            Spectrum = spectrum;

            return true;
        }
    }
}
