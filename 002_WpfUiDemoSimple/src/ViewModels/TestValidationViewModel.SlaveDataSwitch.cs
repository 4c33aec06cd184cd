/*
 * Loads the saved results of one slave from a folder tree under the application base directory
 * into the view model's lists, images and increase-weight map, and runs automatic tests across
 * several slaves. SwitchData clears and refills every result section from CSV, BMP and text files
 * under Test\<record id>\Multiple\<slave>. UpdateIncreaseWeightIndexUI and
 * UpdateTemperatureIndexUI then copy one loaded entry, or one temperature subfolder, into bound
 * properties and a DataTable. StartMultiSerialPortTest creates a queue for each DAS module, starts
 * real-time acquisition and one worker thread per module, and OnSensorDataReceivedNew fills those
 * queues until Timer_Elapsed or StopMultipleTest ends the run. A standard-deviation spike detector
 * works on plain lists of numbers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Threading.Channels;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Google.Protobuf.WellKnownTypes;
using pelmeNex;

namespace Wpf.Ui.Demo.Simple.ViewModels;

public partial class TestValidationViewModel : INotifyPropertyChanged
{
    #region ----------------切换信息---------------
    /// <summary>
    /// Rebuilds every result section for SelectSlaveData in a fixed order: communication, noise,
    /// zero, keep-loading, temperature, screenshots, direction flags and increase-weight. Each
    /// section is cleared first, so a missing file leaves that section empty, or its image null,
    /// instead of showing the previous slave's data.
    /// </summary>
    public void SwitchData()
    {
        string rootDir = AppDomain.CurrentDomain.BaseDirectory;
        string testDir = "Test\\";
        // Paths are joined by string concatenation. For example, base "C:\App\", record Id 5 and
        // slave "COM3" give C:\App\Test\5\Multiple\COM3.
        string multiplePath = rootDir + testDir + SelectTestRecordModel.Id + "\\" + "Multiple" + "\\" + SelectSlaveData;
        mCommunicateList.Clear();
        string communicateResultPath = multiplePath + @"\" + "communicateResult.csv";
        if (File.Exists(communicateResultPath))
        {
            string str = File.ReadAllText(communicateResultPath);
            if (!string.IsNullOrEmpty(str))
            {
                // communicateResult.csv holds ';'-separated "name,result" records. For example,
                // "A,1;B,0" adds A with result 1 and B with result 0. This block is outside the
                // try below, so a record with no second field, or a non-integer result, throws out
                // of SwitchData.
                string[] dataArray = str.Split(';', StringSplitOptions.RemoveEmptyEntries);
                foreach (string str1 in dataArray)
                {
                    string[] items = str1.Split(',', StringSplitOptions.RemoveEmptyEntries);
                    NameValueModel nvm = new NameValueModel();
                    nvm.Name = items[0].Trim();
                    nvm.CommunicateResult = Convert.ToInt32(items[1].Trim());
                    mCommunicateList.Add(nvm);
                }
            }
        }
        // Only the Communication folder scan is guarded. An exception is logged, and any entries
        // already added remain in mCommunicateList.
        try
        {
            string path = multiplePath + "\\Communication";
            if (Directory.Exists(path))
            {
                string[] fileArray = Directory.GetFiles(path, "*.csv", SearchOption.TopDirectoryOnly);
                if (fileArray.Length > 0)
                {
                    foreach (string str1 in fileArray)
                    {
                        string str = Path.GetFileNameWithoutExtension(str1);
                        NameValueModel nvm = new NameValueModel();
                        nvm.Name = str;
                        // Every CSV in Communication gets the same result: 0 when an AutoSave
                        // subfolder exists, otherwise 2. These entries are appended after those
                        // from communicateResult.csv, so one name can appear twice.
                        if (Directory.Exists(path + "\\AutoSave"))
                        {
                            nvm.CommunicateResult = 0;
                        }
                        else
                        {
                            nvm.CommunicateResult = 2;
                        }
                        mCommunicateList.Add(nvm);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            mLogManager.WriteInfor("error:" + ex.Message);
        }

        mNoiseDataModelList.Clear();
        string noisePath = multiplePath + "\\Noise" + "\\noise.csv";
        if (File.Exists(noisePath))
        {
            // The first line is treated as a header and skipped. Each later row needs at least
            // three non-empty fields: name, peak-to-peak and RMS, all kept as strings.
            // RemoveEmptyEntries shifts later fields left, so "a,,2,3" is read as name a,
            // peak-to-peak 2, RMS 3.
            string[] tmpArray = File.ReadAllLines(noisePath);
            if (tmpArray.Length > 1)
            {
                for (int i = 1; i < tmpArray.Length; i++)
                {
                    string[] items = tmpArray[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length > 2)
                    {
                        {
                            CalcDataModel calcDataModel = new CalcDataModel();
                            calcDataModel.Name = items[0].Trim();
                            calcDataModel.PeakToPeak = items[1].Trim();
                            calcDataModel.Rms = items[2].Trim();
                            mNoiseDataModelList.Add(calcDataModel);
                        }
                    }
                }
            }
        }
        // The image is reset before loading, so a missing Noise.bmp clears the old picture.
        this.ImageSourceNoise = null;
        string imagePath = multiplePath + "\\Noise" + "\\Noise.bmp";
        if (File.Exists(imagePath))
        {
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(imagePath, UriKind.Absolute);
            // OnLoad makes the bitmap read the whole file during EndInit. The image is then
            // complete once assigned, and the file is not held open afterwards.
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.EndInit();
            this.ImageSourceNoise = src;
        }

        mZeroValueList.Clear();
        string zeroPath = multiplePath + "\\Zero" + "\\zero.csv";
        if (File.Exists(zeroPath))
        {
            // zero.csv uses four columns after the header: name, average, standard deviation and
            // peak-to-peak. Rows with fewer than four non-empty fields are skipped.
            string[] tmpArray = File.ReadAllLines(zeroPath);
            if (tmpArray.Length > 1)
            {
                for (int i = 1; i < tmpArray.Length; i++)
                {
                    string[] items = tmpArray[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length > 3)
                    {
                        {
                            CalcDataModel calcDataModel = new CalcDataModel();
                            calcDataModel.Name = items[0].Trim();
                            calcDataModel.AverageValue = items[1].Trim();
                            calcDataModel.StandardDeviation = items[2].Trim();
                            calcDataModel.PeakToPeak = items[3].Trim();
                            mZeroValueList.Add(calcDataModel);
                        }
                    }
                }
            }
        }
        this.ImageSourceZeroValue = null;
        imagePath = multiplePath + "\\Zero" + "\\Zero.bmp";
        if (File.Exists(imagePath))
        {
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(imagePath, UriKind.Absolute);
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.EndInit();
            this.ImageSourceZeroValue = src;
        }

        mKeepLoadingList.Clear();
        string keepLoadingPath = multiplePath + "\\KeepLoading" + "\\keepLoading.csv";
        if (File.Exists(keepLoadingPath))
        {
            // keepLoading.csv follows the same four-column layout as zero.csv.
            string[] tmpArray = File.ReadAllLines(keepLoadingPath);
            if (tmpArray.Length > 1)
            {
                for (int i = 1; i < tmpArray.Length; i++)
                {
                    string[] items = tmpArray[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length > 3)
                    {
                        {
                            CalcDataModel calcDataModel = new CalcDataModel();
                            calcDataModel.Name = items[0].Trim();
                            calcDataModel.AverageValue = items[1].Trim();
                            calcDataModel.StandardDeviation = items[2].Trim();
                            calcDataModel.PeakToPeak = items[3].Trim();
                            mKeepLoadingList.Add(calcDataModel);
                        }
                    }
                }
            }
        }
        this.ImageSourceKeepLoading = null;
        imagePath = multiplePath + "\\KeepLoading" + "\\KeepLoading.bmp";
        if (File.Exists(imagePath))
        {
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(imagePath, UriKind.Absolute);
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.EndInit();
            this.ImageSourceKeepLoading = src;
        }
        mTemperatureDefaultList.Clear();
        this.ImageSourceTemperature = null;
        string temperaturePath = multiplePath + "\\Temperature" + "\\Temperature.csv";
        imagePath = multiplePath + "\\Temperature" + "\\Temperature.bmp";
        // IsHighTemperature picks the Temperature folder; otherwise both the CSV and the image
        // come from Temperature_Low.
        if (!IsHighTemperature)
        {
            temperaturePath = multiplePath + @"\Temperature_Low\Temperature.csv";
            imagePath = multiplePath + "\\Temperature_Low" + "\\Temperature.bmp";
        }
        if (File.Exists(temperaturePath))
        {
            string[] tmpArray = File.ReadAllLines(temperaturePath);
            if (tmpArray.Length > 1)
            {
                for (int i = 1; i < tmpArray.Length; i++)
                {
                    string[] items = tmpArray[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                    if (items.Length > 3)
                    {
                        {
                            CalcDataModel calcDataModel = new CalcDataModel();
                            calcDataModel.Name = items[0].Trim();
                            calcDataModel.AverageValue = items[1].Trim();
                            calcDataModel.StandardDeviation = items[2].Trim();
                            calcDataModel.PeakToPeak = items[3].Trim();
                            // The first and end values are filled only when a row has six or more
                            // fields. Shorter rows still load the first four columns.
                            if (items.Length > 5)
                            {
                                calcDataModel.FirstValue = items[4].Trim();
                                calcDataModel.EndValue = items[5].Trim();
                            }
                            mTemperatureDefaultList.Add(calcDataModel);
                        }
                    }
                }
            }
        }
        if (File.Exists(imagePath))
        {
            BitmapImage src = new BitmapImage();
            src.BeginInit();
            src.UriSource = new Uri(imagePath, UriKind.Absolute);
            src.CacheOption = BitmapCacheOption.OnLoad;
            src.EndInit();
            this.ImageSourceTemperature = src;
        }

        // mTemperatureIndexList is emptied here and is not refilled anywhere in SwitchData.
        mTemperatureIndexList.Clear();
        //通信截图
        this.ImageCollection.Clear();
        string communicationPath = multiplePath + "\\Communication";
        if (Directory.Exists(communicationPath))
        {
            // No search pattern is given, so every file in Communication is tried as a bitmap,
            // including the CSVs counted above. A file that fails to decode throws into the empty
            // catch and is simply left out of ImageCollection.
            string[] filePathArray = Directory.GetFiles(communicationPath);
            if (filePathArray.Length > 0)
            {
                // fileNameArray keeps the same order as filePathArray, so index i pairs each path
                // with its own name.
                string[] fileNameArray = filePathArray.Select(f => Path.GetFileNameWithoutExtension(f)).ToArray();
                for (int i = 0; i < filePathArray.Length; i++)
                {
                    CommunicateScreenshotModel screenshotModel = new CommunicateScreenshotModel();
                    screenshotModel.FilePath = filePathArray[i];
                    screenshotModel.FileName = fileNameArray[i];
                    try
                    {
                        BitmapImage src = new BitmapImage();
                        src.BeginInit();
                        src.UriSource = new Uri(filePathArray[i], UriKind.Absolute);
                        src.CacheOption = BitmapCacheOption.OnLoad;
                        src.EndInit();
                        screenshotModel.ImageData = src;
                        this.ImageCollection.Add(screenshotModel);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        // The direction lists and all twelve axis flags are reset to false. Nothing in SwitchData
        // sets them true again.
        mDiretionList.Clear();
        this.ImageDiretion.Clear();
        FXPositive = false;
        FXNegative = false;
        FYPositive = false;
        FYNegative = false;
        FZPositive = false;
        FZNegative = false;
        MXPositive = false;
        MXNegative = false;
        MYPositive = false;
        MYNegative = false;
        MZPositive = false;
        MZNegative = false;

        this.mIncreaseWeightIndexList.Clear();
        this.mIncreaseWeightModelList.Clear();
        this.mIncreaseWeightDataMap.Clear();
        string increaseWeight = "";
        {
            string[] dataArray;
        // A saved IncreaseWeight.txt takes priority. Without one, the string stored on the
        // selected test record is parsed instead.
        string indexPath = multiplePath + "\\IncreaseWeight" + @"\" + "IncreaseWeight.txt";
            if (File.Exists(indexPath))
            {
                increaseWeight = File.ReadAllText(indexPath);
            }
            else
            {
                increaseWeight = SelectTestRecordModel.IncreaseWeightDataStr;
            }
            //增重相关
            if (!string.IsNullOrEmpty(increaseWeight))
            {
                // Groups are separated by '/', and each group has the form "header:items". The
                // header is
                // "index,direction,fullScale,loadingError,fullScaleError,selfError,actualWeight",
                // and the items are ';'-separated "name,zero,load,actual,selfError". For example,
                // "1,FX,100,0.1,0.2,0.3,50:c1,0,10,9.9,0.1" sets index 1 to FX with FullScale 100
                // and ActualWeight 50, and adds c1 with Zero 0, Load 10, ActualLoading 9.9 and
                // SelfError 0.1.
                dataArray = increaseWeight.Split('/', StringSplitOptions.RemoveEmptyEntries);
                foreach (string str1 in dataArray)
                {
                    string[] headerArray = str1.Split(':', StringSplitOptions.RemoveEmptyEntries);
                    if (headerArray.Length >= 1)
                    {
                        string[] arr = headerArray[0].Split(',', StringSplitOptions.None);
                        // The index is parsed before the length check, so a header whose first
                        // field is not an integer throws. Only headers with at least seven fields
                        // add their index to mIncreaseWeightIndexList. A repeated index is added
                        // again; its values are overwritten, while the direction flags already set
                        // stay true on the reused model.
                        int index = Convert.ToInt32(arr[0]);
                        if (arr.Length >= 7)
                        {
                            this.mIncreaseWeightIndexList.Add(index);
                            if (!this.mIncreaseWeightDataMap.ContainsKey(index))
                            {
                                this.mIncreaseWeightDataMap[index] = new IncreaseWeightConfigModel();
                            }
                            this.mIncreaseWeightDataMap[index].TestDirection = arr[1];
                            // An unrecognised direction is still stored in TestDirection but sets
                            // none of the six flags.
                            switch (arr[1])
                            {
                                case "FX":
                                    this.mIncreaseWeightDataMap[index].FX = true;
                                    break;
                                case "FY":
                                    this.mIncreaseWeightDataMap[index].FY = true;
                                    break;
                                case "FZ":
                                    this.mIncreaseWeightDataMap[index].FZ = true;
                                    break;
                                case "MX":
                                    this.mIncreaseWeightDataMap[index].MX = true;
                                    break;
                                case "MY":
                                    this.mIncreaseWeightDataMap[index].MY = true;
                                    break;
                                case "MZ":
                                    this.mIncreaseWeightDataMap[index].MZ = true;
                                    break;
                                default:
                                    break;
                            }
                            this.mIncreaseWeightDataMap[index].FullScale = Convert.ToDouble(arr[2]);
                            this.mIncreaseWeightDataMap[index].LoadingError = Convert.ToDouble(arr[3]);
                            this.mIncreaseWeightDataMap[index].FullScaleError = Convert.ToDouble(arr[4]);
                            this.mIncreaseWeightDataMap[index].SelfError = Convert.ToDouble(arr[5]);
                            this.mIncreaseWeightDataMap[index].ActualWeight = Convert.ToDouble(arr[6]);
                        }
                        // Items are read even when the header had fewer than seven fields. The map
                        // entry is then created without its index being listed.
                        if (headerArray.Length > 1)
                        {
                            if (!this.mIncreaseWeightDataMap.ContainsKey(index))
                            {
                                this.mIncreaseWeightDataMap[index] = new IncreaseWeightConfigModel();
                            }
                            // None keeps empty pieces; they and any item with fewer than five
                            // fields are skipped by the check below.
                            string[] itemArray = headerArray[1].Split(';', StringSplitOptions.None);
                            if (itemArray.Length > 0)
                            {
                                foreach (string str2 in itemArray)
                                {
                                    string[] items = str2.Split(',', StringSplitOptions.None);
                                    if (items.Length > 4)
                                    {
                                        IncreaseWeightModel iwm1 = new IncreaseWeightModel();
                                        iwm1.Name = items[0];
                                        iwm1.Zero = Convert.ToDouble(items[1]);
                                        iwm1.Load = Convert.ToDouble(items[2]);
                                        iwm1.ActualLoading = Convert.ToDouble(items[3]);
                                        iwm1.SelfError = Convert.ToDouble(items[4]);
                                        this.mIncreaseWeightDataMap[index].IncreaseWeightModelList.Add(iwm1);
                                    }

                                }
                            }
                        }
                    }
                }

            }
            // The first parsed index becomes the selection. When none was parsed,
            // SelectIncreaseWeightIndex keeps its previous value.
            if (mIncreaseWeightIndexList.Count > 0)
            {
                this.SelectIncreaseWeightIndex = mIncreaseWeightIndexList[0];
            }
        }
    }
    public void UpdateIncreaseWeightIndexDB()
    {
    }

    /// <summary>
    /// Copies the stored configuration for index into the bound properties. An index missing from
    /// the map leaves every property unchanged.
    /// </summary>
    public void UpdateIncreaseWeightIndexUI(int index)
    {
        //增重相关
        if (this.mIncreaseWeightDataMap.ContainsKey(index))
        {
            this.FXWeight = this.mIncreaseWeightDataMap[index].FX;
            this.FYWeight = this.mIncreaseWeightDataMap[index].FY;
            this.FZWeight = this.mIncreaseWeightDataMap[index].FZ;
            this.MXWeight = this.mIncreaseWeightDataMap[index].MX;
            this.MZWeight = this.mIncreaseWeightDataMap[index].MZ;
            this.ActualWeight = this.mIncreaseWeightDataMap[index].ActualWeight;
            this.FullScale = this.mIncreaseWeightDataMap[index].FullScale;
            this.LoadingError = this.mIncreaseWeightDataMap[index].LoadingError;
            this.FullScaleError = this.mIncreaseWeightDataMap[index].FullScaleError;
            this.SelfError = this.mIncreaseWeightDataMap[index].SelfError;
            // The field now refers to the map entry's own list rather than a copy. Changes made
            // through mIncreaseWeightModelList also change the stored entry, and the Clear call at
            // the start of the increase-weight step in SwitchData empties that entry's list.
            this.mIncreaseWeightModelList = this.mIncreaseWeightDataMap[index].IncreaseWeightModelList;
        }
    }
    public void UpdateTemperatureIndexUI(int index)
    {

        // Reads Test\<record id>\Temperature\<index> directly, not the per-slave Multiple folder.
        // The table and the peak-to-peak list are emptied first, so a missing folder leaves them
        // blank.
        DataTable.Rows.Clear();
        DataTable.Columns.Clear();
        mTemperaturePeakToPeakPList.Clear();

        string path = AppDomain.CurrentDomain.BaseDirectory + "Test\\" + this.SelectTestRecordModel.Id + "\\Temperature\\" + index.ToString();
        if (Directory.Exists(path))
        {
            string communityScreenshotPath = path + "\\TemperaturePP.csv";
            if (File.Exists(communityScreenshotPath))
            {
                // TemperaturePP.csv: the header is skipped and each row gives a name in field 0
                // and a value in field 1. Extra fields are ignored, and rows with one field are
                // dropped.
                string[] tmpArray = File.ReadAllLines(communityScreenshotPath);
                if (tmpArray.Length > 1)
                {
                    for (int i = 1; i < tmpArray.Length; i++)
                    {
                        string[] items = tmpArray[i].Split(',', StringSplitOptions.None);
                        if (items.Length >= 2)
                        {
                            NameValueModel nameValueModel = new NameValueModel();
                            nameValueModel.Name = items[0];
                            nameValueModel.Value = items[1];
                            this.mTemperaturePeakToPeakPList.Add(nameValueModel);
                        }
                    }
                }
            }
            string temperaturePath = path + @"\" + "Temperature.csv";
            if (File.Exists(temperaturePath))
            {
                string[] tmpArray = File.ReadAllLines(temperaturePath);
                if (tmpArray.Length > 0)
                {
                    // The header line defines one string column per field.
                    // DataColumnCollection.Add throws DuplicateNameException if two header names
                    // match.
                    string[] header = tmpArray[0].Split(',', StringSplitOptions.None);
                    if (header.Length > 0)
                    {
                        List<string> headerList = new List<string>();
                        foreach (string item in header)
                        {
                            this.DataTable.Columns.Add(item, typeof(string));
                            headerList.Add(item);
                        }
                        Thread.Sleep(1);
                        // At most the last 100 data rows are shown. For example, 251 lines give
                        // lineStart 151, so rows 151 to 250 are loaded. A file of 101 lines or
                        // fewer shows every row after the header.
                        int lineStart = 1;
                        if (tmpArray.Length > 101)
                        {
                            lineStart = tmpArray.Length - 100;
                        }
                        for (int i = lineStart; i < tmpArray.Length; i++)
                        {
                            string[] items = tmpArray[i].Split(',', StringSplitOptions.None);
                            // Rows with fewer fields than the header are skipped, and fields
                            // beyond the header count are ignored.
                            if (items.Length >= header.Length)
                            {
                                DataRow row = this.DataTable.NewRow();
                                for (int j = 0; j < headerList.Count; j++)
                                {
                                    row[headerList[j]] = items[j];
                                }
                                this.DataTable.Rows.Add(row);
                            }
                        }
                    
                    }
                }
            }

        }
    }
    #endregion
    #region -------------初始化-----------------
    /// <summary>
    /// Clears isRunning and waits 10 ms. It then resets each of the chn_max channel handles before
    /// closing the device handle, so channels are released before their device.
    /// </summary>
    public void CloseCan()
    {
        isRunning = false;
        Thread.Sleep(10);
        for (int i = 0; i < chn_max; i++)
        {
            ZLGCAN.ZCAN_ResetCAN(chnHandle[i]);
        }
        ZLGCAN.ZCAN_CloseDevice(mDevHandle);
    }
    #endregion
    #region ------------连续实时测试-----------
    /// <summary>
    /// Decodes the packet as GBK text only while no real-time test runs. The decoded string is not
    /// used afterwards, every exception is swallowed, and the method returns true in all cases.
    /// </summary>
    public bool OnDatagramReceived(string client, byte[] data, bool isStream)//--------所有信息包
    {
        {
            try
            {
                if (!mIsTestRealTime)
                {
                    string str = Encoding.GetEncoding("GBK").GetString(data);//--------信息包：Format name = Sensor Data;Data Type = sint32
                }
            }
            catch (Exception ex)
            {
            }
        }
        return true;
    }
    /// <summary>
    /// Queues samples only while mIsTestRealTime is set, into the queue keyed by sensorName. Each
    /// frame is a fixed six-element array, so more than six values per frame throws, is swallowed,
    /// and drops the packet. The method returns true in all cases.
    /// </summary>
    public bool OnSensorDataReceivedNew(string sensorName, DateTime t, List<object> sensorData, string dataType, int packageNo)
    {
        if (mIsTestRealTime)
        {
            try
            {
                // In this branch, communication mode 2, or mode 3 with a non-Default CAN protocol,
                // copies the values unchanged as one frame.
                if (mTestCommunicate == 2 || (mTestCommunicate == 3 && mTestCanProtol != "Default"))
                {
                    double[] buffer = new double[6];
                    for (int i = 0; i < sensorData.Count(); i++)
                    {
                        buffer[i] = Convert.ToDouble(sensorData[i]);
                    }
                    mAutoTestDataQueue[sensorName].Enqueue(buffer);
                }
                else if (mTestProtol == "Default" || (mTestCommunicate == 3 && mTestCanProtol == "Default"))
                {
                    // The Default protocol packs mPointPerPackage frames into one list. For
                    // example, 12 values with mPointPerPackage 2 give a length of 6: frame 0 takes
                    // values 0 to 5 and frame 1 takes values 6 to 11.
                    for (int i = 0; i < mPointPerPackage; i++)
                    {
                        if (sensorData.Count() > 0)
                        {
                            int length = sensorData.Count() / (mPointPerPackage);
                            double[] buffer = new double[6];
                            for (int j = 0; j < length; j++)
                            {
                                buffer[j] = Convert.ToDouble(sensorData[j + i * length]);
                            }
                            mAutoTestDataQueue[sensorName].Enqueue(buffer);
                            packageNo++;
                        }
                    }
                }
                else
                {
                    double[] buffer = new double[6];
                    for (int i = 0; i < sensorData.Count(); i++)
                    {
                        double tempValue = Convert.ToDouble(sensorData[i]);
                        // The RS485_A6, RS485_A10 and RS485_A11 protocols scale each channel down.
                        // A channel with an entry in m485Multiple is divided by that entry; any
                        // other channel is divided by 10, so raw 1234 becomes 123.4.
                        if (mTestProtol == "RS485_A6" || mTestProtol == "RS485_A10" || mTestProtol == "RS485_A11")
                        {
                            if (m485Multiple.ContainsKey(i))
                            {
                                tempValue = tempValue / m485Multiple[i];
                            }
                            else
                            {
                                tempValue = tempValue / 10;
                            }
                        }
                        buffer[i] = tempValue;

                    }
                    mAutoTestDataQueue[sensorName].Enqueue(buffer);
                }
            }
            catch (Exception ex)
            {
            }
        }
        return true;
    }
    #endregion

    #region -------------自动测试方式-------------
    /// <summary>
    /// The per-module queues are rebuilt before StartRealTime so that incoming data finds a queue
    /// for each module key. mIsTestRealTime is set only after acquisition has started.
    /// mDirectionResult entries are created only when missing, so they survive between runs. The
    /// method returns true in all cases.
    /// </summary>
    public bool StartMultiSerialPortTest(MultipleTestInfo multipleTestInfo)
    {
        mAutoTestDataQueue.Clear();
        if (mIsTestRealTime)//--------如果正在实时测试，则停止
        {
            StopRealTime();
        }
        int samplingFrequency = multipleTestInfo.SamplingFrequency;
        int aver = multipleTestInfo.aver;
        foreach (var item in mDASModuleMap)
        {
            mAutoTestDataQueue[item.Key] = new ConcurrentQueue<double[]>();
        }
        mEndAggravateData.Clear();
        mThreadStopFlag.Clear();
        this.mControlTestFlag = true;
        StartRealTime(samplingFrequency);
        mIsTestRealTime = true;
        foreach (var item in mDASModuleMap)
        {
            if (!mDirectionResult.ContainsKey(item.Key))
            {
                mDirectionResult[item.Key] = new List<DirectionResultItem>();
            }
            // Each module's stop flag is set to false before its thread is launched.
            mThreadStopFlag[item.Key] = false;
            SlaveInfo slaveInfo = new SlaveInfo();
            slaveInfo.Com = item.Key;
            slaveInfo.Name = mSidMap[item.Key];
            slaveInfo.rootDir = multipleTestInfo.RootDir;
            slaveInfo.projectName = multipleTestInfo.Project;
            slaveInfo.threshold = multipleTestInfo.threshold;
            slaveInfo.thresholdLJ = multipleTestInfo.thresholdLJ;
            slaveInfo.testSampRate = multipleTestInfo.SamplingFrequency;
            slaveInfo.IncreaseWeightIndex = multipleTestInfo.IncreaseWeightIndex;
            slaveInfo.testDirection = multipleTestInfo.testDirection;
            slaveInfo.aver = multipleTestInfo.aver;

            // The project name chooses the worker function, and every module in one run gets the
            // same kind. An unknown name starts no thread, although acquisition is still running.
            switch (slaveInfo.projectName)
            {
                case "Zero":
                    {
                        Thread testZeroThread = new Thread(new ParameterizedThreadStart(DealSlaveZeroThreadFunction));
                        testZeroThread.IsBackground = true;
                        testZeroThread.Start(slaveInfo);
                        break;
                    }
                case "Noise":
                    {
                        Thread testThread = new Thread(new ParameterizedThreadStart(DealSlaveNoiseThreadFunction));
                        testThread.IsBackground = true;
                        testThread.Start(slaveInfo);
                        break;
                    }
                case "KeepLoading":
                    {
                        Thread testThread = new Thread(new ParameterizedThreadStart(DealKeepLoadingThreadFunction));
                        testThread.IsBackground = true;
                        testThread.Start(slaveInfo);
                        break;
                    }
                case "Temperature":
                    {
                        Thread testThread = new Thread(new ParameterizedThreadStart(DealTemperatureThreadFunction));
                        testThread.IsBackground = true;
                        testThread.Start(slaveInfo);
                        break;
                    }
                case "Direction":
                    {
                        Thread testThread = new Thread(new ParameterizedThreadStart(DealSlaveDirectionThreadFunction));
                        testThread.IsBackground = true;
                        testThread.Start(slaveInfo);
                        break;
                    }
                case "IncreaseWeight":
                    {
                        // Only increase-weight runs get an mEndAggravateData list; that map was
                        // cleared above.
                        this.mEndAggravateData[item.Key] = new List<double>();
                        Thread testThread = new Thread(new ParameterizedThreadStart(DealSlaveIncreaseWeightThreadFunction));
                        testThread.IsBackground = true;
                        testThread.Start(slaveInfo);
                        break;
                    }
                default:
                    break;
            }
        }
        // When the length is positive, the timer ends the run after that many seconds; 30 means 30
        // s. Otherwise the run continues until StopMultipleTest is called.
        if (multipleTestInfo.StatisticsTimeLength > 0)
        {
            mTaskTimer.Interval = TimeSpan.FromSeconds(multipleTestInfo.StatisticsTimeLength);
               mTaskTimer.Start();
        }


        return true;
    }
    /// <summary>
    /// The timer is stopped first so it fires only once. The rest mirrors the manual stop in
    /// StopMultipleTest.
    /// </summary>
    void Timer_Elapsed()
    {
        mTaskTimer.Stop();
        StopRealTime();
        this.mControlTestFlag = false;
    }
    public void StopMultipleTest()//--------手动结束测试
    {
        mTaskTimer.Stop();
        StopRealTime();
        this.mControlTestFlag = false;
    }
    #endregion

    #region 尖峰检测
    // 计算标准差
    private double CalculateStdDev(List<double> data, double mean)
    {
        // Gives the sample standard deviation by dividing by n − 1. For example, [1,2,3] with mean
        // 2 gives squares 1+0+1 = 2, divided by 2 = 1, so the result is 1. With one value this
        // would divide by zero, which is why the caller requires at least two.
        double sumOfSquares = 0;
        foreach (double value in data)
        {
            sumOfSquares += Math.Pow(value - mean, 2);
        }
        return Math.Sqrt(sumOfSquares / (data.Count - 1));
    }

    // 基于标准差的尖峰检测算法
    public List<int> DetectSpikesByStdDev(List<double> data, double threshold = 3.0)
    {
        // Returns the indices of values strictly outside mean ± threshold·σ. Fewer than two
        // points, or all-equal data with σ = 0, yield no spikes. For example, [1,1,1,1,10] has
        // mean 2.8 and σ ≈ 4.02: threshold 3 gives an upper bound of 14.87, so nothing is flagged,
        // while 1.5 gives 8.84, so index 4 is flagged.
        List<int> spikeIndices = new List<int>();
        if (data == null || data.Count < 2)
        {
            return spikeIndices;
        }
        // 计算平均值和标准差
        double mean = data.Average();
        double stdDev = CalculateStdDev(data, mean);
        // 计算阈值
        double upperThreshold = mean + threshold * stdDev;
        double lowerThreshold = mean - threshold * stdDev;
        // 检测尖峰
        for (int i = 0; i < data.Count; i++)
        {
            if (data[i] > upperThreshold || data[i] < lowerThreshold)
            {
                spikeIndices.Add(i);
            }
        }
        return spikeIndices;
    }
    #endregion
}
