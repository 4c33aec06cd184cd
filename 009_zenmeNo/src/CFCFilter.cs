/*
 * Low-pass filters a sampled signal in one of two ways. OnRunJ211 works in the frequency domain.
 * It sizes a power-of-two transform from the input length and lays the acquisition-system
 * tolerance tables and the CFC corridor tables onto that bin grid with FILL. CENTERM then turns
 * them into a per-bin gain, which FILTER applies between a padded forward transform (PREPARE, FFT)
 * and an inverse that cuts the padding off again (REMOVE, IFFT). OnRun instead derives
 * second-order recursive coefficients from CFC and the sample rate and hands them to
 * FiltfiltFilter. Nothing is kept between calls: arrays travel through out parameters, and each
 * step stops at the first false.
 */
using System;

namespace zenmeNo
{
    #region CFCFilter

    /// <summary>
    /// Holds no fields, so one instance can be reused freely; every method hands results through
    /// out parameters and returns a bool.
    /// </summary>
    public class CFCFilter
    {
        public CFCFilter()
        {

        }

        #region 기능
        /// <summary>
        /// Output stays null unless every step succeeds. DF is the bin spacing in Hz and LF the
        /// number of bins from 0 Hz to half the sample rate; all tables are resampled onto that
        /// grid so CENTERM and FILTER can work bin by bin.
        /// </summary>
        public bool OnRunJ211(double sampleRate, int CFC, double[] input, out double[] output)
        {
            output = null;

            if (input == null) { return false; }
            if (input.Length == 0) { return false; }
            // The rate is refused only when it is below both 20·CFC and 20000 Hz. Example: CFC
            // 1000 at 10000 Hz fails both tests, while the same CFC at 20000 Hz passes because the
            // second test is false.
            if ((sampleRate < 20 * CFC) && (sampleRate < 20000)) { return false; }

            int L = input.Length;
            // Next power of two above 1.15·L, leaving room for padding. Example: L = 1000 gives
            // log2(1150) ≈ 10.17, truncated to 10, so FP = 2^11 = 2048, DF = sampleRate/2048 and
            // LF = 1025.
            int FP = (int)Math.Pow(2, 1 + (int)(Math.Log(L * 1.15) / Math.Log(2)));
            double DF = sampleRate / FP;
            int LF = (FP + 2) / 2;

            // The acquisition-system tolerance band (DU upper, DL lower) is resampled onto the
            // grid; CENTERM treats its midpoint as the system's own response and compensates for
            // it.
            if (!GetDataAcquisitionSystemsBoundary(CFC, sampleRate, out double[] DUF
                , out double[] DUA, out double[] DLF, out double[] DLA))
            { return false; }

            if (!FILL(DF, LF, DUF, DUA, out double[] DU)) { return false; }
            if (!FILL(DF, LF, DLF, DLA, out double[] DL)) { return false; }

            /////
            if (!CENTERM(CFC, LF, DU, DL, DF, sampleRate, out double[] FM_F, out double[] FM_A)) { return false; }
            if (FM_A == null) { return false; }
            /////

            if (!FILTER(FM_A, input, out output)) { return false; }
            return true;
        }
        #endregion

        #region GetDataAcquisitionSystemsBoundary SAEJ211
        /// <summary>
        /// Tolerance band as five breakpoints per edge: frequencies in Hz that, after the first 0.1
        /// Hz point, scale with sampleRate, and amplitudes in dB. Fresh arrays are built on each
        /// call because FILL may shift the frequencies in place.
        /// </summary>
        public bool GetDataAcquisitionSystemsBoundary(int CFC, double sampleRate, out double[] DUF,
            out double[] DUA, out double[] DLF, out double[] DLA)
        {
            DUF = new double[5];
            DUA = new double[5];
            DLF = new double[5];
            DLA = new double[5];

            DUF[0] = 0.1;
            DUF[1] = 0.4 * sampleRate;
            DUF[2] = 0.4125 * sampleRate;
            DUF[3] = 0.4374 * sampleRate;
            DUF[4] = 0.5 * sampleRate;

            DUA[0] = 4E-04;
            DUA[1] = 4E-04;
            DUA[2] = 4E-04;
            DUA[3] = 4E-04;
            DUA[4] = 4E-04;

            DLF[0] = 0.1;
            DLF[1] = 0.4 * sampleRate;
            DLF[2] = 0.4125 * sampleRate;
            DLF[3] = 0.4374 * sampleRate;
            DLF[4] = 0.5 * sampleRate;

            // The lower edge stays at -0.0004 dB up to 0.4·sampleRate, then falls to -0.1 and -0.3
            // dB by 0.4374·sampleRate; the upper edge is flat at +0.0004 dB.
            DLA[0] = -0.0004;
            DLA[1] = -0.0004;
            DLA[2] = -0.1;
            DLA[3] = -0.3;
            DLA[4] = -0.3;

            return true;
        }
        #endregion

