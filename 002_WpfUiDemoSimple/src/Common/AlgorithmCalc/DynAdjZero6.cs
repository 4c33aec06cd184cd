/*
 * Removes slow zero drift from six-axis force and torque readings by estimating a drift rate and
 * subtracting the accumulated offset from each sample. Calc passes each SensorCalcItem's six
 * values, one at a time, first through GetDynAdjZeroMiniDelta and then through
 * GetZeroDeltaSumAndEngComp. Every buffer, sum, ring pointer and counter is a field, so state
 * carries over between samples and between Calc calls. The first samples only seed the buffers
 * with their mean. After that, samples are decimated, moving-averaged and written into a
 * 1024-point ring, from which a half-window drift, a straight-line test on Fx, Fy and Fz, and a
 * longer drift are computed. While the force channels stay within limits long enough, the drift
 * becomes a per-sample step that is added to the offset.
 */
using System;
using System.Collections.Generic;

namespace Wpf.Ui.Demo.Simple.Common.AlgorithmCalc
{
    public class DynAdjZero6
    {

        /// <summary>
        /// Sizes the three per-sample arrays; the loops in this class touch only indices 0 to 5 of
        /// them.
        /// </summary>
        private const int SLAVE_ANALOG_MAX_CHNNUM = 12;
    /// <summary>
    /// Channel order everywhere is Fx, Fy, Fz, Mx, My, Mz, as loaded in Calc.
    /// </summary>
    private const int ENG_DATA_CHN_NUMBER = 6;
    /// <summary>
    /// Only the first three channels (Fx, Fy, Fz) take part in the line test and the threshold
    /// checks; all six receive the correction.
    /// </summary>
    private const int JUDGEMENT_CHN_NUMBER = 3;
        /// <summary>
        /// Decimation divisor: the raw sample rate divided by this gives how many raw samples are
        /// averaged into one processed point.
        /// </summary>
        private const int DYN_ADJ_ACTUAL_FREQ = 100;

        
        /// <summary>
        /// These defaults are replaced by the constructor arguments and by
        /// Slave_Cmd_Exe_DynAdjZeroInit before any use.
        /// </summary>
        private uint ui32DynAdjZeroFreqDivPointNum = 10;
        private uint ui32DynAdjZeroMovAvgTimeMs = 900;
        private uint ui32DynAdjZeroFastStableDlyTimeMs = 900;
        private uint ui32DynAdjZeroLongStableTimeMs = 3000;
        private uint ui32DynAdjZeroJudgeDrawBackTimeMs = 900;
        private short i16DynAdjZeroMovAvgPointNum;
        /// <summary>
        /// Reciprocal of the moving-average length, so each new average is a multiply instead of a
        /// divide.
        /// </summary>
        private float fInverseDynAdjZeroMovAvgPointNum;
        private short i16DynAdjZeroFastStableDlyPointNum;
        /// <summary>
        /// Limits for Fx, Fy, Fz on the change between the two halves of the drawback window;
        /// exceeding any one of them marks the signal as moving.
        /// </summary>
        private float[] arrfDynAdjZeroFastDeltaThreshold = { 0.15f, 0.15f, 0.15f };
        /// <summary>
        /// Limits on the largest deviation from the fitted line; Fz gets a looser bound than Fx and
        /// Fy.
        /// </summary>
        private float[] arrfDynAdjZeroDisLineThreshold = { 0.025f, 0.025f, 0.035f };
        private short i16DynAdjZeroLongStablePointNum;
        private short i16DynAdjZeroLongStableHalfPointNum;
        private short i16DynAdjZeroJudgeDrawBackPointNum;
        private short i16DynAdjZeroJudgeDrawBackHalfPointNum;
        private short i16DynAdjZeroJudgeDrawBackOneThirdsPointNum;
        private short i16DynAdjZeroJudgeDrawBackTwoThirdsPointNum;
        /// <summary>
        /// Ring of decimated values per channel; only the first i16DynAdjZeroMovAvgPointNum columns
        /// are cycled, so the window length equals that count, at most 512.
        /// </summary>
        private float[,] arrfDynAdjZeroMovAvgBuffer = new float[ENG_DATA_CHN_NUMBER,DYN_ADJ_MOVAVG_BUFFER_SIZE];
        private float[] fDynAdjZeroMovAvgSum = new float[ENG_DATA_CHN_NUMBER];
        private short i16DynAdjZeroMovAvgIndex = 0;
        
        private const int DYN_ADJ_MOVAVG_BUFFER_SIZE = 512;
        
