/*
 * Checks the signal and maths helpers on inputs whose results are known in closed form: CFC and
 * filtfilt filtering, interpolation, least-squares and line fits, the power spectrum, the script
 * calculator and the CRCs. The script tests follow the chain of analyzer, translator (infix to
 * suffix) and calculator, with SetParam filling the $ parameters between the last two steps.
 */
using System.Text;
using zenmeNo;

public class ZenmeNoTests
{
    // 10 Hz kept, 3 kHz removed, no phase shift: sampled at 10 kHz, CFC 60.
    static double[] TwoTones(out double[] slow)
    {
        // 2000 samples at 10 kHz span 0.2 s, which is two periods of the 10 Hz tone.
        var input = new double[2000];
        slow = new double[input.Length];
        for (int i = 0; i < input.Length; i++)
        {
            slow[i] = Math.Sin(2 * Math.PI * 10 * i / 10000.0);
            input[i] = slow[i] + Math.Sin(2 * Math.PI * 3000 * i / 10000.0);
        }
        return input;
    }

    [Fact]
    public void CFCFilter_OnRun_KeepsTheSlowToneInPhase()
    {
        var input = TwoTones(out var slow);
        Assert.True(new CFCFilter().OnRun(10000, 60, input, out var output));
        // Only the middle 1000 samples are compared, away from the transients at the start and
        // end.
        for (int i = 500; i < 1500; i++)
            Assert.Equal(slow[i], output[i], 1e-3);
        // A sample rate of 0 is refused.
        Assert.False(new CFCFilter().OnRun(0, 60, input, out _));
    }

    [Fact]
    public void CFCFilter_OnRunJ211_KeepsTheSlowToneAndRefusesTooSlowSampling()
    {
        var input = TwoTones(out var slow);
        Assert.True(new CFCFilter().OnRunJ211(10000, 60, input, out var output));
        Assert.Equal(input.Length, output.Length);
        for (int i = 500; i < 1500; i++)
            Assert.Equal(slow[i], output[i], 2e-3);
        // 1000 Hz is under 20 * 60 = 1200 Hz.
        Assert.False(new CFCFilter().OnRunJ211(1000, 60, input, out _));   // below 20 x CFC
    }

    [Fact]
    public void FiltfiltFilter_IsZeroPhaseAndWantsThreeCoefficientsEach()
    {
        var filter = new FiltfiltFilter();
        var impulse = new double[11];
        impulse[5] = 1;
        // Running b = {0.25, 0.5, 0.25} forward and then backward convolves it with itself. The
        // impulse at index 5 becomes 1, 4, 6, 4, 1 over 16, centred on the impulse, so there is no
        // shift.
        Assert.True(filter.OnRun(new[] { 0.25, 0.5, 0.25 }, new[] { 1.0, 0, 0 }, impulse, out var output));
        var expected = new[] { 0, 0, 0, 1 / 16.0, 4 / 16.0, 6 / 16.0, 4 / 16.0, 1 / 16.0, 0, 0, 0 };
        for (int i = 0; i < expected.Length; i++)
            Assert.Equal(expected[i], output[i], 1e-12);

        // Two b coefficients are refused, and the output is left null.
        Assert.False(filter.OnRun(new[] { 0.5, 0.5 }, new[] { 1.0, 0, 0 }, impulse, out output));
        Assert.Null(output);
        Assert.False(filter.OnRun(new[] { 0.25, 0.5, 0.25 }, new[] { 1.0, 0, 0, 0 }, impulse, out _));
        Assert.False(filter.OnRun(new[] { 0.25, 0.5, 0.25 }, new[] { 1.0, 0, 0 }, new double[0], out _));
    }

    [Fact]
    public void Interpolation_CubicLinearAndStep()
    {
        double[] x = { 0, 1, 2 }, y = { 0, 1, 0 };
        var interpolation = new Interpolation();
        Assert.False(interpolation.InterpolateByCubicSpline(new[] { 0.5 }, out _));   // not initialised

        interpolation.InitCubicSpline(x, y);
        interpolation.InitLinearSpline(x, y);
        interpolation.InitStepInterpolation(x, y);
        Assert.True(interpolation.InterpolateByCubicSpline(new[] { 0.5, 1.5 }, out var cubic));
        Assert.Equal(new[] { 0.6875, 0.6875 }, cubic);          // natural spline: -x^3/2 + 3x/2 on [0, 1]
        Assert.True(interpolation.InterpolateByLinearSpline(new[] { 0.5, 1.5 }, out var linear));
        Assert.Equal(new[] { 0.5, 0.5 }, linear);
        Assert.True(interpolation.InterpolateByStepInterpolation(new[] { 0.5, 1.5 }, out var step));
        // Step interpolation takes the left knot's value: 0 at 0.5 and 1 at 1.5.
        Assert.Equal(new[] { 0.0, 1.0 }, step);
        Assert.False(interpolation.InterpolateByLinearSpline(new double[0], out _));
    }

    [Fact]
    public void LSQ_Fit_FindsTheCoefficientsWithoutIntercept()
    {
        double[][] x = { new[] { 1.0, 0 }, new[] { 0, 1.0 }, new[] { 1.0, 1 }, new[] { 2.0, 1 } };
        // y is exactly 2 * x0 - 3 * x1, so a fit without an intercept recovers both coefficients.
        double[] y = x.Select(r => 2 * r[0] - 3 * r[1]).ToArray();
        var p = LSQ.Fit(x, y);
        Assert.Equal(2, p[0], 1e-9);
        Assert.Equal(-3, p[1], 1e-9);
    }