        #region GetCORmatrix SAEJ211
        /// <summary>
        /// Picks the corridor table by exact match on five classes; any other CFC, such as 100,
        /// leaves all four arrays null and returns false, which stops CENTERM.
        /// </summary>
        public bool GetCORmatrix(int CFC, double sampleRate, out double[] COR_F_U, out double[] COR_A_U
            , out double[] COR_F_L, out double[] COR_A_L)
        {
            if (CFC == 1000)
            {
                if (!GetCORmatrix1000(sampleRate, out COR_F_U,
                    out COR_A_U, out COR_F_L, out COR_A_L)) { return false; }
            }
            else if (CFC == 600)
            {
                if (!GetCORmatrix600(sampleRate, out COR_F_U,
                    out COR_A_U, out COR_F_L, out COR_A_L)) { return false; }
            }
            else if (CFC == 180)
            {
                if (!GetCORmatrix180(sampleRate, out COR_F_U,
                    out COR_A_U, out COR_F_L, out COR_A_L)) { return false; }
            }
            else if (CFC == 60)
            {
                if (!GetCORmatrix60(sampleRate, out COR_F_U,
                    out COR_A_U, out COR_F_L, out COR_A_L)) { return false; }
            }
            else if (CFC == 20)
            {
                if (!GetCORmatrix20(sampleRate, out COR_F_U,
                    out COR_A_U, out COR_F_L, out COR_A_L)) { return false; }
            }
            else { COR_F_U = null; COR_A_U = null; COR_F_L = null; COR_A_L = null; return false; }
            return true;
        }

        /// <summary>
        /// Arrays are sized 8 but only five breakpoints are filled; FILL drops the trailing zero
        /// frequencies by scanning back to the last non-zero entry.
        /// </summary>
        public bool GetCORmatrix1000(double sampleRate, out double[] COR_F_U, out double[] COR_A_U
            , out double[] COR_F_L, out double[] COR_A_L)
        {
            COR_F_U = new double[8];
            COR_A_U = new double[8];
            COR_F_L = new double[8];
            COR_A_L = new double[8];

            COR_F_L[0] = 0.1;
            COR_F_L[1] = 1000;
            COR_F_L[2] = 1650;
            COR_F_L[3] = 3496;
            COR_F_L[4] = 3497;

            COR_A_L[0] = -0.5;
            COR_A_L[1] = -1;
            COR_A_L[2] = -4;
            COR_A_L[3] = -30;
            // -9000 is a sentinel (anything below -7000). FILL places it one bin after the
            // previous breakpoint and copies it rather than interpolating, giving a sharp cliff at
            // the end of the lower corridor.
            COR_A_L[4] = -9000;

            COR_F_U[0] = 0.1;
            COR_F_U[1] = 1000;
            COR_F_U[2] = 2000;
            COR_F_U[3] = 6442;
            // The upper corridor ends at half the sample rate, the top of the bin grid, so its
            // last segment covers the rest of the spectrum.
            COR_F_U[4] = sampleRate / 2;

            COR_A_U[0] = 0.5;
            COR_A_U[1] = 0.5;
            COR_A_U[2] = 0.5;
            COR_A_U[3] = -40;
            COR_A_U[4] = -40;

            return true;
        }