        /// <summary>
        /// Ring of 1024 smoothed points per channel, written at i16DynAdjZeroFinalPtrIn; the fast,
        /// line and long windows are all read from it at offsets behind that pointer.
        /// </summary>
        private float[,] arrfDynAdjZeroFinalBuffer = new float[ENG_DATA_CHN_NUMBER,DYN_ADJ_AVGFINAL_BUFFER_SIZE];
        private short i16DynAdjZeroFinalPtrIn = 0;
        /// <summary>
        /// Counts consecutive processed points for the long and fast stability timers; each stops
        /// growing once its limit is reached, because it is decremented after firing.
        /// </summary>
        private ushort nDynAdjZeroLongStableTimeCount = 0;
        private ushort nDynAdjZeroFastStableTimeCount = 0;
        
        private const int DYN_ADJ_AVGFINAL_BUFFER_SIZE = (DYN_ADJ_MOVAVG_BUFFER_SIZE*2);

        //2地址：相关信息
        ushort nFrequencyDivisionCount = 0;
        
        /// <summary>
        /// Half-window lengths converted back to raw samples, used to turn a window drift into a
        /// per-raw-sample step.
        /// </summary>
        private ushort ui16FastStableDeltaDistance;
        //扩展:解决因冷态延时时间大于16min，初始化中存储慢变缓冲区溢出问题；增加变量
        private ushort ui16InitSampCount;
        private ushort ui16LongStableDeltaDistance;

        //临时参数
        //短时缓冲区准备参数
        private short i16FastStablePreHalfPtrIn;
        /// <summary>
        /// Ring indices recomputed from i16DynAdjZeroFinalPtrIn on every processed point; an In
        /// index is the slot entering a sliding sum and an Out index the slot leaving it.
        /// </summary>
        private short i16FastStableCurrHalfPtrOut;
        private short i16FastStablePreHalfPtrOut;
        private short i16LongStableCurrHalfPtrIn;
        private short i16FastStableCurrHalfPtrIn;
        private short i16LongStablePreHalfPtrOut;
        private short i16DisLineFirstSegPtrIn;
        private short i16LongStableCurrHalfPtrOut;
        private short i16DisLineSecSegPtrOut;
        private short i16LongStablePreHalfPtrIn;
        private short i16DisLineFirstSegPtrOut;
        private short i16DisLineSecSegPtrIn;

        //指针
        private short i16StartIndex;
        private short i16Index;
        private short i16CurrIndex;
        private float fSumTemp;
        //判据变量
        private bool bLessFastDeltaThresholdFlag;
        private bool bLessDisLineThresholdFlag;
        //状态
        private uint nDeltaThresholdStatus = 0;
        private uint nDisLineThresholdStatus = 0;
        /// <summary>
        /// Set to 1 by the fast-stable or long-stable branch when it produces the correction; both
        /// are cleared when the criteria fail.
        /// </summary>
        private uint nFastDeltaStatus = 0;
        private uint nLongDeltaStatus = 0;
        private float fDiff;
        //1地址：用到的私有变量


        private uint AD_ACTUAL_SAMP_RATE = 200;
        private uint nSampleRateValue = 200;
        /// <summary>
        /// Current raw sample for the six channels, filled by Calc before each processing step.
        /// </summary>
        private float[] arrfEngValueTemp = new float[SLAVE_ANALOG_MAX_CHNNUM];
        private float[] arrfValueTemp = new float[SLAVE_ANALOG_MAX_CHNNUM];
        /// <summary>
        /// Current sample with the accumulated offset subtracted.
        /// </summary>
        private float[] arrfEngValue = new float[SLAVE_ANALOG_MAX_CHNNUM];
        /// <summary>
        /// Raw samples summed for decimation; during warm-up the same sum builds the seed mean.
        /// </summary>
        private float[] arrfDivFreqEngValueSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] arrfDivFreqEngAvgValue = new float[ENG_DATA_CHN_NUMBER];
        private float[] arrfDynAdjZeroAvgFinalValue = new float[ENG_DATA_CHN_NUMBER];
        private float[] arrfDynAdjZeroSlopeAvgFinalValue = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroDisLineFirstSegSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroDisLineSecSegSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroFastStablePreHalfSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroFastStableCurrHalfSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroFastStablePreHalfAvg = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroFastStableCurrHalfAvg = new float[ENG_DATA_CHN_NUMBER];
        private float[] fFastStableDeltaValue = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroDisLineFirstSegAvg = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroDisLineSecSegAvg = new float[ENG_DATA_CHN_NUMBER];
        private float[] fStep = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDisLineMaxDiff = new float[ENG_DATA_CHN_NUMBER];
        private float[] fLineValue = new float[ENG_DATA_CHN_NUMBER];
        /// <summary>
        /// Running offset per channel; it grows by fAdjZeroMiniDelta on every raw sample and is
        /// cleared only by the initialisation.
        /// </summary>
        private float[] fDynAdjZeroDeltaSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroPreOffsetValue = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroLongStablePreHalfSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroLongStableCurrHalfSum = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroLongStablePreHalfAvg = new float[ENG_DATA_CHN_NUMBER];
        private float[] fDynAdjZeroLongStableCurrHalfAvg = new float[ENG_DATA_CHN_NUMBER];
        private float[] fLongStableDeltaValue = new float[ENG_DATA_CHN_NUMBER];
        /// <summary>
        /// Step added to the offset per raw sample; zero while the signal is judged unstable.
        /// </summary>
        private float[] fAdjZeroMiniDelta=new float[ENG_DATA_CHN_NUMBER];
        /// <summary>
        /// False until the warm-up samples have seeded the buffers; until then no decimation or
        /// judgement runs.
        /// </summary>
        private bool bDynAdjZeroInitBufferIsOk = false;


