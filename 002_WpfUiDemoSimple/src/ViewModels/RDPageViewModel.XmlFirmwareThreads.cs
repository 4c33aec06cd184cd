/*
 * Runs worker-thread jobs that drive external tools in the application folder against a slave
 * chosen by a 1-based ID. One job reads the slave's EEPROM with eepromtool.exe into readOut.bin
 * and compares it byte by byte with the bin file of the selected XML entry; the other writes a
 * firmware file with firm_update.exe. Both start the tool hidden, poll every millisecond until no
 * process of that name is left, and kill it by name if ConnectFlag turns false. Success is judged
 * by a text file the tool leaves in the application folder, deleted before each run. Each outcome
 * is shown on the UI thread as a Chinese or English dialog, with EnableReal before it and two
 * ConnectOrStop calls after it.
 */
using telnoDex;
using sriModernUI;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using Wpf.Ui.Demo.Simple.Views.Control;


namespace Wpf.Ui.Demo.Simple.ViewModels
{
    public partial class RDPageViewModel : INotifyPropertyChanged
    {
        private void CompareXmlThread(object? obj)
        {
            System.Threading.Thread.Sleep(30);
            // obj must be a boxed int, because the cast throws on null or any other type; an ID of
            // 0 or less makes the method return without any dialog.
            int ecatID = (int)obj;
            if (ecatID > 0)
            {
                // SelectXmlBin is dereferenced with the null-forgiving operator, so it must be set
                // before this thread starts; its FilePath is the reference image the read-out is
                // compared against.
                string binFileName = SelectXmlBin!.FilePath;
                // Any readOut.bin from an earlier run is deleted first, so the existence check
                // after the tool exits reflects only this run.
                string readBinFileName = System.AppDomain.CurrentDomain.BaseDirectory + "readOut.bin";
                if (File.Exists(readBinFileName))
                {
                    File.Delete(readBinFileName);
                }
                if (File.Exists(binFileName))
                {
                    string eepromtoolFileName =  System.AppDomain.CurrentDomain.BaseDirectory + "eepromtool.exe";
                    if (File.Exists(eepromtoolFileName))
                    {
                        // 比对xml和实际eeprom中的地址一致性
                        string textFileName = System.AppDomain.CurrentDomain.BaseDirectory + "eeprom.txt";
                        // eeprom.txt is removed before the tool runs, so finding it afterwards
                        // shows that this run produced it; it is the first condition for a
                        // successful read.
                        if (File.Exists(textFileName))
                        {
                            File.Delete(textFileName);
                        }
                        ProcessStartInfo ps = new ProcessStartInfo();
                        ps.FileName = eepromtoolFileName;
                        ps.CreateNoWindow = true;
                        ps.WindowStyle = ProcessWindowStyle.Hidden;
                        // Argument order is the value mapped from the selected network card, the
                        // slave ID, the -r switch and the output path that the read image is
                        // written to.
                        ps.ArgumentList.Add(mnetCardsMap[SelectedNetworkCard]);
                        ps.ArgumentList.Add(ecatID.ToString());
                        ps.ArgumentList.Add("-r");
                        ps.ArgumentList.Add(readBinFileName);
                        using Process p = new Process
                        {
                            StartInfo = ps
                        };
                        // The Process object is disposed when the method leaves, but the wait
                        // below does not use it.
                        p.Start();
                        // The loop ends only when Process.GetProcessesByName finds no process
                        // called eepromtool, so any other running instance with that name also
                        // keeps it waiting.
                        while (true)
                        {
                            // ConnectFlag turning false aborts the job: the tool is killed by name
                            // and the method returns without a dialog and without the EnableReal
                            // and ConnectOrStop calls.
                            if (!ConnectFlag)
                            {
                                KillProcessByName("eepromtool");
                                // 这里是点击停止按钮
                                return;
                            }
                            Process[] processes = Process.GetProcessesByName("eepromtool");
                            if (processes.Length == 0)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(1);
                        }
                        // Nested checks choose the message: a missing eeprom.txt or readOut.bin
                        // gives the read-failed dialog, otherwise FindFirstDifference decides
                        // between consistent and different.
                        if (File.Exists(textFileName))
                        {
                            if (File.Exists(readBinFileName))
                            {
                                // Only -1, meaning no differing byte was found, counts as a match;
                                // any offset of 0 or more, or -2 if a file vanished, gives the
                                // mismatch dialog.
                                if (FindFirstDifference(binFileName, readBinFileName) == -1)
                                {
                                    // Dispatcher.Invoke blocks this worker until the lambda ends;
                                    // ShowDialog is modal, so both ConnectOrStop calls run only
                                    // after the user closes the dialog, and the 200 ms Sleep
                                    // pauses the UI thread between them.
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        EnableReal();
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                        {
                                            new MessageBoxDialog("提示", "成功,两个文件一致!").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Tip", "Successful, The two files are consistent!").ShowDialog();
                                        }
                                        ConnectOrStop(null);
                                        System.Threading.Thread.Sleep(200);
                                        ConnectOrStop(null);
                                    });
                                }
                                else
                                {
                                    Application.Current?.Dispatcher.Invoke(() =>
                                    {
                                        EnableReal();
                                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                        {
                                            new MessageBoxDialog("错误", "文件不一致!").ShowDialog();
                                        }
                                        else
                                        {
                                            new MessageBoxDialog("Error", "Failed, The files are different.").ShowDialog();
                                        }
                                        ConnectOrStop(null);
                                        System.Threading.Thread.Sleep(200);
                                        ConnectOrStop(null);
                                    });
                                }
                            }
                            else
                            {
                                // eeprom.txt present but no readOut.bin is still reported as a
                                // read failure.
                                Application.Current?.Dispatcher.Invoke(() =>
                                {
                                    EnableReal();
                                    if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                    {
                                        new MessageBoxDialog("错误", "读取失败，请检查通信").ShowDialog();
                                    }
                                    else
                                    {
                                        new MessageBoxDialog("Error", "Read failed, please check communication").ShowDialog();
                                    }
                                    ConnectOrStop(null);
                                    System.Threading.Thread.Sleep(200);
                                    ConnectOrStop(null);
                                });
                            }
                        }
                        else
                        {
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                EnableReal();
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                {
                                    new MessageBoxDialog("错误", "读取失败，请检查通信").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Error", "Read failed, please check communication").ShowDialog();
                                }
                                ConnectOrStop(null);
                                System.Threading.Thread.Sleep(200);
                                ConnectOrStop(null);
                            });
                        }
                    }
                    else
                    {
                        // A missing eepromtool.exe is reported with the same read-failed message
                        // as a failed read.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            EnableReal();
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                            {
                                new MessageBoxDialog("错误", "读取失败，请检查通信").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Read failed, please check communication").ShowDialog();
                            }
                            ConnectOrStop(null);
                            System.Threading.Thread.Sleep(200);
                            ConnectOrStop(null);
                        });
                    }
                }
                else
                {
                    // Reached when the XML's bin file is missing; the Chinese message includes the
                    // path, the English one does not.
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        EnableReal();
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                        {
                            new MessageBoxDialog("错误", "xml的bin文件不存在:" + binFileName).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "The bin file for xml does not exist!").ShowDialog();
                        }
                        ConnectOrStop(null);
                        System.Threading.Thread.Sleep(200);
                        ConnectOrStop(null);
                    });
                }
            }
        }

        /// <summary>
        /// obj is read with as string, so a null or non-string argument gives null, File.Exists
        /// returns false for it, and the missing-bin dialog is shown. The slave ID is derived from
        /// SelectedSlave rather than passed in.
        /// </summary>
        private void UpdateFirmwareThread(object? obj)
        {
            // 固件文件
            string firmFilePath = obj as string;
            System.Threading.Thread.Sleep(30);
            int ecatID = 0;
            // The ID is the 1-based position of SelectedSlave in mSlavesList, e.g. index 2 gives
            // 3; the loop does not stop at a match, so with duplicates the last wins, and no match
            // leaves 0 so the method returns silently.
            for (int i = 0; i < mSlavesList.Count; i++)
            {
                if (mSlavesList[i] == SelectedSlave)
                {
                    ecatID = i + 1;
                }
            }
            if (ecatID > 0)
            {
                if (File.Exists(firmFilePath))
                {
                    string firmUpdateFileName = System.AppDomain.CurrentDomain.BaseDirectory + "firm_update.exe";
                    if (File.Exists(firmUpdateFileName))
                    {
                        string textFileName =  System.AppDomain.CurrentDomain.BaseDirectory + "firm_update.txt";
                        if (File.Exists(textFileName))
                        {
                            File.Delete(textFileName);
                        }
                        ProcessStartInfo ps = new ProcessStartInfo();
                        ps.FileName = firmUpdateFileName;
                        ps.CreateNoWindow = true;
                        ps.WindowStyle = ProcessWindowStyle.Hidden;
                        // Arguments are the mapped network card value, the slave ID, the full
                        // firmware path and the bare file name, e.g. fw\drive.bin gives drive.
                        ps.ArgumentList.Add(mnetCardsMap[SelectedNetworkCard]);
                        ps.ArgumentList.Add(ecatID.ToString());
                        ps.ArgumentList.Add(firmFilePath);
                        ps.ArgumentList.Add(Path.GetFileNameWithoutExtension(firmFilePath));
                        using Process p = new Process
                        {
                            StartInfo = ps
                        };
                        p.Start();
                        while (true)
                        {
                            if (!ConnectFlag)
                            {
                                KillProcessByName("firm_update");
                                // 这里是点击停止按钮
                                return;
                            }
                            // Same wait as the EEPROM job: it ends once no process named
                            // firm_update is left, and a cleared ConnectFlag kills it and returns
                            // silently.
                            Process[] processes = Process.GetProcessesByName("firm_update");
                            if (processes.Length == 0)
                            {
                                break;
                            }
                            System.Threading.Thread.Sleep(1);
                        }
                        // firm_update.txt appearing after the run means success; the return keeps
                        // the failure dialog below from also showing.
                        if (File.Exists(textFileName))
                        {
                            Application.Current?.Dispatcher.Invoke(() =>
                            {
                                EnableReal();
                                if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                                {
                                    new MessageBoxDialog("提示", "更新成功，重新上电后生效").ShowDialog();
                                }
                                else
                                {
                                    new MessageBoxDialog("Tip", "Update successful, will take effect after powering on again").ShowDialog();
                                }
                                ConnectOrStop(null);
                                System.Threading.Thread.Sleep(200);
                                ConnectOrStop(null);
                            });
                            return;
                        }
                        // Any run that leaves no firm_update.txt ends here with a request to
                        // power-cycle and retry.
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            EnableReal();
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                            {
                                new MessageBoxDialog("错误", "更新失败，请重新上电后再更新").ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Update failed, Update after powering on again").ShowDialog();
                            }
                            ConnectOrStop(null);
                            System.Threading.Thread.Sleep(200);
                            ConnectOrStop(null);
                        });
                    }
                    else
                    {
                        Application.Current?.Dispatcher.Invoke(() =>
                        {
                            EnableReal();
                            if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                            {
                                new MessageBoxDialog("错误", "更新失败，文件不存在：" + firmUpdateFileName).ShowDialog();
                            }
                            else
                            {
                                new MessageBoxDialog("Error", "Update failed, file does not exist: " + firmUpdateFileName).ShowDialog();
                            }
                            ConnectOrStop(null);
                            System.Threading.Thread.Sleep(200);
                            ConnectOrStop(null);
                        });
                    }
                }
                else
                {
                    Application.Current?.Dispatcher.Invoke(() =>
                    {
                        EnableReal();
                        if (mLanguageManager.mLanguage == SYSTEM_LANGUAGE.Chinese)
                        {
                            new MessageBoxDialog("错误", "bin文件不存在:" + firmFilePath).ShowDialog();
                        }
                        else
                        {
                            new MessageBoxDialog("Error", "The bin file  does not exist!").ShowDialog();
                        }
                        ConnectOrStop(null);
                        System.Threading.Thread.Sleep(200);
                        ConnectOrStop(null);
                    });
                }
            }
        }

        /// <summary>
        /// Returns the zero-based offset of the first differing byte, -1 when none is found, or -2
        /// when either file is missing. Paths resolving to the same full path, compared ignoring
        /// case, count as identical without being opened. Only the first min(length1, length2)
        /// bytes are compared, so a file matching the start of a longer one yields -1, and exactly
        /// one empty file yields 0.
        /// </summary>
        public static long FindFirstDifference(string filePath1, string filePath2)
        {
            if (!File.Exists(filePath1) || !File.Exists(filePath2))
            {
                return -2;
            }
            if (string.Equals(Path.GetFullPath(filePath1), Path.GetFullPath(filePath2), System.StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            FileInfo fileInfo1 = new FileInfo(filePath1);
            FileInfo fileInfo2 = new FileInfo(filePath2);
            long compareLength = System.Math.Min(fileInfo1.Length, fileInfo2.Length);
            if (compareLength == 0)
            {
                if (fileInfo1.Length == 0 && fileInfo2.Length == 0)
                {
                    return -1;
                }
                return 0;
            }
            byte[] buffer1 = new byte[4096];
            byte[] buffer2 = new byte[4096];
            using (FileStream stream1 = new FileStream(filePath1, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (FileStream stream2 = new FileStream(filePath2, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                long position = 0;
                while (position < compareLength)
                {
                    // Each pass reads at most 4096 bytes and never past compareLength; a common
                    // length of 10000 is read as 4096, 4096, then 1808.
                    int toRead = (int)System.Math.Min(4096L, compareLength - position);
                    int read1 = stream1.Read(buffer1, 0, toRead);
                    int read2 = stream2.Read(buffer2, 0, toRead);
                    // Read may return fewer bytes than requested; if the two streams return
                    // different counts, the start of the current chunk is reported as the
                    // difference.
                    if (read1 != read2)
                    {
                        return position;
                    }
                    System.ReadOnlySpan<byte> span1 = new System.ReadOnlySpan<byte>(buffer1, 0, read1);
                    System.ReadOnlySpan<byte> span2 = new System.ReadOnlySpan<byte>(buffer2, 0, read2);
                    // SequenceEqual passes equal chunks in one call; only an unequal chunk is
                    // scanned byte by byte, e.g. a first mismatch at k = 5 in the chunk starting
                    // at 8192 returns 8197.
                    if (!span1.SequenceEqual(span2))
                    {
                        for (int k = 0; k < read1; k++)
                        {
                            if (buffer1[k] != buffer2[k])
                            {
                                return position + k;
                            }
                        }
                    }
                    // Advances by the bytes actually read, which equals read2 at this point.
                    position += read1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Consumer loop for mCanAllDataQueue that runs while isRunning is true; each sample
        /// becomes six values, value1 then value2 of fxfyvalue, fzmxvalue and mymzvalue in turn,
        /// passed to OnSensorDataReceivedNew with the current time, empty strings and 1.
        /// </summary>
        private void DealDataThread_CAN()
        {
            while (isRunning)
            {
                // An empty queue sleeps 1 ms and then still tries to dequeue; a failed TryDequeue
                // sleeps again, so an idle pass sleeps twice.
                if (mCanAllDataQueue.IsEmpty)
                {
                    System.Threading.Thread.Sleep(1);
                }
                if (!mCanAllDataQueue.TryDequeue(out CanAllData data))
                {
                    System.Threading.Thread.Sleep(1);
                }
                else
                {
                    List<object> dataList = new List<object>();
                    dataList.Add(data.fxfyvalue.value1);
                    dataList.Add(data.fxfyvalue.value2);
                    dataList.Add(data.fzmxvalue.value1);
                    dataList.Add(data.fzmxvalue.value2);
                    dataList.Add(data.mymzvalue.value1);
                    dataList.Add(data.mymzvalue.value2);

                    OnSensorDataReceivedNew("", System.DateTime.Now, dataList, "", 1);
                }
            }
        }
    }
}