        public bool GetCORmatrix600(double sampleRate, out double[] COR_F_U, out double[] COR_A_U
            , out double[] COR_F_L, out double[] COR_A_L)
        {
            COR_F_U = new double[8];
            COR_A_U = new double[8];
            COR_F_L = new double[8];
            COR_A_L = new double[8];

            COR_F_L[0] = 0.1;
            COR_F_L[1] = 600;
            COR_F_L[2] = 1000;
            COR_F_L[3] = 2119;
            COR_F_L[4] = 2120;

            COR_A_L[0] = -0.5;
            COR_A_L[1] = -1;
            COR_A_L[2] = -4;
            COR_A_L[3] = -30;
            COR_A_L[4] = -9000;

            COR_F_U[0] = 0.1;
            COR_F_U[1] = 600;
            COR_F_U[2] = 1200;
            COR_F_U[3] = 3865;
            COR_F_U[4] = sampleRate / 2;

            COR_A_U[0] = 0.5;
            COR_A_U[1] = 0.5;
            COR_A_U[2] = 0.5;
            COR_A_U[3] = -40;
            COR_A_U[4] = -40;

            return true;
        }

        /// <summary>
        /// These classes use all eight breakpoints; the lower corridor's -9000 cliff sits just
        /// after its last real point, here 1310 to 1311 Hz.
        /// </summary>
        public bool GetCORmatrix180(double sampleRate, out double[] COR_F_U, out double[] COR_A_U
            , out double[] COR_F_L, out double[] COR_A_L)
        {
            COR_F_U = new double[8];
            COR_A_U = new double[8];
            COR_F_L = new double[8];
            COR_A_L = new double[8];

            COR_F_L[0] = 0.1;
            COR_F_L[1] = 180;
            COR_F_L[2] = 225;
            COR_F_L[3] = 300;
            COR_F_L[4] = 390;
            COR_F_L[5] = 480;
            COR_F_L[6] = 1310;
            COR_F_L[7] = 1311;

            COR_A_L[0] = -0.5;
            COR_A_L[1] = -1;
            COR_A_L[2] = -1.8;
            COR_A_L[3] = -3.8;
            COR_A_L[4] = -8.2;
            COR_A_L[5] = -13.2;
            COR_A_L[6] = -48.3;
            COR_A_L[7] = -9000;

            COR_F_U[0] = 0.1;
            COR_F_U[1] = 180;
            COR_F_U[2] = 225;
            COR_F_U[3] = 300;
            COR_F_U[4] = 390;
            COR_F_U[5] = 480;
            COR_F_U[6] = 1310;
            COR_F_U[7] = sampleRate / 2;

            COR_A_U[0] = 0.5;
            COR_A_U[1] = 0.5;
            COR_A_U[2] = -0.3;
            COR_A_U[3] = -1.8;
            COR_A_U[4] = -5.2;
            COR_A_U[5] = -9.2;
            COR_A_U[6] = -40;
            COR_A_U[7] = -40;

            return true;
        }

        public bool GetCORmatrix60(double sampleRate, out double[] COR_F_U, out double[] COR_A_U
            , out double[] COR_F_L, out double[] COR_A_L)
        {
            COR_F_U = new double[8];
            COR_A_U = new double[8];
            COR_F_L = new double[8];
            COR_A_L = new double[8];

            COR_F_L[0] = 0.1;
            COR_F_L[1] = 60;
            COR_F_L[2] = 75;
            COR_F_L[3] = 100;
            COR_F_L[4] = 130;
            COR_F_L[5] = 160;
            COR_F_L[6] = 452;
            COR_F_L[7] = 453;

            COR_A_L[0] = -0.5;
            COR_A_L[1] = -1;
            COR_A_L[2] = -1.8;
            COR_A_L[3] = -3.8;
            COR_A_L[4] = -8.2;
            COR_A_L[5] = -13.2;
            COR_A_L[6] = -48.3;
            COR_A_L[7] = -9000;

            COR_F_U[0] = 0.1;
            COR_F_U[1] = 60;
            COR_F_U[2] = 75;
            COR_F_U[3] = 100;
            COR_F_U[4] = 130;
            COR_F_U[5] = 160;
            COR_F_U[6] = 452;
            COR_F_U[7] = sampleRate / 2;

            COR_A_U[0] = 0.5;
            COR_A_U[1] = 0.5;
            COR_A_U[2] = -0.3;
            COR_A_U[3] = -1.8;
            COR_A_U[4] = -5.2;
            COR_A_U[5] = -9.2;
            COR_A_U[6] = -40;
            COR_A_U[7] = -40;

            return true;
        }