        /// <summary>
        /// Shared with the caller by reference; Calc reads it in list order as a time series.
        /// </summary>
        private List<SensorCalcItem> mSensorCalcItemList;

        //1示波器校零
        public DynAdjZero6(int SampRate,int MovAvgTime,int  FastStableDlyTime , int  LongStableTime , int  JudgeDrawBackTime,ref List<SensorCalcItem> SensorCalcItemList)
        {
            AD_ACTUAL_SAMP_RATE = (uint)SampRate;
            nSampleRateValue = (uint)SampRate;
            ui32DynAdjZeroMovAvgTimeMs = (uint)MovAvgTime;
            ui32DynAdjZeroFastStableDlyTimeMs = (uint)FastStableDlyTime;
            ui32DynAdjZeroLongStableTimeMs = (uint)LongStableTime;
            ui32DynAdjZeroJudgeDrawBackTimeMs = (uint)JudgeDrawBackTime;
            mSensorCalcItemList = SensorCalcItemList;
            // Must follow the assignments above, because it derives every point count from the
            // stored times and sample rate.
            Slave_Cmd_Exe_DynAdjZeroInit();
        }

        //2
        private void Slave_Cmd_Exe_DynAdjZeroInit()
        {
            UInt16 i;
            UInt16 j;

            //全局变量清零
            //复位动态校零模块
            i16DynAdjZeroMovAvgIndex = 0;
            // Clears the moving-average ring and its sums so a new instance starts from zero;
            // warm-up later overwrites them with the seed mean.
            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                for (j = 0; j < DYN_ADJ_MOVAVG_BUFFER_SIZE; j++)
                {
                    arrfDynAdjZeroMovAvgBuffer[i,j] = 0;
                }
                fDynAdjZeroMovAvgSum[i] = 0;
            }
            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                //滤波缓冲区
                fDynAdjZeroFastStablePreHalfSum[i] = 0;
                //滤波缓冲区
                fDynAdjZeroFastStableCurrHalfSum[i] = 0;
                //滤波缓冲区
                fDynAdjZeroLongStablePreHalfSum[i] = 0;
                //滤波缓冲区
                fDynAdjZeroLongStableCurrHalfSum[i] = 0;
                
                //滤波缓冲区
                fDynAdjZeroDisLineFirstSegSum[i] = 0;
                //滤波缓冲区
                fDynAdjZeroDisLineSecSegSum[i] = 0;
                //滤波缓冲区
                fDynAdjZeroDeltaSum[i] = 0;

