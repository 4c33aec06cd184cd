/*
 * Writes the checked channels' recorded samples to a text file on a background thread. It writes
 * either one "label,latest value" line per channel, or a header of channel labels followed by one
 * numbered row per sample index. The constructor picks the worker by export type and starts it.
 * The worker reads the channel list and sample store held statically on RDPageViewModel, writes
 * through one StreamWriter, and then hands its result to the UI thread, which shows success or the
 * exception message and disables Cancel. Cancel sets a stop flag that the worker checks after each
 * written line, and a static list of running exports keeps ExportFlag true while any of them is
 * unfinished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.ViewModels;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// ExportDataDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ExportDataDialog : Window
    {
        // 实际内存数据的保存路径
        private string mFilePath;
        // 停止标志（用户手动停止时为 true）
        private bool mStopFlag;

        // 正在进行的导出任务
        private static List<int> ExportList = new List<int>();
        /// <summary>
        /// Set true by every constructor and set false only by a completion callback that finds
        /// ExportList empty, so it stays true while any dialog's export is still registered.
        /// </summary>
        public static bool ExportFlag = false;
        /// <summary>
        /// Value this instance added to ExportList, taken from the list's count at construction and
        /// removed again by its completion callback.
        /// </summary>
        private int mExportIndex;

        /// <summary>
        /// Protocol "Default" with unit "AD Count" writes whole numbers (F0), and any other pair
        /// writes six decimals (F6); for example, 3.25 is written as "3" or as "3.250000".
        /// </summary>
        private string mProtocol;
        private string mUnit;

        // 构造函数，输入保存的路径和导出的类型
        public ExportDataDialog(string FilePath, ExportType exportType, string protocol, string unit)
        {
            InitializeComponent();

            // 保存协议和单位
            mProtocol = protocol;
            mUnit = unit;

            // 保存路径
            mFilePath = FilePath;
            // The bar only jumps from 0 to 100 on a successful finish, with no intermediate steps.
            mProgressBar.Value = 0;

            // The export is registered on the constructing thread before the worker starts, so
            // ExportFlag is already true when the constructor returns.
            ExportFlag = true;
            mExportIndex = ExportList.Count();
            ExportList.Add(mExportIndex);

            // Any export type other than WavesValue runs the latest-value export.
            if (exportType == ExportType.WavesValue)
            {
                // A background thread does not keep the process alive if the application exits
                // mid-export.
                Thread thread = new Thread(OnExportWavesValueThreadFunction);
                thread.IsBackground = true;
                thread.Start();
            }
            else
            {
                Thread thread = new Thread(OnExportRealValueThreadFunction);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        // 导出每个勾选通道的最新值（通道名,数值）
        private void OnExportRealValueThreadFunction()
        {
            bool error = false;
            string msg = "";

            // 找到勾选的通道
            List<int> selectedIndexList = new List<int>();
            List<int> realIndexList = new List<int>();
            // Builds two parallel lists: positions in mRealDataList, used for the labels, and each
            // item's channelIndex, used to index G_SaveData. If items 0 and 2 are checked with
            // channelIndex 5 and 7, the lists are [0,2] and [5,7].
            for (int i = 0; i < RDPageViewModel.mRealDataList.Count(); i++)
            {
                if (RDPageViewModel.mRealDataList[i].IsChecked)
                {
                    realIndexList.Add(RDPageViewModel.mRealDataList[i].channelIndex);
                    selectedIndexList.Add(i);
                }
            }

            // 勾选的通道数
            int selectCount = selectedIndexList.Count();

            // An exception while opening or writing the file is kept as text for the dialog
            // instead of ending the thread; new StreamWriter(path) creates the file or overwrites
            // an existing one.
            try
            {
                // 开始导出文件
                using (StreamWriter sw = new StreamWriter(mFilePath))
                {
                    // 写入通道标签
                    string data = "";
                    if (selectCount > 0)
                    {
                        for (int i = 0; i < selectCount; i++)
                        {
                            // 该通道的数据长度
                            int dataLength = RDPageViewModel.G_SaveData[realIndexList[i]].Count();
                            // A channel with no samples writes no line, so the file can hold fewer
                            // lines than there are checked channels.
                            if (dataLength > 0)
                            {
                                if (mProtocol == "Default" && mUnit == "AD Count")
                                {
                                    // The sample at dataLength-1 is the latest one; a channel
                                    // labelled CH1 holding [1.5, 2.25] writes "CH1,2.250000"
                                    // unless the AD Count format applies.
                                    data = RDPageViewModel.mRealDataList[selectedIndexList[i]].CheckBoxContent + "," + RDPageViewModel.G_SaveData[realIndexList[i]][dataLength - 1].ToString("F0");
                                }
                                else
                                {
                                    data = RDPageViewModel.mRealDataList[selectedIndexList[i]].CheckBoxContent + "," + RDPageViewModel.G_SaveData[realIndexList[i]][dataLength - 1].ToString("F6");
                                }
                                sw.WriteLine(data);
                                // Cancel takes effect after the current line, and the lines
                                // already written stay in the file.
                                if (mStopFlag == true)
                                {
                                    break;

                                }
                            }

                        }
                    }
                    sw.Flush();
                }

            }
            catch (Exception e)
            {
                error = true;
                msg = e.Message;
            }

            // 保存完成或者出现异常，通过　Dispatcher　更新界面
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Runs on the UI thread, and the worker waits for it to finish; after a cancel the
                // status text and buttons are left unchanged.
                if (mStopFlag == false)
                {
                    if (error)
                    {
                        mTextBlock.Text = msg;
                    }
                    else
                    {
                        mProgressBar.Value = 100;
                        mTextBlock.Text = "Successfully saved";
                    }

                    // Once the export is done only Close remains useful.
                    CancelButton.IsEnabled = false;
                }

                // 维护 ExportList, ExportFlag
                ExportList.Remove(mExportIndex);
                // Another dialog's export that is still registered keeps ExportFlag true.
                if (ExportList.Count() == 0)
                {
                    ExportFlag = false;
                }
            }));
        }

        // 导出勾选通道的全部波形数据
        private void OnExportWavesValueThreadFunction()
        {

            bool error = false;
            string msg = "";

            // Channel selection sits inside the try here, so a failure while reading the channel
            // list is also reported in the dialog.
            try
            {
                // 找到勾选的通道
                List<int> selectedIndexList = new List<int>();
                List<int> realIndexList = new List<int>();
                for (int i = 0; i < RDPageViewModel.mRealDataList.Count(); i++)
                {
                    if (RDPageViewModel.mRealDataList[i].IsChecked)
                    {
                        realIndexList.Add(RDPageViewModel.mRealDataList[i].channelIndex);
                        selectedIndexList.Add(i);
                    }
                }

                // 勾选的通道数
                int selectCount = selectedIndexList.Count();

                // 开始导出文件
                using (StreamWriter sw = new StreamWriter(mFilePath))
                {
                    // 写入通道标签
                    string data = "";
                    // With nothing checked, the file is created empty, and this guard also keeps
                    // the last-channel lookup below from indexing an empty list.
                    if (selectCount > 0)
                    {
                        // Header line: labels joined by ";" in checked order, e.g. "CH1;CH2".
                        for (int i = 0; i < selectCount; i++)
                        {
                            data += RDPageViewModel.mRealDataList[selectedIndexList[i]].CheckBoxContent;
                            if (i != selectCount - 1)
                            {
                                data += ";";
                            }
                        }

                        sw.WriteLine(data);

                        // 最后一个通道的长度为总长度
                        int length = RDPageViewModel.G_SaveData[realIndexList[realIndexList.Count() - 1]].Count();
                        // The row count comes from the last checked channel only. Index k is read
                        // from every checked channel, so each one must hold at least that many
                        // samples; a failed read ends the export through the catch, and its
                        // message is shown.
                        if (length > 0)
                        {
                            for (int k = 0; k < length; k++)
                            {
                                // Each row is "k=" plus the values at index k separated by ",";
                                // channels [1,2] and [3,4] in AD Count give "0=1,3" and "1=2,4".
                                data = k.ToString() + "=";
                                for (int i = 0; i < selectCount; i++)
                                {
                                    if (mProtocol == "Default" && mUnit == "AD Count")
                                    {
                                        data += RDPageViewModel.G_SaveData[realIndexList[i]][k].ToString("F0");
                                    }
                                    else
                                    {
                                        data += RDPageViewModel.G_SaveData[realIndexList[i]][k].ToString("F6");
                                    }

                                    if (i < selectCount - 1)
                                    {
                                        data += ",";
                                    }
                                }
                                sw.WriteLine(data);

                                // Flushes at k = 0, 1000, 2000 and so on, so long exports reach
                                // the file in steps instead of only at the end.
                                if (k % 1000 == 0)
                                {
                                    sw.Flush();
                                }

                                // The break leaves the partial file in place; the flush and
                                // dispose below still run.
                                if (mStopFlag == true)
                                {
                                    break;
                                }
                            }
                        }

                        //写入缓冲
                        sw.Flush();

                    }
                }

            }
            catch (Exception e)
            {
                error = true;
                msg = e.Message;
            }

            // 保存完成或者出现异常，通过　Dispatcher　更新界面
            Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Same completion handling as the latest-value export.
                if (mStopFlag == false)
                {
                    if (error)
                    {
                        mTextBlock.Text = msg;
                    }
                    else
                    {
                        mProgressBar.Value = 100;
                        mTextBlock.Text = "Successfully saved";
                    }

                    CancelButton.IsEnabled = false;
                }

                // 维护 ExportList, ExportFlag
                ExportList.Remove(mExportIndex);
                if (ExportList.Count() == 0)
                {
                    ExportFlag = false;
                }
            }));
        }

        /// <summary>
        /// Lets the borderless window be dragged; DragMove is only valid while the left button is
        /// held, hence the check.
        /// </summary>
        private void WinMove_LeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            // The stop flag is set, then the UI thread waits 100 ms before closing, giving the
            // worker time to reach its next check. The worker's completion callback still runs
            // afterwards and removes this export from ExportList.
            mStopFlag = true;
            Thread.Sleep(100);
            this.Close();
        }

        /// <summary>
        /// Closes without setting the stop flag, so an export still in progress keeps writing in
        /// the background.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