        public bool GetCORmatrix20(double sampleRate, out double[] COR_F_U, out double[] COR_A_U
            , out double[] COR_F_L, out double[] COR_A_L)
        {
            COR_F_U = new double[8];
            COR_A_U = new double[8];
            COR_F_L = new double[8];
            COR_A_L = new double[8];

            COR_F_L[0] = 0.1;
            COR_F_L[1] = 20;
            COR_F_L[2] = 25;
            COR_F_L[3] = 33.3;
            COR_F_L[4] = 43.3;
            COR_F_L[5] = 53.3;
            COR_F_L[6] = 150.7;
            COR_F_L[7] = 151.7;

            COR_A_L[0] = -0.5;
            COR_A_L[1] = -1;
            COR_A_L[2] = -1.8;
            COR_A_L[3] = -3.8;
            COR_A_L[4] = -8.2;
            COR_A_L[5] = -13.2;
            COR_A_L[6] = -48.3;
            COR_A_L[7] = -9000;

            COR_F_U[0] = 0.1;
            COR_F_U[1] = 20;
            COR_F_U[2] = 25;
            COR_F_U[3] = 33.3;
            COR_F_U[4] = 43.3;
            COR_F_U[5] = 53.3;
            COR_F_U[6] = 150.7;
            COR_F_U[7] = sampleRate / 2;

            COR_A_U[0] = 0.5;
            COR_A_U[1] = 0.5;
            COR_A_U[2] = -0.3;
            COR_A_U[3] = -1.8;
            COR_A_U[4] = -5.2;
            COR_A_U[5] = -9.2;
            COR_A_U[6] = -40;
            COR_A_U[7] = -40;

            return true;
        }
        #endregion

