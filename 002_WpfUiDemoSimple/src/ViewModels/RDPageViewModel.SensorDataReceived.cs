/*
 * Turns one sensor callback into per-channel display values, plot points and save buffers while
 * real-time acquisition is on. The handler first picks a time scheme and series naming from the
 * communication mode and protocol. The cases are: CAN with a named protocol, SelectCommunicate 2,
 * the default protocol, and any other protocol. The default protocol unpacks several samples per
 * package and can apply a 6- or 12-channel decoupling matrix. For each channel the handler trims
 * 200-entry rolling windows, then either captures a zero offset or subtracts it. It thins the
 * stream by SkipInput, averaging the skipped values, updates Value and Vpp, appends to G_SaveData
 * and tempData, and queues a RealtimeData for the plot. When the time list reaches its block
 * limit, a copy is queued for autosave if AutoSave is on, and the block buffers are cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Wpf.Ui.Demo.Simple.Models;

namespace Wpf.Ui.Demo.Simple.ViewModels;
public partial class RDPageViewModel : INotifyPropertyChanged
{
        /// <summary>
        /// Updates the view model's shared buffers in place and returns true on every path,
        /// including when acquisition is off or an exception was caught, so the result carries no
        /// success information. The parameters t and packageNo are reassigned locally: t to the
        /// plotting time and packageNo to the per-sample package number.
        /// </summary>
        public bool OnSensorDataReceivedNew(string sensorName, DateTime t, List<object> sensorData, string dataType, int packageNo)
        {
            if (mIsRealTime)
            {
                // Set on every call made while acquisition is on, before any branch runs, so it is
                // raised even if processing later throws.
                m485ACKFlag = true;
                // An exception stops processing for the rest of this call and leaves the buffers
                // partly updated. The message goes to the console and the method still returns
                // true.
                try
                {
                    // CAN with a named protocol. The passed time is replaced by baseTime plus
                    // packages received since the first times mPackTime. Example: with mPackTime
                    // 10, the fourth package received plots at baseTime + 30 ms.
                    if (SelectCommunicate == 3 && SelectCanProtol != @"Default")
                    {
                        if (mFirstPack)
                        {
                            // The first package anchors the run: its arrival time is kept in
                            // mStartTime and it plots at baseTime itself. mFirstPack stays false
                            // afterwards until something resets it.
                            mFirstPack = false;
                            mStartTime = t;
                            mLastPackNo = 0;
                            // Replacing t makes the plotted time depend only on the package count,
                            // not on the device clock or arrival jitter.
                            t = baseTime;
                        }
                        else
                        {
                            // mLastPackNo counts packages received in this branch; it is not the
                            // device's own package number.
                            mLastPackNo++;
                            var addMilliseconds = mLastPackNo * mPackTime;
                            t = baseTime.AddMilliseconds(addMilliseconds);
                        }

                        // SkipInput is reread on each call, so a change takes effect at once. With
                        // an interval n above 1, the counter cycles 1, 2, ..., n−1, 0 and only the
                        // call that brings it to 0 is kept. With 0 or 1, every call is kept.
                        // Example: SkipInput 3 keeps every third call.
                        mInputSkipInterval = SkipInput;
                        bool add = true;
                        if (mInputSkipInterval > 1)
                        {
                            mInputSampleCounter = (mInputSampleCounter + 1) % mInputSkipInterval;
                            if (mInputSampleCounter != 0)
                            {
                                add = false;
                            }
                        }

                        // mRecevieCount counts kept calls even during zeroing. No time point is
                        // added then, because zeroing produces no plotted values.
                        if (add)
                        {
                            mRecevieCount++;
                            if (!mTestAdjZero)
                                T.Add(t);
                        }
                        // One value per channel in channel order. mVppMap, mCalcZeroMap and
                        // mRealDataList share the index i, so each must hold at least
                        // sensorData.Count entries.
                        for (int i = 0; i < sensorData.Count(); i++)
                        {
                            // Trimming before the add caps each rolling window at 200 entries. The
                            // average and peak-to-peak below therefore span at most the latest 200
                            // values.
                            if (mVppMap[i].Count >= 200)
                                mVppMap[i].RemoveAt(0);
                            if (this.mCalcZeroMap[i].Count >= 200)
                                this.mCalcZeroMap[i].RemoveAt(0);

                            var sensorvalue = Convert.ToDouble(sensorData[i]);
                            // In zeroing mode the raw value only becomes the channel's offset;
                            // nothing is averaged, saved or plotted for this call.
                            if (mTestAdjZero)
                            {
                                mRealDataList[i].Offset = sensorvalue;
                            }
                            else
                            {
                                // OringinValue is the mean of up to 200 raw readings, while
                                // CalcValue is the current reading minus the stored offset.
                                // Example: raw 5.2 with offset 0.2 gives CalcValue 5.0.
                                this.mCalcZeroMap[i].Add(sensorvalue);
                                mRealDataList[i].OringinValue = this.mCalcZeroMap[i].Average();
                                mRealDataList[i].CalcValue = sensorvalue - mRealDataList[i].Offset;

                                // Series are keyed by mMapDisplayName[i + 1], a 1-based map. The
                                // save list and the pending-average list are created together when
                                // a key is first seen, and again after each flush clears them.
                                if (!tempData.ContainsKey(this.mMapDisplayName[i + 1]))
                                {
                                    tempData[this.mMapDisplayName[i + 1]] = new List<double>();
                                    avgTempData[this.mMapDisplayName[i + 1]] = new List<double>();
                                }
                                // A kept call publishes the mean of the CalcValues collected on
                                // the skipped calls since the last kept one. If none were skipped,
                                // it publishes its own CalcValue; its own value is never part of
                                // that mean. Example: SkipInput 3 with skipped values 1.0 and 3.0
                                // publishes 2.0.
                                if (add)
                                {
                                    double avgValue = mRealDataList[i].CalcValue;
                                    if (avgTempData[this.mMapDisplayName[i + 1]].Count > 0)
                                    {
                                        // Clearing after use makes each published mean cover only
                                        // the calls skipped since the previous kept call.
                                        avgValue = avgTempData[this.mMapDisplayName[i + 1]].Average();
                                        avgTempData[this.mMapDisplayName[i + 1]].Clear();
                                    }
                                    mRealDataList[i].Value = avgValue;

                                    // Vpp is max minus min over the recent published Values.
                                    // Example: a window of 1.5, 2.0 and 0.5 gives 1.5.
                                    mVppMap[i].Add(mRealDataList[i].Value);
                                    mRealDataList[i].Vpp = mVppMap[i].Max() - mVppMap[i].Min();

                                    // G_SaveData is indexed by the hardware channel number from
                                    // G_ChannalIndexList, not by i. tempData collects the same
                                    // value by series name for autosave.
                                    G_SaveData[G_ChannalIndexList[i]].Add(avgValue);
                                    tempData[this.mMapDisplayName[i + 1]].Add(avgValue);

                                    // Each published value also becomes a RealtimeData on
                                    // mCalcDataQueue, carrying the synthetic time t and the unit
                                    // looked up by display name.
                                    RealtimeData realtimeData = new RealtimeData();
                                    realtimeData.Name = this.mMapDisplayName[i + 1];
                                    realtimeData.T = t;
                                    realtimeData.Unit = this.mMapDisplayUnit[this.mMapDisplayName[i + 1]];
                                    realtimeData.Data = avgValue;

                                    mCalcDataQueue.Enqueue(realtimeData);
                                }
                                else
                                {
                                    // Skipped calls only feed the pending average; Value, Vpp, the
                                    // saves and the plot queue keep their previous contents.
                                    avgTempData[this.mMapDisplayName[i + 1]].Add(mRealDataList[i].CalcValue);
                                }
                            }
                        }

                        // The block is flushed once the time list holds mCacheCount points.
                        // AutoSave decides only whether a copy is queued; the buffers are cleared
                        // either way. Clearing avgTempData also discards values still pending from
                        // skipped calls.
                        if (this.T.Count() >= mCacheCount)
                        {
                            if (this.AutoSave)
                            {
                                // The snapshot copies T and each tempData list into arrays, so
                                // clearing the live buffers afterwards leaves the queued block
                                // intact.
                                AutoRealtimePlotData autoSvaeRealtimeData = new AutoRealtimePlotData();
                                autoSvaeRealtimeData.T = this.T.ToArray();
                                foreach (var keyValuePair in tempData)
                                {
                                    autoSvaeRealtimeData.Data[keyValuePair.Key] = keyValuePair.Value.ToArray();
                                }
                                this.mAutoSvaeRealtimeDataDataQueue.Enqueue(autoSvaeRealtimeData);
                            }
                            // Clearing T restarts the count toward the next flush.
                            this.T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                        }
                    }
                    else if (
                            SelectCommunicate == 2
                        )
                    {
                        // SelectCommunicate 2 uses the same package-count time base, thinning and
                        // flush as the CAN branch. It differs in naming each series "CH" plus the
                        // hardware channel number and in its unit.
                        if (mFirstPack)
                        {
                            mFirstPack = false;
                            mStartTime = t;
                            mLastPackNo = 0;
                            t = baseTime;
                        }
                        else
                        {
                            mLastPackNo++;
                            var addMilliseconds = mLastPackNo * mPackTime;
                            t = baseTime.AddMilliseconds(addMilliseconds);
                        }

                        // Refreshed from SkipInput here too. The default-protocol branch below
                        // reads mInputSkipInterval without refreshing it.
                        mInputSkipInterval = SkipInput;
                        bool add = true;
                        if (mInputSkipInterval > 1)
                        {
                            mInputSampleCounter = (mInputSampleCounter + 1) % mInputSkipInterval;
                            if (mInputSampleCounter != 0)
                            {
                                add = false;
                            }
                        }

                        if (add)
                        {
                            mRecevieCount++;
                            if (!mTestAdjZero)
                                T.Add(t);
                        }

                        // Buffers follow the list position i, while the series name follows
                        // G_ChannalIndexList[i]. Example: if entry 0 is channel 3, window 0 feeds
                        // series CH3.
                        for (int i = 0; i < sensorData.Count(); i++)
                        {
                            if (mVppMap[i].Count >= 200)
                                mVppMap[i].RemoveAt(0);
                            if (this.mCalcZeroMap[i].Count >= 200)
                                this.mCalcZeroMap[i].RemoveAt(0);

                            var sensorvalue = Convert.ToDouble(sensorData[i]);
                            if (mTestAdjZero)
                            {
                                mRealDataList[i].Offset = sensorvalue;
                            }
                            else
                            {
                                this.mCalcZeroMap[i].Add(sensorvalue);
                                mRealDataList[i].OringinValue = this.mCalcZeroMap[i].Average();
                                mRealDataList[i].CalcValue = sensorvalue - mRealDataList[i].Offset;

                                // The key string is rebuilt at each lookup, so a naming change has
                                // to be applied to every occurrence in this block at once.
                                if (!tempData.ContainsKey("CH" + G_ChannalIndexList[i].ToString()))
                                {
                                    tempData["CH" + G_ChannalIndexList[i].ToString()] = new List<double>();
                                    avgTempData["CH" + G_ChannalIndexList[i].ToString()] = new List<double>();
                                }
                                if (add)
                                {
                                    double avgValue = mRealDataList[i].CalcValue;
                                    if (avgTempData["CH" + G_ChannalIndexList[i].ToString()].Count > 0)
                                    {
                                        avgValue = avgTempData["CH" + G_ChannalIndexList[i].ToString()].Average();
                                        avgTempData["CH" + G_ChannalIndexList[i].ToString()].Clear();
                                    }
                                    mRealDataList[i].Value = avgValue;

                                    mVppMap[i].Add(mRealDataList[i].Value);
                                    mRealDataList[i].Vpp = mVppMap[i].Max() - mVppMap[i].Min();

                                    G_SaveData[G_ChannalIndexList[i]].Add(avgValue);
                                    tempData["CH" + G_ChannalIndexList[i].ToString()].Add(avgValue);

                                    RealtimeData realtimeData = new RealtimeData();
                                    realtimeData.Name = "CH" + G_ChannalIndexList[i].ToString();
                                    realtimeData.T = t;
                                    // Every point in this mode carries the fixed unit ENG, instead
                                    // of a unit looked up per display name.
                                    realtimeData.Unit = "ENG";
                                    realtimeData.Data = avgValue;

                                    mCalcDataQueue.Enqueue(realtimeData);
                                }
                                else
                                {
                                    avgTempData["CH" + G_ChannalIndexList[i].ToString()].Add(mRealDataList[i].CalcValue);
                                }
                            }
                        }

                        // Same flush rule and mCacheCount threshold as the CAN branch.
                        if (this.T.Count() >= mCacheCount)
                        {
                            if (this.AutoSave)
                            {
                                AutoRealtimePlotData autoSvaeRealtimeData = new AutoRealtimePlotData();
                                autoSvaeRealtimeData.T = this.T.ToArray();
                                foreach (var keyValuePair in tempData)
                                {
                                    autoSvaeRealtimeData.Data[keyValuePair.Key] = keyValuePair.Value.ToArray();
                                }
                                this.mAutoSvaeRealtimeDataDataQueue.Enqueue(autoSvaeRealtimeData);
                            }
                            this.T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                        }
                    }
                    else if (SelectProtocol == "Default" || (SelectCommunicate == 3 && SelectCanProtol == "Default") || (SelectCommunicate == 4 && SelectCanFDProtol == "Default"))
                    {
                        // Reached for the default protocol, for CAN (3) whose CAN protocol is
                        // Default, or for CAN FD (4) whose CAN FD protocol is Default. Each call
                        // carries PointPerPackage samples, and each sample gets its own time
                        // stamp, thinning step, channel processing and flush check.
                        if (mIsRealTime)
                        {
                            // The number of display channels. It is the read stride of the plain
                            // per-channel path below; the decoupling paths use pln instead.
                            int sensorNum = mRealDataList.Count;
                            for (int j = 0; j < PointPerPackage; j++)
                            {
                                #region 计算绘图时间

                                // On the first sample the device package number is stored twice:
                                // in mLastPackNo to detect wrap-around, and in mFirstPackNo as the
                                // zero of the time axis.
                                if (mFirstPack)
                                {
                                    mFirstPack = false;
                                    mStartTime = t;

                                    mLastPackNo = packageNo;
                                    mFirstPackNo = packageNo;

                                    // The first sample plots at baseTime; later samples are placed
                                    // by their package-number distance from it.
                                    t = baseTime;
                                }
                                else
                                {
                                    // Package numbers are 16-bit and wrap after 65535. A number
                                    // lower than the previous one counts as one wrap. Elapsed time
                                    // is (wraps × 65536 + packageNo − mFirstPackNo) × mPackTime.
                                    // Example: first number 65530 and mPackTime 2; after the wrap,
                                    // number 0 gives (65536 + 0 − 65530) × 2 = 12 ms.
                                    if(packageNo<mLastPackNo)
                                    {
                                        moverflowCount ++;
                                    }
                                    
                                    mLastPackNo = packageNo;
                                    // The cast makes the product double arithmetic, so many wraps
                                    // cannot overflow an integer. After a wrap, packageNo −
                                    // mFirstPackNo may be negative; the 65536 added per wrap
                                    // offsets it.
                                    var addMilliseconds = ((double)moverflowCount * 65536 + packageNo-mFirstPackNo)*mPackTime;
                                    t = baseTime.AddMilliseconds(addMilliseconds);
                                }

                                // Each sample in the package advances the number by one, with the
                                // same 65535-to-0 wrap, so the samples of one package get
                                // consecutive times. Example: package 100 with PointPerPackage 4
                                // gives samples numbered 100, 101, 102 and 103.
                                if (packageNo == 65535)
                                {
                                    packageNo = 0;
                                }
                                else
                                {
                                    packageNo += 1;
                                }
                                #endregion

                                // Thinning here runs per sample rather than per call, with the
                                // interval last stored in mInputSkipInterval.
                                bool add = true;
                                if (mInputSkipInterval > 1)
                                {
                                    mInputSampleCounter = (mInputSampleCounter + 1) % mInputSkipInterval;
                                    if (mInputSampleCounter != 0)
                                    {
                                        add = false;
                                    }
                                }

                                if (add)
                                {
                                    mRecevieCount++;
                                    if (!mTestAdjZero)
                                        T.Add(t);
                                }

                                // An empty payload has already advanced time and the thinning
                                // counter above, but produces no values.
                                if (sensorData.Count() > 0)       
                                {
                                    // pln is the number of values per sample, read sample by
                                    // sample: for sample j, channel i sits at index i + j × pln.
                                    // Example: 48 values with PointPerPackage 8 gives pln 6, so
                                    // sample 2, channel 1 is at index 13. Integer division drops
                                    // any leftover values.
                                    int pln = sensorData.Count() / PointPerPackage;
                                    //6通道解耦
                                    if (DecouplingSetting6CHViewModel.G_EnableDecouplingSetting6CH)
                                    {
                                        // The current sample's raw values are stored by hardware
                                        // channel name, so the sums below can address them as CH1
                                        // to CH6. If one of those keys is missing, the sum throws
                                        // and the outer catch ends the call.
                                        for (int i = 0; i < pln; i++)
                                        {
                                            mDecouplingSetting6CHRealValue["CH" + G_ChannalIndexList[i].ToString()] = Convert.ToDouble(sensorData[i + j * pln]);
                                        }

                                        // Computes 24 outputs in four groups of six: DA1–DA6,
                                        // DB1–DB6, DC1–DC6 and DD1–DD6, each a weighted sum of
                                        // CH1–CH6 using weights from
                                        // DecouplingSetting6CHViewModel.mDataMap. Output i uses
                                        // index i for mVppMap, mCalcZeroMap and G_SaveData but i −
                                        // 1 for mRealDataList. So mRealDataList needs 24 entries,
                                        // and the other three must accept index 24.
                                        for (int i = 1; i < 25; i++)
                                        {
                                            if (mVppMap[i].Count >= 200)
                                                mVppMap[i].RemoveAt(0);
                                            if (this.mCalcZeroMap[i].Count >= 200)
                                                this.mCalcZeroMap[i].RemoveAt(0);

                                            double sensorvalue = 0;
                                            if (i < 7)
                                            {
                                                // Row DA{i} of the matrix, with weight keys "DA" + i
                                                // + "CH" + n. Example: for i = 2 the sum is CH1 ×
                                                // DA2CH1 + … + CH6 × DA2CH6.
                                                sensorvalue = mDecouplingSetting6CHRealValue["CH" + 1] * DecouplingSetting6CHViewModel.mDataMap["DA" + i.ToString() + "CH1"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 2] * DecouplingSetting6CHViewModel.mDataMap["DA" + i.ToString() + "CH2"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 3] * DecouplingSetting6CHViewModel.mDataMap["DA" + i.ToString() + "CH3"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 4] * DecouplingSetting6CHViewModel.mDataMap["DA" + i.ToString() + "CH4"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 5] * DecouplingSetting6CHViewModel.mDataMap["DA" + i.ToString() + "CH5"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 6] * DecouplingSetting6CHViewModel.mDataMap["DA" + i.ToString() + "CH6"];

                                                if (mTestAdjZero)
                                                {
                                                    // The offset is taken on the decoupled output, so
                                                    // zeroing subtracts the combined value rather than
                                                    // each raw channel.
                                                    mRealDataList[i - 1].Offset = sensorvalue;
                                                }
                                                else
                                                {
                                                    this.mCalcZeroMap[i].Add(sensorvalue);
                                                    mRealDataList[i - 1].OringinValue = this.mCalcZeroMap[i].Average();
                                                    mRealDataList[i - 1].CalcValue = sensorvalue - mRealDataList[i - 1].Offset;

                                                    // Series keys are output names such as DA3, so saved
                                                    // blocks and plot entries carry decoupled names
                                                    // instead of channel names.
                                                    if (!tempData.ContainsKey("DA" + i.ToString()))
                                                    {
                                                        tempData["DA" + i.ToString()] = new List<double>();
                                                        avgTempData["DA" + i.ToString()] = new List<double>();
                                                    }

                                                    if (add)
                                                    {
                                                        double avgValue = mRealDataList[i - 1].CalcValue;
                                                        if (avgTempData["DA" + i.ToString()].Count > 0)
                                                        {
                                                            avgValue = avgTempData["DA" + i.ToString()].Average();
                                                            avgTempData["DA" + i.ToString()].Clear();
                                                        }
                                                        mRealDataList[i - 1].Value = avgValue;

                                                        mVppMap[i].Add(mRealDataList[i - 1].Value);
                                                        mRealDataList[i - 1].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                        // Saved under the output number i directly, not
                                                        // through G_ChannalIndexList.
                                                        G_SaveData[i].Add(avgValue);
                                                        tempData["DA" + i.ToString()].Add(avgValue);

                                                        RealtimeData realtimeData = new RealtimeData();
                                                        realtimeData.Name = "DA" + i.ToString();
                                                        realtimeData.T = t;
                                                        // All decoupled outputs share the user-selected unit
                                                        // in SelectUnit.
                                                        realtimeData.Unit = SelectUnit;
                                                        realtimeData.Data = avgValue;

                                                        mCalcDataQueue.Enqueue(realtimeData);
                                                    }
                                                    else
                                                    {
                                                        avgTempData["DA" + i.ToString()].Add(mRealDataList[i - 1].CalcValue);
                                                    }
                                                }
                                            }
                                            else if (i < 13)
                                            {
                                                // Group B covers i from 7 to 12, which map to
                                                // DB1–DB6 by subtracting 6. Example: i = 9 reads
                                                // weights DB3CH1 to DB3CH6 and fills
                                                // mRealDataList[8].
                                                sensorvalue = mDecouplingSetting6CHRealValue["CH" + 1] * DecouplingSetting6CHViewModel.mDataMap["DB" + (i - 6).ToString() + "CH1"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 2] * DecouplingSetting6CHViewModel.mDataMap["DB" + (i - 6).ToString() + "CH2"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 3] * DecouplingSetting6CHViewModel.mDataMap["DB" + (i - 6).ToString() + "CH3"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 4] * DecouplingSetting6CHViewModel.mDataMap["DB" + (i - 6).ToString() + "CH4"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 5] * DecouplingSetting6CHViewModel.mDataMap["DB" + (i - 6).ToString() + "CH5"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 6] * DecouplingSetting6CHViewModel.mDataMap["DB" + (i - 6).ToString() + "CH6"];
                                                if (mTestAdjZero)
                                                {
                                                    mRealDataList[i - 1].Offset = sensorvalue;
                                                }
                                                else
                                                {
                                                    this.mCalcZeroMap[i].Add(sensorvalue);
                                                    mRealDataList[i - 1].OringinValue = this.mCalcZeroMap[i].Average();
                                                    mRealDataList[i - 1].CalcValue = sensorvalue - mRealDataList[i - 1].Offset;


                                                    if (!tempData.ContainsKey("DB" + (i - 6).ToString()))
                                                    {
                                                        tempData["DB" + (i - 6).ToString()] = new List<double>();
                                                        avgTempData["DB" + (i - 6).ToString()] = new List<double>();
                                                    }

                                                    if (add)
                                                    {
                                                        double avgValue = mRealDataList[i - 1].CalcValue;
                                                        if (avgTempData["DB" + (i - 6).ToString()].Count > 0)
                                                        {
                                                            avgValue = avgTempData["DB" + (i - 6).ToString()].Average();
                                                            avgTempData["DB" + (i - 6).ToString()].Clear();
                                                        }
                                                        mRealDataList[i - 1].Value = avgValue;

                                                        mVppMap[i].Add(mRealDataList[i - 1].Value);
                                                        mRealDataList[i - 1].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                        G_SaveData[i].Add(avgValue);
                                                        tempData["DB" + (i - 6).ToString()].Add(avgValue);

                                                        RealtimeData realtimeData = new RealtimeData();
                                                        realtimeData.Name = "DB" + (i - 6).ToString();
                                                        realtimeData.T = t;
                                                        realtimeData.Unit = SelectUnit;
                                                        realtimeData.Data = avgValue;

                                                        mCalcDataQueue.Enqueue(realtimeData);
                                                    }
                                                    else
                                                    {
                                                        avgTempData["DB" + (i - 6).ToString()].Add(mRealDataList[i - 1].CalcValue);
                                                    }
                                                }
                                            }
                                            else if (i < 19)
                                            {
                                                // Group C covers i from 13 to 18, which map to
                                                // DC1–DC6 by subtracting 12.
                                                sensorvalue = mDecouplingSetting6CHRealValue["CH" + 1] * DecouplingSetting6CHViewModel.mDataMap["DC" + (i - 12).ToString() + "CH1"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 2] * DecouplingSetting6CHViewModel.mDataMap["DC" + (i - 12).ToString() + "CH2"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 3] * DecouplingSetting6CHViewModel.mDataMap["DC" + (i - 12).ToString() + "CH3"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 4] * DecouplingSetting6CHViewModel.mDataMap["DC" + (i - 12).ToString() + "CH4"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 5] * DecouplingSetting6CHViewModel.mDataMap["DC" + (i - 12).ToString() + "CH5"]
                                                            + mDecouplingSetting6CHRealValue["CH" + 6] * DecouplingSetting6CHViewModel.mDataMap["DC" + (i - 12).ToString() + "CH6"];
                                                if (mTestAdjZero)
                                                {
                                                    mRealDataList[i - 1].Offset = sensorvalue;
                                                }
                                                else
                                                {
                                                    this.mCalcZeroMap[i].Add(sensorvalue);
                                                    mRealDataList[i - 1].OringinValue = this.mCalcZeroMap[i].Average();
                                                    mRealDataList[i - 1].CalcValue = sensorvalue - mRealDataList[i - 1].Offset;

                                                    if (!tempData.ContainsKey("DC" + (i - 12).ToString()))
                                                    {
                                                        tempData["DC" + (i - 12).ToString()] = new List<double>();
                                                        avgTempData["DC" + (i - 12).ToString()] = new List<double>();
                                                    }

                                                    if (add)
                                                    {
                                                        double avgValue = mRealDataList[i - 1].CalcValue;
                                                        if (avgTempData["DC" + (i - 12).ToString()].Count > 0)
                                                        {
                                                            avgValue = avgTempData["DC" + (i - 12).ToString()].Average();
                                                            avgTempData["DC" + (i - 12).ToString()].Clear();
                                                        }
                                                        mRealDataList[i - 1].Value = avgValue;

                                                        mVppMap[i].Add(mRealDataList[i - 1].Value);
                                                        mRealDataList[i - 1].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                        G_SaveData[i].Add(avgValue);
                                                        tempData["DC" + (i - 12).ToString()].Add(avgValue);

                                                        RealtimeData realtimeData = new RealtimeData();
                                                        realtimeData.Name = "DC" + (i - 12).ToString();
                                                        realtimeData.T = t;
                                                        realtimeData.Unit = SelectUnit;
                                                        realtimeData.Data = avgValue;

                                                        mCalcDataQueue.Enqueue(realtimeData);
                                                    }
                                                    else
                                                    {
                                                        avgTempData["DC" + (i - 12).ToString()].Add(mRealDataList[i - 1].CalcValue);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Group D covers i from 19 to 24, which map to
                                                // DD1–DD6 by subtracting 18. Example: i = 24 gives
                                                // DD6, stored in mRealDataList[23].
                                                sensorvalue = mDecouplingSetting6CHRealValue["CH" + 1] * DecouplingSetting6CHViewModel.mDataMap["DD" + (i - 18).ToString() + "CH1"]
                                                                    + mDecouplingSetting6CHRealValue["CH" + 2] * DecouplingSetting6CHViewModel.mDataMap["DD" + (i - 18).ToString() + "CH2"]
                                                                    + mDecouplingSetting6CHRealValue["CH" + 3] * DecouplingSetting6CHViewModel.mDataMap["DD" + (i - 18).ToString() + "CH3"]
                                                                    + mDecouplingSetting6CHRealValue["CH" + 4] * DecouplingSetting6CHViewModel.mDataMap["DD" + (i - 18).ToString() + "CH4"]
                                                                    + mDecouplingSetting6CHRealValue["CH" + 5] * DecouplingSetting6CHViewModel.mDataMap["DD" + (i - 18).ToString() + "CH5"]
                                                                    + mDecouplingSetting6CHRealValue["CH" + 6] * DecouplingSetting6CHViewModel.mDataMap["DD" + (i - 18).ToString() + "CH6"];
                                                if (mTestAdjZero)
                                                {
                                                    mRealDataList[i - 1].Offset = sensorvalue;
                                                }
                                                else
                                                {
                                                    this.mCalcZeroMap[i].Add(sensorvalue);
                                                    mRealDataList[i - 1].OringinValue = this.mCalcZeroMap[i].Average();
                                                    mRealDataList[i - 1].CalcValue = sensorvalue - mRealDataList[i - 1].Offset;


                                                    if (!tempData.ContainsKey("DD" + (i - 18).ToString()))
                                                    {
                                                        tempData["DD" + (i - 18).ToString()] = new List<double>();
                                                        avgTempData["DD" + (i - 18).ToString()] = new List<double>();
                                                    }
                                                    if (add)
                                                    {
                                                        double avgValue = mRealDataList[i - 1].CalcValue;
                                                        if (avgTempData["DD" + (i - 18).ToString()].Count > 0)
                                                        {
                                                            avgValue = avgTempData["DD" + (i - 18).ToString()].Average();
                                                            avgTempData["DD" + (i - 18).ToString()].Clear();
                                                        }
                                                        mRealDataList[i - 1].Value = avgValue;

                                                        mVppMap[i].Add(mRealDataList[i - 1].Value);
                                                        mRealDataList[i - 1].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                        G_SaveData[i].Add(avgValue);
                                                        tempData["DD" + (i - 18).ToString()].Add(avgValue);

                                                        RealtimeData realtimeData = new RealtimeData();
                                                        realtimeData.Name = "DD" + (i - 18).ToString();
                                                        realtimeData.T = t;
                                                        realtimeData.Unit = SelectUnit;
                                                        realtimeData.Data = avgValue;

                                                        mCalcDataQueue.Enqueue(realtimeData);
                                                    }
                                                    else
                                                    {
                                                        avgTempData["DD" + (i - 18).ToString()].Add(mRealDataList[i - 1].CalcValue);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    //12通道解耦
                                    else if (DecouplingSetting12CHViewModel.G_EnableDecouplingSetting12CH)
                                    {
                                        // Same unpacking as the 6-channel path, keyed by hardware
                                        // channel name, but the sums below read CH1 to CH12.
                                        for (int i = 0; i < pln; i++)
                                        {
                                            mDecouplingSetting12CHRealValue["CH" + G_ChannalIndexList[i].ToString()] = Convert.ToDouble(sensorData[i + j * pln]);
                                        }

                                        // Computes 18 outputs. For i from 1 to 12 the raw channel
                                        // CH{i} passes through unchanged; i from 13 to 18 gives
                                        // DP1–DP6, each a weighted sum of all twelve channels.
                                        // Each output has its own try, so a missing channel or
                                        // weight skips only that output and the loop continues.
                                        for (int i = 1; i < 19; i++)
                                        {
                                            try
                                            {
                                                if (mVppMap[i].Count >= 200)
                                                    mVppMap[i].RemoveAt(0);
                                                if (this.mCalcZeroMap[i].Count >= 200)
                                                    this.mCalcZeroMap[i].RemoveAt(0);

                                                double sensorvalue = 0;
                                                if (i < 13)
                                                {
                                                    // Pass-through channels still get the offset,
                                                    // thinning, Vpp and saving steps, and are named
                                                    // CH{i} by position rather than through
                                                    // G_ChannalIndexList.
                                                    sensorvalue = mDecouplingSetting12CHRealValue["CH" + i.ToString()];
                                                    if (mTestAdjZero)
                                                    {
                                                        mRealDataList[i - 1].Offset = sensorvalue;
                                                    }
                                                    else
                                                    {
                                                        this.mCalcZeroMap[i].Add(sensorvalue);
                                                        mRealDataList[i - 1].OringinValue = this.mCalcZeroMap[i].Average();
                                                        mRealDataList[i - 1].CalcValue = sensorvalue - mRealDataList[i - 1].Offset;

                                                        if (!tempData.ContainsKey("CH" + i.ToString()))
                                                        {
                                                            tempData["CH" + i.ToString()] = new List<double>();
                                                            avgTempData["CH" + i.ToString()] = new List<double>();
                                                        }

                                                        if (add)
                                                        {
                                                            double avgValue = mRealDataList[i - 1].CalcValue;
                                                            if (avgTempData["CH" + i.ToString()].Count > 0)
                                                            {
                                                                avgValue = avgTempData["CH" + i.ToString()].Average();
                                                                avgTempData["CH" + i.ToString()].Clear();
                                                            }
                                                            mRealDataList[i - 1].Value = avgValue;

                                                            mVppMap[i].Add(mRealDataList[i - 1].Value);
                                                            mRealDataList[i - 1].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                            G_SaveData[i].Add(avgValue);
                                                            tempData["CH" + i.ToString()].Add(avgValue);

                                                            RealtimeData realtimeData = new RealtimeData();
                                                            realtimeData.Name = "CH" + i.ToString();
                                                            realtimeData.T = t;
                                                            realtimeData.Unit = SelectUnit;
                                                            realtimeData.Data = avgValue;

                                                            mCalcDataQueue.Enqueue(realtimeData);
                                                        }
                                                        else
                                                        {
                                                            avgTempData["CH" + i.ToString()].Add(mRealDataList[i - 1].CalcValue);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Row DP{i − 12}. Example: i = 13 uses weights
                                                    // DP1CH1 to DP1CH12.
                                                    sensorvalue = mDecouplingSetting12CHRealValue["CH1"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH1"]
                                                                + mDecouplingSetting12CHRealValue["CH2"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH2"]
                                                                + mDecouplingSetting12CHRealValue["CH3"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH3"]
                                                                + mDecouplingSetting12CHRealValue["CH4"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH4"]
                                                                + mDecouplingSetting12CHRealValue["CH5"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH5"]
                                                                + mDecouplingSetting12CHRealValue["CH6"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH6"]
                                                                + mDecouplingSetting12CHRealValue["CH7"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH7"]
                                                                + mDecouplingSetting12CHRealValue["CH8"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH8"]
                                                                + mDecouplingSetting12CHRealValue["CH9"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH9"]
                                                                + mDecouplingSetting12CHRealValue["CH10"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH10"]
                                                                + mDecouplingSetting12CHRealValue["CH11"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH11"]
                                                                + mDecouplingSetting12CHRealValue["CH12"] * DecouplingSetting12CHViewModel.mDataMap["DP" + (i - 12).ToString() + "CH12"];
                                                    if (mTestAdjZero)
                                                    {
                                                        mRealDataList[i - 1].Offset = sensorvalue;
                                                    }
                                                    else
                                                    {
                                                        this.mCalcZeroMap[i].Add(sensorvalue);
                                                        mRealDataList[i - 1].OringinValue = this.mCalcZeroMap[i].Average();
                                                        mRealDataList[i - 1].CalcValue = sensorvalue - mRealDataList[i - 1].Offset;


                                                        if (!tempData.ContainsKey("DP" + (i - 12).ToString()))
                                                        {
                                                            tempData["DP" + (i - 12).ToString()] = new List<double>();
                                                            avgTempData["DP" + (i - 12).ToString()] = new List<double>();
                                                        }

                                                        if (add)
                                                        {
                                                            double avgValue = mRealDataList[i - 1].CalcValue;
                                                            if (avgTempData["DP" + (i - 12).ToString()].Count > 0)
                                                            {
                                                                avgValue = avgTempData["DP" + (i - 12).ToString()].Average();
                                                                avgTempData["DP" + (i - 12).ToString()].Clear();
                                                            }
                                                            mRealDataList[i - 1].Value = avgValue;

                                                            mVppMap[i].Add(mRealDataList[i - 1].Value);
                                                            mRealDataList[i - 1].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                            G_SaveData[i].Add(avgValue);
                                                            tempData["DP" + (i - 12).ToString()].Add(avgValue);

                                                            RealtimeData realtimeData = new RealtimeData();
                                                            realtimeData.Name = "DP" + (i - 12).ToString();
                                                            realtimeData.T = t;
                                                            realtimeData.Unit = SelectUnit;
                                                            realtimeData.Data = avgValue;

                                                            mCalcDataQueue.Enqueue(realtimeData);
                                                        }
                                                        else
                                                        {
                                                            avgTempData["DP" + (i - 12).ToString()].Add(mRealDataList[i - 1].CalcValue);
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // The error is only written to the console; the
                                                // output keeps its previous Value and Vpp.
                                                Console.Write(ex.Message);
                                            }
                                        }
                                    }

                                    else
                                    {
                                        // Without decoupling, the pln values of sample j are
                                        // handled as channels in list order, with the same offset,
                                        // thinning and save steps as the other modes.
                                        for (int i = 0; i < pln; i++)
                                        {
                                            if (mVppMap[i].Count >= 200)
                                                mVppMap[i].RemoveAt(0);
                                            if (this.mCalcZeroMap[i].Count >= 200)
                                                this.mCalcZeroMap[i].RemoveAt(0);

                                            // The read index uses sensorNum as its stride, so it
                                            // lines up with the pln layout when the number of
                                            // display channels equals the number of values per
                                            // sample.
                                            var sensorvalue = Convert.ToDouble(sensorData[i + j * sensorNum]);
                                            if (mTestAdjZero)
                                            {
                                                mRealDataList[i].Offset = sensorvalue;
                                            }
                                            else
                                            {
                                                this.mCalcZeroMap[i].Add(sensorvalue);
                                                mRealDataList[i].OringinValue = this.mCalcZeroMap[i].Average();
                                                mRealDataList[i].CalcValue = sensorvalue - mRealDataList[i].Offset;


                                                if (!tempData.ContainsKey("CH" + G_ChannalIndexList[i].ToString()))
                                                {
                                                    tempData["CH" + G_ChannalIndexList[i].ToString()] = new List<double>();
                                                    avgTempData["CH" + G_ChannalIndexList[i].ToString()] = new List<double>();
                                                }
                                                if (add)
                                                {
                                                    double avgValue = mRealDataList[i].CalcValue;
                                                    if (avgTempData["CH" + G_ChannalIndexList[i].ToString()].Count > 0)
                                                    {
                                                        avgValue = avgTempData["CH" + G_ChannalIndexList[i].ToString()].Average();
                                                        avgTempData["CH" + G_ChannalIndexList[i].ToString()].Clear();
                                                    }
                                                    mRealDataList[i].Value = avgValue;

                                                    mVppMap[i].Add(mRealDataList[i].Value);
                                                    mRealDataList[i].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                                    // Saved under the hardware channel number, matching
                                                    // the CH series name used for tempData and the plot.
                                                    G_SaveData[G_ChannalIndexList[i]].Add(avgValue);
                                                    tempData["CH" + G_ChannalIndexList[i].ToString()].Add(avgValue);

                                                    RealtimeData realtimeData = new RealtimeData();
                                                    realtimeData.Name = "CH" + G_ChannalIndexList[i].ToString();
                                                    realtimeData.T = t;
                                                    realtimeData.Unit = SelectUnit;
                                                    realtimeData.Data = avgValue;

                                                    mCalcDataQueue.Enqueue(realtimeData);
                                                }
                                                else
                                                {
                                                    avgTempData["CH" + G_ChannalIndexList[i].ToString()].Add(mRealDataList[i].CalcValue);
                                                }
                                            }
                                        }
                                    }

                                }

                                // Checked after every sample against mPanckCount instead of
                                // mCacheCount, so a flush can happen partway through a package.
                                // The remaining samples of that package then start a fresh block.
                                if (this.T.Count() >= mPanckCount)
                                {
                                    if (this.AutoSave)
                                    {
                                        AutoRealtimePlotData autoSvaeRealtimeData = new AutoRealtimePlotData();
                                        autoSvaeRealtimeData.T = this.T.ToArray();
                                        foreach (var keyValuePair in tempData)
                                        {
                                            autoSvaeRealtimeData.Data[keyValuePair.Key] = keyValuePair.Value.ToArray();
                                        }
                                        // Each queued snapshot holds exactly the points gathered
                                        // since the previous flush.
                                        this.mAutoSvaeRealtimeDataDataQueue.Enqueue(autoSvaeRealtimeData);
                                    }
                                    this.T.Clear();
                                    tempData.Clear();
                                    avgTempData.Clear();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Covers every remaining protocol. With IsSet485SampRate the time base is
                        // synthetic; otherwise the device time is kept and only shifted so that
                        // the first package lands on baseTime.
                        if (IsSet485SampRate)
                        {
                            if (mFirstPack)
                            {
                                mFirstPack = false;
                                mStartTime = t;
                                mLastPackNo = 0;
                                // RS485_ACK measures from the local clock, so its start is
                                // DateTime.Now rather than the passed time.
                                if (SelectProtocol == @"RS485_ACK")
                                {
                                    mStartTime =DateTime.Now;
                                }
                                t = baseTime;
                            }
                            else
                            {
                                // For RS485_ACK, time is the wall-clock time since the first
                                // package. Example: a reply 250 ms after the first plots at
                                // baseTime + 250 ms. Other protocols use the package count times
                                // mPackTime.
                                if (SelectProtocol == @"RS485_ACK")
                                {
                                    var endTime = DateTime.Now;
                                    t = baseTime.AddMilliseconds((endTime - mStartTime).TotalMilliseconds);
                                }
                                else
                                {
                                    mLastPackNo++;
                                    var addMilliseconds = mLastPackNo * mPackTime;
                                    t = baseTime.AddMilliseconds(addMilliseconds);
                                }
                            }

                        }
                        else
                        {
                            // Without a fixed rate, each point keeps its real spacing: t becomes
                            // baseTime plus its distance from the first package's time. Example:
                            // two packages 50 ms apart plot at baseTime and baseTime + 50 ms.
                            if (mFirstPack)
                            {
                                mFirstPack = false;
                                mStartTime = t;
                            }

                            var tminust = t - mStartTime;
                            t = baseTime + tminust;
                        }

                        mInputSkipInterval = SkipInput;
                        bool add = true;
                        if (mInputSkipInterval > 1)
                        {
                            mInputSampleCounter = (mInputSampleCounter + 1) % mInputSkipInterval;
                            if (mInputSampleCounter != 0)
                            {
                                add = false;
                            }
                        }

                        // As in the other branches, a zeroing call adds no time point, so T grows
                        // only on calls that also add values to tempData.
                        if (add)
                        {
                            mRecevieCount++;
                            if (!mTestAdjZero)
                                T.Add(t);
                        }

                        // RS485_Stream and RS485_ACK put every value into the single series MZ
                        // with the unit Nm.
                        if (SelectProtocol == "RS485_Stream" || SelectProtocol == "RS485_ACK")
                        {
                            for (int i = 0; i < sensorData.Count(); i++)
                            {
                                if (mVppMap[i].Count >= 200)
                                    mVppMap[i].RemoveAt(0);
                                if (this.mCalcZeroMap[i].Count >= 200)
                                    this.mCalcZeroMap[i].RemoveAt(0);

                                var sensorvalue = Convert.ToDouble(sensorData[i]);
                                if (mTestAdjZero)
                                {
                                    mRealDataList[i].Offset = sensorvalue;
                                }
                                else
                                {
                                    this.mCalcZeroMap[i].Add(sensorvalue);
                                    mRealDataList[i].CalcValue = sensorvalue - mRealDataList[i].Offset;
                                    mRealDataList[i].OringinValue = this.mCalcZeroMap[i].Average();

                                    if (!tempData.ContainsKey("MZ"))
                                    {
                                        tempData["MZ"] = new List<double>();
                                        avgTempData["MZ"] = new List<double>();
                                    }
                                    if (add)
                                    {
                                        double avgValue = mRealDataList[i].CalcValue;
                                        if (avgTempData["MZ"].Count > 0)
                                        {
                                            avgValue = avgTempData["MZ"].Average();
                                            avgTempData["MZ"].Clear();
                                        }
                                        mRealDataList[i].Value = avgValue;

                                        mVppMap[i].Add(mRealDataList[i].Value);
                                        mRealDataList[i].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                        // G_SaveData still stores each value under its hardware
                                        // channel number, even though the plot series name is
                                        // shared.
                                        G_SaveData[G_ChannalIndexList[i]].Add(avgValue);
                                        tempData["MZ"].Add(avgValue);

                                        RealtimeData realtimeData = new RealtimeData();
                                        realtimeData.Name = "MZ";
                                        realtimeData.T = t;
                                        realtimeData.Unit = "Nm";
                                        realtimeData.Data = avgValue;

                                        mCalcDataQueue.Enqueue(realtimeData);
                                    }
                                    else
                                    {
                                        avgTempData["MZ"].Add(mRealDataList[i].CalcValue);
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int i = 0; i < sensorData.Count(); i++)
                            {
                                if (mVppMap[i].Count >= 200)
                                    mVppMap[i].RemoveAt(0);
                                if (this.mCalcZeroMap[i].Count >= 200)
                                    this.mCalcZeroMap[i].RemoveAt(0);

                                var sensorvalue = Convert.ToDouble(sensorData[i]);

                                // For RS485_A6, RS485_A10 and RS485_A11, the raw reading is
                                // divided by the per-channel factor in
                                // Config485ViewModel.G_485Multiple, looked up by display name,
                                // before zeroing. Example: raw 1200 with factor 100 gives 12. A
                                // missing name throws, and the outer catch ends the call.
                                if (SelectProtocol == "RS485_A6" || SelectProtocol == "RS485_A10" || SelectProtocol == "RS485_A11")
                                {
                                    sensorvalue /= Config485ViewModel.G_485Multiple[this.mMapDisplayName[i + 1]];
                                }
                                if (mTestAdjZero)
                                {
                                    mRealDataList[i].Offset = sensorvalue;
                                }
                                else
                                {
                                    this.mCalcZeroMap[i].Add(sensorvalue);
                                    mRealDataList[i].CalcValue = sensorvalue - mRealDataList[i].Offset;
                                    mRealDataList[i].OringinValue = this.mCalcZeroMap[i].Average();

                                    // Other protocols name series and units through the 1-based
                                    // display maps, as the CAN branch does.
                                    if (!tempData.ContainsKey(this.mMapDisplayName[i + 1]))
                                    {
                                        tempData[this.mMapDisplayName[i + 1]] = new List<double>();
                                        avgTempData[this.mMapDisplayName[i + 1]] = new List<double>();
                                    }
                                    if (add)
                                    {
                                        double avgValue = mRealDataList[i].CalcValue;
                                        if (avgTempData[this.mMapDisplayName[i + 1]].Count > 0)
                                        {
                                            avgValue = avgTempData[this.mMapDisplayName[i + 1]].Average();
                                            avgTempData[this.mMapDisplayName[i + 1]].Clear();
                                        }
                                        mRealDataList[i].Value = avgValue;

                                        mVppMap[i].Add(mRealDataList[i].Value);
                                        mRealDataList[i].Vpp = mVppMap[i].Max() - mVppMap[i].Min();
                                        G_SaveData[G_ChannalIndexList[i]].Add(avgValue);
                                        tempData[this.mMapDisplayName[i + 1]].Add(avgValue);

                                        RealtimeData realtimeData = new RealtimeData();
                                        realtimeData.Name = this.mMapDisplayName[i + 1];
                                        realtimeData.T = t;
                                        realtimeData.Unit = this.mMapDisplayUnit[this.mMapDisplayName[i + 1]];
                                        realtimeData.Data = avgValue;

                                        mCalcDataQueue.Enqueue(realtimeData);
                                    }
                                    else
                                    {
                                        avgTempData[this.mMapDisplayName[i + 1]].Add(mRealDataList[i].CalcValue);
                                    }
                                }
                            }
                        }

                        // Flushed at mCacheCount, as in the per-call branches.
                        if (this.T.Count() >= mCacheCount)
                        {
                            if (this.AutoSave)
                            {
                                AutoRealtimePlotData autoSvaeRealtimeData = new AutoRealtimePlotData();
                                autoSvaeRealtimeData.T = this.T.ToArray();
                                foreach (var keyValuePair in tempData)
                                {
                                    autoSvaeRealtimeData.Data[keyValuePair.Key] = keyValuePair.Value.ToArray();
                                }
                                this.mAutoSvaeRealtimeDataDataQueue.Enqueue(autoSvaeRealtimeData);
                            }
                            this.T.Clear();
                            tempData.Clear();
                            avgTempData.Clear();
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.Write(e.Message);
                }
            }
            // Cleared whether or not real-time processing ran, so a zeroing request lasts one call
            // only. If acquisition is off, it is dropped without setting any offset.
            mTestAdjZero = false;
            return true;
        }
}