                fAdjZeroMiniDelta[i] = 0;
            }

            //分频次数
            ui32DynAdjZeroFreqDivPointNum = (uint)(AD_ACTUAL_SAMP_RATE / DYN_ADJ_ACTUAL_FREQ);
            // Integer division: 200 gives 2 raw samples per point, while any rate below 100 gives
            // 0, which is forced to 1 so the decimation divide never hits zero.
            if (ui32DynAdjZeroFreqDivPointNum <= 0)
                ui32DynAdjZeroFreqDivPointNum = 1;

            // Times are in milliseconds and each processed point is taken as 10 ms, so 900 ms
            // gives 90 points; the count is capped at the 512-slot ring.
            i16DynAdjZeroMovAvgPointNum = (short)((float)ui32DynAdjZeroMovAvgTimeMs / 10);
            if (i16DynAdjZeroMovAvgPointNum >= DYN_ADJ_MOVAVG_BUFFER_SIZE)
                i16DynAdjZeroMovAvgPointNum = DYN_ADJ_MOVAVG_BUFFER_SIZE;
            fInverseDynAdjZeroMovAvgPointNum = (float)(1.0 / i16DynAdjZeroMovAvgPointNum);



            //计算快慢变实际点数
            i16DynAdjZeroFastStableDlyPointNum = (short)((float)ui32DynAdjZeroFastStableDlyTimeMs / 10);

            //计算趋稳判定实际点数
            i16DynAdjZeroJudgeDrawBackPointNum = (short)((float)ui32DynAdjZeroJudgeDrawBackTimeMs / 10);
            // With 90 drawback points these give 45, 30 and 60; integer division drops remainders,
            // so 100 points gives 50, 33 and 66.
            i16DynAdjZeroJudgeDrawBackHalfPointNum = (short)(i16DynAdjZeroJudgeDrawBackPointNum / 2);
            i16DynAdjZeroJudgeDrawBackOneThirdsPointNum = (short)(i16DynAdjZeroJudgeDrawBackPointNum / 3);
            i16DynAdjZeroJudgeDrawBackTwoThirdsPointNum = (short)((i16DynAdjZeroJudgeDrawBackPointNum / 3) * 2);

            // 3000 ms gives 300 points, kept between 1 and 1023 so the long window fits inside the
            // 1024-slot ring; the half is then 150.
            i16DynAdjZeroLongStablePointNum = (short)((float)ui32DynAdjZeroLongStableTimeMs / 10);
            if (i16DynAdjZeroLongStablePointNum <= 0)
                i16DynAdjZeroLongStablePointNum = 1;
            if (i16DynAdjZeroLongStablePointNum >= DYN_ADJ_AVGFINAL_BUFFER_SIZE)
                i16DynAdjZeroLongStablePointNum = DYN_ADJ_AVGFINAL_BUFFER_SIZE - 1;
            i16DynAdjZeroLongStableHalfPointNum = (short)(i16DynAdjZeroLongStablePointNum / 2);


        }


        /// <summary>
        /// Processes every item of the shared list in order and returns six traces with one value
        /// per item: the fast-window drift for Fx, Fy, Fz, then the largest line deviation for Fx,
        /// Fy, Fz. The return value is always true.
        /// </summary>
        public bool Calc(out List<List<double>> data)
        {
            data = new List<List<double>>();
            List<double> fastDeltaFx = new List<double>();
            List<double> fastDeltaFy = new List<double>();
            List<double> fastDeltaFz = new List<double>();
            List<double> disLineDiffFx = new List<double>();
            List<double> disLineDiffFy = new List<double>();
            List<double> disLineDiffFz = new List<double>();

            // State is not reset here, so a second call continues from where the first stopped
            // instead of restarting warm-up.
            for (int item = 0; item < mSensorCalcItemList.Count; item++)
            {
                arrfEngValueTemp[0] = mSensorCalcItemList[item].FX;
                arrfEngValueTemp[1] = mSensorCalcItemList[item].FY;
                arrfEngValueTemp[2] = mSensorCalcItemList[item].FZ;
                arrfEngValueTemp[3] = mSensorCalcItemList[item].MX;
                arrfEngValueTemp[4] = mSensorCalcItemList[item].MY;
                arrfEngValueTemp[5] = mSensorCalcItemList[item].MZ;

                // Order matters: the step is first updated from this sample, then added to the
                // offset and subtracted.
                Slave_Cmd_Exe_GetDynAdjZeroMiniDelta();

                //1_0
                Slave_Cmd_Exe_GetZeroDeltaSumAndEngComp();

                // During warm-up and between decimation points these arrays are not updated, so
                // the recorded values repeat the last computed ones, or zero before the first.
                fastDeltaFx.Add(fFastStableDeltaValue[0]);
                fastDeltaFy.Add(fFastStableDeltaValue[1]);
                fastDeltaFz.Add(fFastStableDeltaValue[2]);
                
                disLineDiffFx.Add(fDisLineMaxDiff[0]);
                disLineDiffFy.Add(fDisLineMaxDiff[1]);
                disLineDiffFz.Add(fDisLineMaxDiff[2]);
            }

            data.Add(fastDeltaFx);
            data.Add(fastDeltaFy);
            data.Add(fastDeltaFz);
            data.Add(disLineDiffFx);
            data.Add(disLineDiffFy);
            data.Add(disLineDiffFz);
            return true;
        }


        //3
        private void Slave_Cmd_Exe_GetDynAdjZeroMiniDelta()
        {
            UInt16 i;
            UInt16 j;
            //添加初始化程序块
            if (!bDynAdjZeroInitBufferIsOk)
            {
                // The sample that completes warm-up feeds only the seed mean and is not decimated.
                if (Slave_Cmd_Exe_GetDynAdjZeroInitBufferStatus())
                    bDynAdjZeroInitBufferIsOk = true;
                return;
            }

            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                // Decimation: raw samples are summed until ui32DynAdjZeroFreqDivPointNum have
                // arrived, then one averaged point is processed; at 2 per point, every second call
                // gets past the return below.
                arrfDivFreqEngValueSum[i] += arrfEngValueTemp[i];
            }
            nFrequencyDivisionCount++;
            //更新动态校零计算中的滑动平均缓冲区数据、短时缓冲区数据、长时缓冲区数据（2C地址：修改了计算无滑动平均后分频数据的计算、滑动平均数据的计算、短时及长时缓冲数据的更新）
            //功能：校零模块计算
            if (nFrequencyDivisionCount < ui32DynAdjZeroFreqDivPointNum)
                return;
            nFrequencyDivisionCount = 0;

            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                //计算分频后平均值
                arrfDivFreqEngAvgValue[i] = arrfDivFreqEngValueSum[i] / ui32DynAdjZeroFreqDivPointNum;
                //滑动平均数据的计算
                fDynAdjZeroMovAvgSum[i] -= arrfDynAdjZeroMovAvgBuffer[i , i16DynAdjZeroMovAvgIndex];
                // Sliding sum: the value leaving the ring slot is subtracted, the new one added
                // and stored in that slot, so the sum always covers the last
                // i16DynAdjZeroMovAvgPointNum points.
                fDynAdjZeroMovAvgSum[i] += arrfDivFreqEngAvgValue[i];
                arrfDynAdjZeroMovAvgBuffer[i,i16DynAdjZeroMovAvgIndex] = arrfDivFreqEngAvgValue[i];
                arrfDynAdjZeroAvgFinalValue[i] = fDynAdjZeroMovAvgSum[i] * fInverseDynAdjZeroMovAvgPointNum;
                //短时及长时缓冲数据的更新
                arrfDynAdjZeroFinalBuffer[i,i16DynAdjZeroFinalPtrIn] = arrfDynAdjZeroAvgFinalValue[i];
                // Reset so the next decimation group starts empty.
                arrfDivFreqEngValueSum[i] = 0;
            }

            i16DynAdjZeroMovAvgIndex++;
            if (i16DynAdjZeroMovAvgIndex >= i16DynAdjZeroMovAvgPointNum)
                i16DynAdjZeroMovAvgIndex = 0;

            // Fast windows: with half 45 and full 90, the previous half spans 89 to 45 slots back
            // and the current half 44 back to now. Negative offsets wrap by adding 1024, so
            // pointer 10 gives In 989 and Out 944.
            i16FastStablePreHalfPtrIn = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroJudgeDrawBackHalfPointNum);
            if (i16FastStablePreHalfPtrIn < 0)
                i16FastStablePreHalfPtrIn = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16FastStablePreHalfPtrIn);
            i16FastStableCurrHalfPtrOut = i16FastStablePreHalfPtrIn;
            i16FastStablePreHalfPtrOut = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroJudgeDrawBackPointNum);
            if (i16FastStablePreHalfPtrOut < 0)
                i16FastStablePreHalfPtrOut = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16FastStablePreHalfPtrOut);
            i16FastStableCurrHalfPtrIn = i16DynAdjZeroFinalPtrIn;
            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                fDynAdjZeroFastStablePreHalfSum[i] -= arrfDynAdjZeroFinalBuffer[i, i16FastStablePreHalfPtrOut];
                fDynAdjZeroFastStablePreHalfSum[i] += arrfDynAdjZeroFinalBuffer[i ,i16FastStablePreHalfPtrIn];
                fDynAdjZeroFastStablePreHalfAvg[i] = fDynAdjZeroFastStablePreHalfSum[i] / i16DynAdjZeroJudgeDrawBackHalfPointNum;
                fDynAdjZeroFastStableCurrHalfSum[i] -= arrfDynAdjZeroFinalBuffer[i , i16FastStableCurrHalfPtrOut];
                fDynAdjZeroFastStableCurrHalfSum[i] += arrfDynAdjZeroFinalBuffer[i ,i16FastStableCurrHalfPtrIn];
                fDynAdjZeroFastStableCurrHalfAvg[i] = fDynAdjZeroFastStableCurrHalfSum[i] / i16DynAdjZeroJudgeDrawBackHalfPointNum;
                // Difference of the two half averages, which is the drift over 45 processed points
                // in the example.
                fFastStableDeltaValue[i] = fDynAdjZeroFastStableCurrHalfAvg[i] - fDynAdjZeroFastStablePreHalfAvg[i];
            }

            // The line windows split the drawback length in thirds: with 90, the first segment
            // spans 89 to 60 slots back and the second 59 to 30 back, 30 points each.
            i16DisLineFirstSegPtrIn = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroJudgeDrawBackTwoThirdsPointNum);
            if (i16DisLineFirstSegPtrIn < 0)
                i16DisLineFirstSegPtrIn = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16DisLineFirstSegPtrIn);
            i16DisLineSecSegPtrOut = i16DisLineFirstSegPtrIn;
            i16DisLineFirstSegPtrOut = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroJudgeDrawBackPointNum);
            if (i16DisLineFirstSegPtrOut < 0)
                i16DisLineFirstSegPtrOut = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16DisLineFirstSegPtrOut);
            i16DisLineSecSegPtrIn = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroJudgeDrawBackOneThirdsPointNum);
            if (i16DisLineSecSegPtrIn < 0)
                i16DisLineSecSegPtrIn = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16DisLineSecSegPtrIn);
            for (i = 0; i < JUDGEMENT_CHN_NUMBER; i++)
            {
                fDynAdjZeroDisLineFirstSegSum[i] -= (arrfDynAdjZeroFinalBuffer[i, i16DisLineFirstSegPtrOut]);
                fDynAdjZeroDisLineFirstSegSum[i] += (arrfDynAdjZeroFinalBuffer[i, i16DisLineFirstSegPtrIn]);
                fDynAdjZeroDisLineFirstSegAvg[i] = fDynAdjZeroDisLineFirstSegSum[i] / i16DynAdjZeroJudgeDrawBackOneThirdsPointNum;
                fDynAdjZeroDisLineSecSegSum[i] -= (arrfDynAdjZeroFinalBuffer[i, i16DisLineSecSegPtrOut]);
                fDynAdjZeroDisLineSecSegSum[i] += (arrfDynAdjZeroFinalBuffer[i, i16DisLineSecSegPtrIn]);
                fDynAdjZeroDisLineSecSegAvg[i] = fDynAdjZeroDisLineSecSegSum[i] / i16DynAdjZeroJudgeDrawBackOneThirdsPointNum;
                // Slope per processed point: the two segment averages are one third apart in time,
                // so their difference divided by 30 gives the step.
                fStep[i] = (fDynAdjZeroDisLineSecSegAvg[i] - fDynAdjZeroDisLineFirstSegAvg[i]) / i16DynAdjZeroJudgeDrawBackOneThirdsPointNum;
            }


            // Checks the newest third against the line through the first two: with 30 per third it
            // walks 30 slots, starting 30 back and ending one before the newest point.
            i16StartIndex = i16DisLineSecSegPtrIn;
            for (i = 0; i < JUDGEMENT_CHN_NUMBER; i++)
            {
                fDisLineMaxDiff[i] = -999999;
                // The walk starts half a segment past the centre of the second segment, so the
                // line is extrapolated from that average by half a third's worth of steps, which
                // is 15 in the example.
                fLineValue[i] = fDynAdjZeroDisLineSecSegAvg[i] + fStep[i] * i16DynAdjZeroJudgeDrawBackOneThirdsPointNum / 2;
                i16Index = i16StartIndex;
                for (j = 0; j < i16DynAdjZeroJudgeDrawBackOneThirdsPointNum; j++)
                {
                    // Absolute deviation from the line; the per-channel maximum starts at a large
                    // negative value, so the first deviation always replaces it.
                    fDiff = Math.Abs(arrfDynAdjZeroFinalBuffer[i, i16Index] - fLineValue[i]);
                    fLineValue[i] = fLineValue[i] + fStep[i];
                    if (fDisLineMaxDiff[i] < fDiff)
                        fDisLineMaxDiff[i] = fDiff;
                    i16Index++;
                    if (i16Index >= DYN_ADJ_AVGFINAL_BUFFER_SIZE)
                        i16Index = 0;
                }
            }

            // Any one of Fx, Fy, Fz above its limit counts as moving; nDeltaThresholdStatus stays
            // 1 until a stable period clears it.
            if ((Math.Abs(fFastStableDeltaValue[0]) > arrfDynAdjZeroFastDeltaThreshold[0]) || (Math.Abs(fFastStableDeltaValue[1]) > arrfDynAdjZeroFastDeltaThreshold[1]) || (Math.Abs(fFastStableDeltaValue[2]) > arrfDynAdjZeroFastDeltaThreshold[2]))
            {
                nDeltaThresholdStatus = 1;
                bLessFastDeltaThresholdFlag = false;
            }
            else
            {
                bLessFastDeltaThresholdFlag = true;
            }

            if ((fDisLineMaxDiff[0] > arrfDynAdjZeroDisLineThreshold[0]) || (fDisLineMaxDiff[1] > arrfDynAdjZeroDisLineThreshold[1]) || (fDisLineMaxDiff[2] > arrfDynAdjZeroDisLineThreshold[2]))
            {
                nDisLineThresholdStatus = 1;
                bLessDisLineThresholdFlag = false;
            }
            else
            {
                bLessDisLineThresholdFlag = true;
            }


            //趋稳模式，所有待判据的数据平稳且平稳段延时判据超过一定长时间后，才能计算出有效的修正量。否则趋稳模式中各领通道修正量均保持为0
            if (bLessFastDeltaThresholdFlag && bLessDisLineThresholdFlag)
            {
                // When both tests pass, stable points are counted; after
                // i16DynAdjZeroFastStableDlyPointNum in a row (90 by default) a correction is
                // produced, and the decrement holds the counter just under the limit so it fires
                // again on each further stable point.
                nDynAdjZeroFastStableTimeCount++;
                if (nDynAdjZeroFastStableTimeCount >= i16DynAdjZeroFastStableDlyPointNum)
                {
                    nFastDeltaStatus = 1;
                    nDeltaThresholdStatus = 0;
                    nDisLineThresholdStatus = 0;
                    nDynAdjZeroFastStableTimeCount--;
                    // The two half averages are 45 points apart, which is 45 × 2 = 90 raw samples
                    // at a rate of 200; the drift is divided by that because the offset advances
                    // once per raw sample.
                    ui16FastStableDeltaDistance = (ushort)(i16DynAdjZeroJudgeDrawBackHalfPointNum * ui32DynAdjZeroFreqDivPointNum);
                    for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
                    {
                        fAdjZeroMiniDelta[i] = fFastStableDeltaValue[i] / ui16FastStableDeltaDistance;
                    }
                }
            }
            else
            {
                // Any failure restarts both stability timers and zeroes the step, so the offset
                // holds its current value.
                nFastDeltaStatus = 0;
                nLongDeltaStatus = 0;
                nDynAdjZeroFastStableTimeCount = 0;
                nDynAdjZeroLongStableTimeCount = 0;
                for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
                {
                    fAdjZeroMiniDelta[i] = 0;
                }
            }

            // Long windows follow the fast pattern, with 150-point halves of a 300-point span by
            // default.
            i16LongStablePreHalfPtrIn = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroLongStableHalfPointNum);
            if (i16LongStablePreHalfPtrIn < 0)
                i16LongStablePreHalfPtrIn = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16LongStablePreHalfPtrIn);
            i16LongStableCurrHalfPtrOut = i16LongStablePreHalfPtrIn;
            i16LongStablePreHalfPtrOut = (short)(i16DynAdjZeroFinalPtrIn - i16DynAdjZeroLongStablePointNum);
            if (i16LongStablePreHalfPtrOut < 0)
                i16LongStablePreHalfPtrOut = (short)(DYN_ADJ_AVGFINAL_BUFFER_SIZE + i16LongStablePreHalfPtrOut);
            i16LongStableCurrHalfPtrIn = i16DynAdjZeroFinalPtrIn;

            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                fDynAdjZeroLongStablePreHalfSum[i] -= (arrfDynAdjZeroFinalBuffer[i , i16LongStablePreHalfPtrOut]);
                fDynAdjZeroLongStablePreHalfSum[i] += (arrfDynAdjZeroFinalBuffer[i , i16LongStablePreHalfPtrIn]);
                fDynAdjZeroLongStablePreHalfAvg[i] = fDynAdjZeroLongStablePreHalfSum[i] / i16DynAdjZeroLongStableHalfPointNum;
                fDynAdjZeroLongStableCurrHalfSum[i] -= (arrfDynAdjZeroFinalBuffer[i , i16LongStableCurrHalfPtrOut]);
                fDynAdjZeroLongStableCurrHalfSum[i] += (arrfDynAdjZeroFinalBuffer[i , i16LongStableCurrHalfPtrIn]);
                fDynAdjZeroLongStableCurrHalfAvg[i] = fDynAdjZeroLongStableCurrHalfSum[i] / i16DynAdjZeroLongStableHalfPointNum;
            }

            //判据平稳且平稳段延时判据超过一定长延时后,状态保持在快变数据平稳段判据以及平稳段延时判据超过一定时间的状态下
            //而不再判断慢变状态是否平稳,原因（由于后期慢变状态影响平稳段延时以及快变状态的平稳            
            nDynAdjZeroLongStableTimeCount++;
            // This timer counts every processed point and is reset only by the unstable branch
            // above. Once it reaches the long count, the long drift replaces any fast step
            // computed on this point, and resetting the fast timer keeps the fast branch from
            // firing while stability lasts.
            if (nDynAdjZeroLongStableTimeCount >= i16DynAdjZeroLongStablePointNum)
            {
                nLongDeltaStatus = 1;
                nFastDeltaStatus = 0;
                nDynAdjZeroFastStableTimeCount = 0;
                nDynAdjZeroLongStableTimeCount--;
                // 150 points × 2 raw samples = 300 raw samples between the half centres, so the
                // long drift is turned into a per-raw-sample step.
                ui16LongStableDeltaDistance = (ushort)(i16DynAdjZeroLongStableHalfPointNum * ui32DynAdjZeroFreqDivPointNum);
                for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
                {
                    fLongStableDeltaValue[i] = fDynAdjZeroLongStableCurrHalfAvg[i] - fDynAdjZeroLongStablePreHalfAvg[i];
                    fAdjZeroMiniDelta[i] = fLongStableDeltaValue[i] / ui16LongStableDeltaDistance;
                }
            }

            // Advances the ring only after all windows have been read, wrapping at 1024.
            i16DynAdjZeroFinalPtrIn++;
            if (i16DynAdjZeroFinalPtrIn >= DYN_ADJ_AVGFINAL_BUFFER_SIZE)
                i16DynAdjZeroFinalPtrIn = 0;
        }
        /// <summary>
        /// Warm-up: sums raw samples, not decimated points, until i16DynAdjZeroLongStablePointNum
        /// have been seen (300 by default). It then fills both rings with their mean and sets the
        /// moving-average, fast and line sums to match, so those windows start flat.
        /// </summary>
        private bool Slave_Cmd_Exe_GetDynAdjZeroInitBufferStatus()
        {
            ushort i;
            ushort j;
            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                arrfDivFreqEngValueSum[i] += arrfEngValueTemp[i];
            }

            ui16InitSampCount++;

            if (ui16InitSampCount >= i16DynAdjZeroLongStablePointNum)
            {
                for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
                {
                    arrfDivFreqEngAvgValue[i] = arrfDivFreqEngValueSum[i] / i16DynAdjZeroLongStablePointNum;
                    for (j = 0; j < DYN_ADJ_MOVAVG_BUFFER_SIZE; j++)
                    {
                        arrfDynAdjZeroMovAvgBuffer[i , j] = arrfDivFreqEngAvgValue[i];
                    }
                    for (j = 0; j < DYN_ADJ_AVGFINAL_BUFFER_SIZE; j++)
                    {
                        arrfDynAdjZeroFinalBuffer[i, j] = arrfDivFreqEngAvgValue[i];
                    }
                    // Each sum equals the mean times its window length, matching a ring filled
                    // with the mean; a mean of 2.0 over 90 points gives 180.
                    fDynAdjZeroMovAvgSum[i] = arrfDivFreqEngAvgValue[i] * i16DynAdjZeroMovAvgPointNum;

                    fDynAdjZeroDisLineFirstSegSum[i] = arrfDivFreqEngAvgValue[i] * i16DynAdjZeroJudgeDrawBackOneThirdsPointNum;
                    fDynAdjZeroDisLineSecSegSum[i] = arrfDivFreqEngAvgValue[i] * i16DynAdjZeroJudgeDrawBackOneThirdsPointNum;
                    fDynAdjZeroFastStablePreHalfSum[i] = arrfDivFreqEngAvgValue[i] * i16DynAdjZeroJudgeDrawBackHalfPointNum;
                    fDynAdjZeroFastStableCurrHalfSum[i] = arrfDivFreqEngAvgValue[i] * i16DynAdjZeroJudgeDrawBackHalfPointNum;
                    arrfDivFreqEngValueSum[i] = 0;
                }
                // Cleared for reuse, although the flag set by the caller keeps this method from
                // running again.
                ui16InitSampCount = 0;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the current step to each channel's offset on every raw sample and subtracts the
        /// offset; with a step of 0.001 the offset reaches 0.1 after 100 samples, so a constant
        /// step removes a linear drift.
        /// </summary>
        private void Slave_Cmd_Exe_GetZeroDeltaSumAndEngComp()
        {
            UInt32 i;
            for (i = 0; i < ENG_DATA_CHN_NUMBER; i++)
            {
                fDynAdjZeroDeltaSum[i] = fDynAdjZeroDeltaSum[i] + fAdjZeroMiniDelta[i];

                arrfEngValue[i] = arrfEngValueTemp[i] - fDynAdjZeroDeltaSum[i];
            }
            
        }




    }
}