        #region CENTERM SAEJ211
        /// <summary>
        /// Builds the per-bin gain FM_A for FILTER. PS is the estimated system response and PSD the
        /// correction in dB. The corridors S_U and S_L and the band DU and DL must already be on
        /// the same LF-bin grid. The loops run in a set order: first the pass band up to LTM, then
        /// the corridor region above LCFC, then the bridge between them, which reads PSD[LCFC + 1],
        /// and finally the roll-off above LX.
        /// </summary>
        public bool CENTERM(int CFC, int LF, double[] DU, double[] DL, double DFZ, double sampleRate,
            out double[] FM_F, out double[] FM_A)
        {
            FM_F = null;
            FM_A = null;

            if (!GetCORmatrix(CFC, sampleRate, out double[] COR_F_U, out double[] COR_A_U
                , out double[] COR_F_L, out double[] COR_A_L)) { return false; }
            if (COR_F_U == null) { return false; }
            if (COR_A_U == null) { return false; }
            if (COR_F_L == null) { return false; }
            if (COR_A_L == null) { return false; }

            if (!CORs(DFZ, LF, COR_F_U, COR_A_U, COR_F_L, COR_A_L, out double[] S_U, out double[] S_L)) { return false; }
            if (S_U == null) { return false; }
            if (S_L == null) { return false; }

            FM_F = new double[LF];
            FM_A = new double[LF];
            double[] PS = new double[LF];

            for (int I = 0; I < LF; I++)
            {
                // Within the band PS is the midpoint of the upper and lower system tolerance; DL
                // below -7000 only appears past a -9000 cliff.
                if (DL[I] >= -7000)
                {
                    PS[I] = 0.5 * (DU[I] + DL[I]);
                }
                else
                {
                    // Past a cliff, PS is extended from the two previous bins on a log-frequency
                    // scale, so this branch needs I ≥ 2.
                    PS[I] = PS[I - 2] + (PS[I - 1] + PS[I - 2])
                        * Math.Log((I * 1.0) / (I - 2)) / Math.Log((I - 1.0) / (I - 2));
                }

                FM_F[I] = I * DFZ;
            }

            double[] PSD = new double[LF];
            // Example: sampleRate 10000 and FP 2048 give DFZ ≈ 4.883 Hz; CFC 180 then gives LCFC =
            // 36 and LTM = 25, the last bin treated as pass band.
            int LCFC = (int)(CFC / DFZ);
            int LTM = (int)(0.7 * LCFC);
            int LX = LF - 1;

            // LX becomes the highest bin where the lower corridor is still at or above -60 dB.
            // With the CFC 180 table and the grid above, 1310 Hz lands on bin 268 and the cliff on
            // bin 269, so LX = 268. S_L[0] is -0.5 dB, so the scan stops at bin 0 at the latest.
            while (S_L[LX] < -60)
            {
                LX --;
            }

            // In the pass band the correction only cancels a positive system response (PS ≥ 0
            // gives PSD = -PS); a negative PS is left alone, so the gain never exceeds 1 here.
            for (int I = 0; I <= LTM; I++)
            {
                if (PS[I] < 0) { PSD[I] = 0; }
                else { PSD[I] = -1 * PS[I] ; }
            }

            for (int I = LCFC + 1; I <= LX; I++)
            {
                // The target is the corridor midpoint minus the system response. It is raised
                // where needed to 0.2 dB above the lower corridor, after allowing for the system's
                // lower tolerance, and then capped at 0 dB so no bin is amplified.
                PSD[I] = 0.5 * (S_U[I] + S_L[I]) - PS[I];
                double SL = S_L[I] + 0.2 - DL[I];

                if (PSD[I] < SL)
                {
                    PSD[I] = SL;
                }

                if (PSD[I] > 0) { PSD[I] = 0; }
            }

            // Bridges LTM to LCFC by interpolating on log frequency. This must run after the
            // previous loop, which sets PSD[LCFC + 1], and it needs LTM ≥ 1 for the log ratios.
            for (int I = LTM + 1; I <= LCFC; I++)
            {
                PSD[I] = PSD[LTM] + (PSD[LCFC + 1] - PSD[LTM])
                    * Math.Log((I * 1.0) / LTM) / Math.Log((LCFC + 1.0) / LTM);

                if (PSD[I] > 0) { PSD[I] = 0; }
            }

            // SU is the margin left under the upper corridor at LX after the correction and the
            // system tolerance, capped at 2 dB; the roll-off below keeps at least that margin.
            double SU = S_U[LX] - PSD[LX] - DU[LX];
            if (SU > 2) { SU = 2; }

            for (int I = LX + 1; I <= LF - 1; I++)
            {
                // Beyond LX the gain falls 24 dB per octave from its value at LX while also
                // cancelling the change in system response. For example, I = 2·LX adds 24·log2(2)
                // = 24 dB of attenuation.
                PSD[I] = PSD[LX] + PS[LX] - PS[I] - 24 * Math.Log((I * 1.0) / LX) / Math.Log(2);

                // Only bins above twice LTM are held under the upper corridor by SU; all bins are
                // then capped at 0 dB.
                if (I > 2 * LTM)
                {
                    double SD = S_U[I] - SU - DU[I];
                    if (PSD[I] > SD) { PSD[I] = SD; }
                }

                if (PSD[I] > 0) { PSD[I] = 0; }
            }

            for (int I = 0; I <= LF - 1; I++)
            {
                // Converts dB to linear amplitude: -6 dB becomes 10^(-0.3) ≈ 0.501 and 0 dB
                // becomes 1.
                FM_A[I] = Math.Pow(10, 0.05 * PSD[I]);
            }

            return true;
        }
        #endregion

        #region CORs
        public bool CORs(double DFZ, int LF, double[] COR_F_U, double[] COR_A_U
            , double[] COR_F_L, double[] COR_A_L, out double[] S_U, out double[] S_L)
        {
            S_U = null;
            S_L = null;

            if (!FILL(DFZ, LF, COR_F_U, COR_A_U, out S_U)) { return false; }
            if (!FILL(DFZ, LF, COR_F_L, COR_A_L, out S_L)) { return false; }
            return true;
        }
        #endregion