    [Fact]
    public void LineFiter_FitLine_GivesSlopeAndOffset()
    {
        double[] x = { 0, 1, 2, 3 };
        Assert.True(LineFiter.FitLine(x, x.Select(v => 2 * v + 1).ToArray(), out var k, out var b));
        Assert.Equal(2, k, 1e-9);
        Assert.Equal(1, b, 1e-9);
        // x and y of different lengths are refused.
        Assert.False(LineFiter.FitLine(x, new double[] { 1, 2 }, out _, out _));
        Assert.True(LineFiter.FitTopLine(x, x.Select(v => 2 * v + 1).ToArray(), out k, out b));   // an exact fit keeps every point
        Assert.Equal(2, k, 1e-9);
    }

    [Fact]
    public void PowerSpectrum_FourierTransform_PeaksAtTheToneFrequency()
    {
        // Eight cycles over 64 samples at rate 64 fall in the 8 Hz bin, with 1 Hz between bins.
        var x = Enumerable.Range(0, 64).Select(i => Math.Sin(2 * Math.PI * 8 * i / 64.0)).ToArray();
        Assert.True(PowerSpectrum.FourierTransform(x, 64, out var f, out var spectrum));
        Assert.Equal(32, f.Length);
        int peak = Array.IndexOf(spectrum, spectrum.Max());
        Assert.Equal(8, f[peak], 1e-9);
        Assert.Equal(32, spectrum[peak], 1e-4);                 // no scaling forward: N/2 x amplitude
    }

    static void SetParam(CSharpScriptItem item, string name, double value)
    {
        // Walks the list through NextItem and recurses into SubItems, setting the value and flag
        // on every $ item with that name.
        for (; item != null; item = item.NextItem)
        {
            if (item.OpStr == "$" && item.ItemStr == name)
            {
                item.ItemValue = value;
                item.IsCalItemValue = true;
            }
            foreach (var sub in item.SubItems)
                SetParam(sub, name, value);
        }
    }

    [Fact]
    public void ScriptCalculator_AnalysesTranslatesAndComputes()
    {
        var analyzer = new CSharpScriptAnalyzer();
        // # marks numbers, $ parameters and @ functions. With x = 5: 5 * 2 = 10, Max(1, 5) = 5,
        // (10 - 4) / 3 = 2, 5 % 3 = 2 and 2 ^ 3 = 8, so ^ is a power here.
        Assert.True(analyzer.OnAnalyse("$x*#2+@Max(#1,$x)-(#10-#4)/#3+$x%#3-#2^#3", out var infix));
        Assert.True(analyzer.GetPrefixExpression(infix, out var text));
        // GetPrefixExpression turns the parsed items back into the source text.
        Assert.Equal("$x*#2+@Max(#1,$x)-(#10-#4)/#3+$x%#3-#2^#3", text);
        Assert.True(new CSharpScriptTranslator().InfixToSuffix(infix, out var suffix));
        SetParam(suffix, "x", 5);
        Assert.True(new CSharpScriptCalculator().SuffixCal(suffix, out var value));
        Assert.Equal(7, value, 1e-12);                          // 10 + 5 - 2 + 2 - 8
        Assert.True(analyzer.OnAnalyse("@Max(@Min(#5,#4),#3)", out infix));   // commas inside a nested call
        Assert.True(new CSharpScriptTranslator().InfixToSuffix(infix, out suffix));
        Assert.True(new CSharpScriptCalculator().SuffixCal(suffix, out value));
        Assert.Equal(4, value, 1e-12);
    }

    [Fact]
    public void ScriptCalculator_RefusesMalformedExpressions()
    {
        var analyzer = new CSharpScriptAnalyzer();
        Assert.False(analyzer.OnAnalyse("(#1+#2", out _));     // unclosed bracket
        Assert.False(analyzer.OnAnalyse("#1)", out _));
        // "+*" passes analysis and translation; only the calculator rejects it.
        Assert.True(analyzer.OnAnalyse("#1+*#2", out var item));
        Assert.True(new CSharpScriptTranslator().InfixToSuffix(item, out var suffix));
        Assert.False(new CSharpScriptCalculator().SuffixCal(suffix, out _));   // an operator lacks its operand
        Assert.True(analyzer.OnAnalyse("$y+#1", out item));
        Assert.True(new CSharpScriptTranslator().InfixToSuffix(item, out suffix));
        Assert.False(new CSharpScriptCalculator().SuffixCal(suffix, out _));   // parameter without a value
    }

    [Fact]
    public void CRC_GivesTheCheckValues()
    {
        var data = Encoding.ASCII.GetBytes("xx123456789");
        Assert.Equal(0x0376E6E7u, CRC.GetCRC32(data, 2, 9));                 // CRC-32/MPEG-2
        Assert.Equal((ushort)0x4B37, CRC.GetCRC16(data, 2, 9));              // CRC-16/MODBUS
        Assert.Equal((ushort)0x374B, CRC.GetCRC16_LowFirst(data, 2, 9));
        Assert.Equal((byte)0xF4, CRC.MyCRC_GetCRC8(data[2..], 9));            // CRC-8
        // Starting at index 3, 9 bytes run past the 11-byte array, and the result is 0.
        Assert.Equal(0u, CRC.GetCRC32(data, 3, 9));                          // past the end

        // A Modbus frame: the CRC low byte first, as BitConverter writes GetCRC16; the whole frame checks to 0.
        var frame = new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0x03, 0, 0 };
        BitConverter.GetBytes(CRC.GetCRC16(frame, 0, 6)).CopyTo(frame, 6);
        Assert.Equal(new byte[] { 0x98, 0x0B }, frame[6..]);
        // With its CRC appended low byte first, the whole frame gives a CRC of 0.
        Assert.Equal(0, CRC.GetCRC16(frame, 0, 8));
    }
}