        #region FILL
        /// <summary>
        /// Resamples a breakpoint table (F in Hz, A in dB) onto LF bins spaced DFZ apart,
        /// interpolating linearly in log frequency. F is changed in place, and its entries must be
        /// positive because each segment takes logs of F ratios.
        /// </summary>
        public bool FILL(double DFZ, int LF, double[] F, double[] A, out double[] V)
        {
            V = new double[LF];

            int KF = A.Length - 1;
            // Trailing zero frequencies are padding; KF becomes the index of the last real
            // breakpoint.
            while (F[KF] == 0)
            {
                KF -= 1;
            }

            // Forces each breakpoint at least one bin above the previous one, so no segment has
            // zero width and no log ratio of its ends is zero.
            for (int I = 1; I <= KF; I++)
            {
                if (F[I] < F[I - 1] + DFZ)
                {
                    F[I] = F[I - 1] + DFZ;
                }
            }

            int[] L = new int[KF + 1];

            for (int I = 0; I <= KF; I++)
            {
                // L[I] is the bin at or below the breakpoint. A sentinel below -7000 is put in the
                // bin right after its predecessor, and every index is clamped to the last bin.
                L[I] = (int)(F[I] / DFZ);
                if (A[I] < -7000) { L[I] = L[I - 1] + 1; }
                if (L[I] > LF - 1) { L[I] = LF - 1; }
            }

            // Bins up to the first breakpoint take its amplitude unchanged.
            for (int I = 0; I <= L[0]; I++)
            {
                V[I] = A[0];
            }

            for (int I = 0; I <= KF - 1; I++)
            {
                // Segments that start in the last two bins are skipped.
                if ((L[I] + 2) < LF)
                {
                    for (int J = L[I] + 1; J <= L[I + 1]; J++)
                    {
                        // Example with the CFC 180 lower corridor: between 180 Hz at -1 dB and 225
                        // Hz at -1.8 dB, a bin at 200 Hz gets -1 - 0.8·ln(1.111)/ln(1.25) ≈ -1.38
                        // dB. A sentinel end overrides the whole segment.
                        V[J] = A[I] + (A[I + 1] - A[I])
                            * Math.Log(DFZ * J / F[I]) / Math.Log(F[I + 1] / F[I]);

                        if (A[I + 1] < -7000) { V[J] = A[I + 1]; }
                    }
                }
            }

            // Past the last breakpoint, the last segment's slope continues to the top bin, or the
            // sentinel is held there.
            if ((L[KF] + 2) < LF)
            {
                for (int I = L[KF] + 1; I <= LF - 1; I++)
                {
                    V[I] = A[KF - 1] + (A[KF] - A[KF - 1])
                        * Math.Log(DFZ * I / F[KF - 1]) / Math.Log(F[KF] / F[KF - 1]);

                    if (A[KF] < -7000) { V[I] = A[KF]; }
                }
            }

            return true;
        }
        #endregion

        #region FILTER
        /// <summary>
        /// Applies a real per-bin gain FV to the half spectrum of DO, so phases are untouched.
        /// FV.Length·2 − 2 recovers the transform length, 2048 for 1025 gains, and PREPARE must
        /// yield exactly FV.Length bins for this loop to line up.
        /// </summary>
        public bool FILTER(double[] FV, double[] DO, out double[] TD)
        {
            TD = null;

            if (!PREPARE(FV.Length * 2 - 2, DO, out MathNet.Numerics.Complex32[] FD)) { return false; }

            MathNet.Numerics.Complex32[] FDD = new MathNet.Numerics.Complex32[FD.Length];

            for (int I = 0; I < FD.Length; I++)
            {
                // The gain is narrowed to float to match Complex32.
                FDD[I] = FD[I] * (float)FV[I];
            }

            if (!REMOVE(DO.Length, FDD, out TD)) { return false; }

            return true;
        }
        #endregion

        #region PREPARE
        /// <summary>
        /// Builds an L-sample record with DO in the middle and mirrored, tapered extensions on both
        /// sides, then transforms it. Each pad mirrors the signal through its end sample (2·end −
        /// neighbour) and fades linearly to zero, so the record starts and ends at 0 and the
        /// circular transform sees no jump at the wrap.
        /// </summary>
        public bool PREPARE(int L, double[] DO, out MathNet.Numerics.Complex32[] FD)
        {
            int N = DO.Length;

            int LZP;

            // Example: L = 2048 and N = 1000 give LZP = 1048 padding samples, split LZB = 524
            // behind and LZF = 524 in front; an odd LZP puts the extra sample in front.
            if (L > N * 1.15)
            {
                LZP = L - N;
            }
            else
            {
                LZP = (int)Math.Pow(2, 1 + (int)(Math.Log(N * 1.15) / Math.Log(2)));
                LZP -= N;
            }

            int LN = N - 1;
            int LZB = (int)(LZP * 0.5);
            int LZF = LZP - LZB;

            double[] DP = new double [L];

            for (int I = 1; I <= LZF; I++)
            {
                DP[LZF - I] = (2.0 * DO[0] - DO[I]) * (LZF - I) / LZF;
            }

            for (int I = 0; I <= LN; I++)
            {
                DP[I + LZF] = DO[I];
            }

            // Tail pad: starts right after the last data sample at LN + LZF + 1 and ends at index
            // L − 1 with weight 0.
            for (int I = 1; I <= LZB; I++)
            {
                DP[I + LN + LZF] = (2.0 * DO[LN] - DO[LN - I]) * (LZB - I) / LZB;
            }

            if (!FFT(DP, out FD)) { return false; }
            return true;
        }
        #endregion

        #region REMOVE
        /// <summary>
        /// Inverts the filtered half spectrum and cuts out the LDO samples that PREPARE placed
        /// after its front pad. LZP and LZF are recomputed from the spectrum length with the same
        /// halving as PREPARE: 2·1025 − 2 − 1000 = 1048 gives LZF = 524, so the two must stay in
        /// step.
        /// </summary>
        public bool REMOVE(int LDO, MathNet.Numerics.Complex32[] FD, out double[] TDD)
        {
            TDD = null;

            int LZP = 2 * FD.Length - 2 - LDO;
            int LZF = LZP - (int)(LZP * 0.5);

            if (!IFFT(FD, out double[] TD)) { return false; }

            TDD = new double[LDO];

            for (int I = 0; I < LDO; I++)
            {
                TDD[I] = TD[I + LZF];
            }

            return true;
        }
        #endregion

        #region FFT
        /// <summary>
        /// Forward transform of a real record that keeps only bins 0 to L/2, which is all a real
        /// signal needs; 2048 samples give 1025 bins.
        /// </summary>
        public bool FFT(double[] X, out MathNet.Numerics.Complex32[] Y)
        {
            MathNet.Numerics.Complex32[] A = new MathNet.Numerics.Complex32[X.Length];

            for (int I = 0; I < X.Length; I++)
            {
                A[I] = new MathNet.Numerics.Complex32((float)X[I], 0);
            }

            // With AsymmetricScaling the forward transform is unscaled and the inverse divides by
            // the length, so FFT followed by IFFT returns the original amplitude.
            MathNet.Numerics.IntegralTransforms.Fourier.Forward(A,
                MathNet.Numerics.IntegralTransforms.FourierOptions.AsymmetricScaling);

            int L = (X.Length + 2) / 2;
            Y = new MathNet.Numerics.Complex32[L];

            for (int I = 0; I < L; I++)
            {
                Y[I] = new MathNet.Numerics.Complex32(A[I].Real, A[I].Imaginary);
            }
            return true;
        }
        #endregion

        #region IFFT
        /// <summary>
        /// Rebuilds the full spectrum from a half spectrum by conjugate symmetry, inverts it and
        /// keeps the real parts; 1025 bins give L = 2048.
        /// </summary>
        public bool IFFT(MathNet.Numerics.Complex32[] X, out double[] Y)
        {
            int L = 2 * X.Length - 2;
            MathNet.Numerics.Complex32[] FA = new MathNet.Numerics.Complex32[L];

            for (int I = 0; I < X.Length; I++)
            {
                FA[I] = new MathNet.Numerics.Complex32(X[I].Real, X[I].Imaginary);
            }

            for (int I = 1; I < X.Length; I++)
            {
                FA[L - I] = new MathNet.Numerics.Complex32(X[I].Real, -X[I].Imaginary);
            }

            MathNet.Numerics.IntegralTransforms.Fourier.Inverse(FA,
                MathNet.Numerics.IntegralTransforms.FourierOptions.AsymmetricScaling);

            Y = new double[L];

            for (int I = 0; I < L; I++)
            {
                Y[I] = FA[I].Real;
            }
            return true;
        }
        #endregion
        #region FFT
        /// <summary>
        /// Returns the magnitudes of bins 0 to L/2 using MathNet's in-place real transform, which
        /// needs a buffer two longer than the data and writes interleaved real and imaginary pairs.
        /// </summary>
        public bool FFTReal(double[] X, out double[] Y)
        {
            int L = X.Length;
            double[] A = new double[L + 2];

            Y = new double[(L + 2) / 2];

            Array.Copy(X, A, L);

            MathNet.Numerics.IntegralTransforms.Fourier.ForwardReal(A, L,
                MathNet.Numerics.IntegralTransforms.FourierOptions.AsymmetricScaling);

            for (int I = 0; I < (L + 2) / 2; I++)
            {
                // Magnitude sqrt(re² + im²) of pair I; for L = 8 this yields five values.
                Y[I] = Math.Sqrt(A[2 * I] * A[2 * I] + A[2 * I + 1] * A[2 * I + 1]);
            }
            return true;
        }
        #endregion

        #region IFFT
        /// <summary>
        /// Places X and a reversed copy of it back to back in a buffer of 2·X.Length, exactly L + 2
        /// long. It then runs MathNet's in-place real inverse over L samples and returns the first
        /// L values.
        /// </summary>
        public bool IFFTReal(double[] X, out double[] Y)
        {
            int L = X.Length * 2 - 2;

            double[] Reverse = new double[X.Length];

            Array.Copy(X, Reverse, X.Length);

            Array.Reverse(Reverse);

            double[] A = new double[L + 2];

            Array.Copy(X, A, X.Length);
            Array.Copy(Reverse, 0, A, X.Length, X.Length);
            
            MathNet.Numerics.IntegralTransforms.Fourier.InverseReal(A, L,
                MathNet.Numerics.IntegralTransforms.FourierOptions.AsymmetricScaling);

            Y = new double[L];

            Array.Copy(A, Y, L);

            return true;
        }
        #endregion

        #region 기능
        /// <summary>
        /// Second-order low-pass whose coefficients come from CFC and sampleRate; the filtering
        /// itself is done by FiltfiltFilter.OnRun, with numerator B and denominator A. Unlike
        /// OnRunJ211, it accepts any CFC and any positive rate.
        /// </summary>
        public bool OnRun(double sampleRate, double CFC, double[] input, out double[] output)
        {
            output = null;

            if (sampleRate <= 0) { return false; }
            if (input == null) { return false; }
            if (input.Length == 0) { return false; }

            // Any exception from the coefficient maths or from FiltfiltFilter becomes a false
            // return.
            try
            {
                double DELTAT = 1.0 / sampleRate;
                const double Km = 2.0775;
                double omega_c = 2 * Math.PI * CFC * Km;
                // u is tan(ωc·Δt/2), the bilinear-transform prewarp. Example: sampleRate 10000 and
                // CFC 60 give ωc = 2π·60·2.0775 ≈ 783.2 rad/s, u ≈ 0.0392 and A0 ≈ 0.00145.
                double u = Math.Sin(omega_c * DELTAT / 2.0) / Math.Cos(omega_c * DELTAT / 2.0);
                double A0 = u * u / (1 + Math.Sqrt(2.0) * u + u * u);
                double A1 = 2 * A0;
                double A2 = A0;
                double B0 = 1.0;
                double B1 = -2.0 * (u * u - 1) / (1 + Math.Sqrt(2.0) * u + u * u);
                double B2 = ((-1) + Math.Sqrt(2.0) * u - u * u) / (1 + Math.Sqrt(2.0) * u + u * u);
                // The denominator is stored as {1, −B1, −B2}. Numerator and denominator
                // coefficients both sum to 4u²/(1 + √2u + u²), so the gain at 0 Hz is exactly 1.
                double[] A = { B0, -B1, -B2 };
                double[] B = { A0, A1, A2 };

                FiltfiltFilter FF = new FiltfiltFilter();
                if (!FF.OnRun(B, A, input, out output)) { return false; }
                return true;
            }
            catch { return false; }

        }
        #endregion
    }
    #endregion
}
