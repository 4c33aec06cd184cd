/*
 * Turns the files and strings stored for one test record into an Excel report through ClosedXML,
 * one worksheet per kind of result. Both methods follow the same sequence: return at once when the
 * target file already exists, save a new workbook holding a placeholder sheet, reopen it from
 * disk, delete the placeholder, add sheets for whichever sources are present, then call Save once
 * at the end. WriteExcel reads one record folder plus strings on TestRecordModel and gives each
 * measurement its own styled sheet, some with embedded pictures. WriteDllExcel walks the
 * subfolders of a Multiple folder and stacks each one's raw CSV contents top to bottom on one
 * sheet per subfolder. The class keeps no state between calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using ClosedXML.Excel;
using Wpf.Ui.Demo.Simple.Models;







namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// Has no fields; each call opens, fills and saves its own workbook, so separate calls share
    /// nothing but the files on disk.
    /// </summary>
    public class ExcelHelper
    {
        /// <summary>
        /// Builds the single-record report at filePath. Files are read from dataDir when it is
        /// non-empty, otherwise from Test\{Id} under the application base directory; the direction,
        /// communication and per-index temperature sections always read from Test\{Id} under the
        /// base directory regardless of dataDir. A section adds its sheet only when its source
        /// exists and yields something to write. Sheets appear in the order the sections run:
        /// Notes, Config, zero, noise, KeepLoading, Temperature, Increase Weight, diretion,
        /// communication, then one Temperature{index} sheet per index.
        /// </summary>
        public void WriteExcel(string filePath, TestRecordModel testRecordModel, string dataDir)
        {
            try
            {
                // An existing file at filePath makes the method return without touching it, so a
                // path is written at most once. If a later step throws, the file saved just below
                // stays on disk holding only the placeholder sheet, and later calls for the same
                // path will skip it.
                if (!File.Exists(filePath))
                {
                    // The new workbook gets one sheet before SaveAs so that a workbook file exists
                    // on disk to be reopened below; the using block disposes this instance before
                    // the reopen.
                    using (var workbook = new XLWorkbook())
                    {
                        // 添加一个空的工作表以确保文件可以被打开
                        var emptySheet = workbook.Worksheets.Add("Sheet1");
                        workbook.SaveAs(filePath);
                    }
                    // Reopening by path binds the workbook to filePath, so the final wb.Save()
                    // writes there even though filePath is later reassigned to picture paths
                    // inside the zero, KeepLoading and Temperature sections.
                    using (var wb = new XLWorkbook(filePath))
                    {
                        // 检查并删除默认工作表sheet1，多table的时候删除
                        var existingSheet = wb.Worksheets.FirstOrDefault(ws => ws.Name == "Sheet1");
                        if (existingSheet != null)
                        {
                            // Removing the placeholder leaves only the sheets added below; the
                            // lookup is by exact name, and a missing Sheet1 is simply passed over.
                            existingSheet.Delete();
                        }
                        // Default source folder is the base directory followed by Test\ and the
                        // record Id, so Id 42 gives ...\Test\42. BaseDirectory is joined without
                        // adding a separator, as it normally ends with one.
                        string TestPath = AppDomain.CurrentDomain.BaseDirectory + @"Test\";
                        string DataDir = TestPath + testRecordModel.Id.ToString();
                        // A non-empty dataDir replaces the default folder entirely; the notes,
                        // zero, noise, keep-loading and temperature paths built from DataDir below
                        // all follow it.
                        if (!string.IsNullOrEmpty(dataDir))
                        {
                            DataDir = dataDir;
                        }
                        // notes.txt is optional; its whole text goes into cell A1 of a Notes
                        // sheet, and an empty file adds no sheet.
                        string notesFile = DataDir + @"\notes.txt";
                        if (File.Exists(notesFile))
                        {
                            // Any exception while reading the notes or adding their sheet is
                            // swallowed, so the rest of the report is still built and the Notes
                            // sheet is simply absent.
                            try
                            {
                                string notesContent = File.ReadAllText(notesFile);
                                if (!string.IsNullOrEmpty(notesContent))
                                {
                                    var notesSheet = wb.Worksheets.Add("Notes");
                                    notesSheet.Cell(1, 1).Value = notesContent;
                                }
                            }
                            catch (Exception ex)
                            {
                                // 忽略读取文件错误
                            }
                        }

                        // 添加Config工作表，保存测量参数配置
                        if (!string.IsNullOrEmpty(testRecordModel.SendConfigStr) || !string.IsNullOrEmpty(testRecordModel.ReceiveConfigStr))
                        {
                            // Config appears when either string is non-empty. Labels go in column
                            // A and values in column B, with Send on row 1 and Receive on row 3,
                            // leaving row 2 empty; a null string is written as an empty value
                            // through the ?? fallback.
                            var configSheet = wb.Worksheets.Add("Config");
                            configSheet.Cell(1, 1).Value = "Send:";
                            configSheet.Cell(1, 2).Value = testRecordModel.SendConfigStr??"";
                            configSheet.Cell(3, 1).Value = "Receive:";
                            configSheet.Cell(3, 2).Value = testRecordModel.ReceiveConfigStr ?? "";
                           
                        }
                        // Zero CSV: its first line is a header and is skipped; each later line
                        // must supply name, average, standard deviation and peak-to-peak, in that
                        // order.
                        string zeroFile = DataDir + $@"\Zero\zero.csv";
                        if (File.Exists(zeroFile))
                        {
                            string[] lines = File.ReadAllLines(zeroFile);
                            // A file holding only the header line, or nothing, adds no sheet.
                            if (lines.Length > 1)
                            {
                                ObservableCollection<CalcDataModel> zeroDatasList = new ObservableCollection<CalcDataModel>();
                                // Starting at 1 skips the header line.
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    // RemoveEmptyEntries drops blank fields, so a line such as
                                    // A,,2,3,4 splits into A,2,3,4 and 2 is read as the average.
                                    string[] calc = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    // Lines with fewer than four fields are skipped, and fields
                                    // past the fourth are ignored.
                                    if (calc.Length > 3)
                                    {
                                        CalcDataModel cal = new CalcDataModel();
                                        cal.Name = calc[0].Trim();
                                        cal.AverageValue = calc[1].Trim();
                                        cal.StandardDeviation = calc[2].Trim();
                                        cal.PeakToPeak = calc[3].Trim();
                                        zeroDatasList.Add(cal);
                                    }
                                }
                                // 再次检查列表是否有数据
                                if (zeroDatasList.Count > 0)
                                {
                                    // 采集图来源
                                    filePath = DataDir + $@"\Zero" + $@"\Zero.bmp";
                                    // filePath now names Zero\Zero.bmp under DataDir. The sheet is
                                    // created only after at least one line parsed, so no empty
                                    // zero sheet is produced.
                                    var zeroWorksheet = wb.Worksheets.Add("zero");
                                    // 设置表头
                                    zeroWorksheet.Cell("A1").Value = "Name";
                                    // Column D is headed Difference but is filled from the
                                    // PeakToPeak value.
                                    zeroWorksheet.Cell("B1").Value = "Average value";
                                    zeroWorksheet.Cell("C1").Value = "Standard deviation";
                                    zeroWorksheet.Cell("D1").Value = "Difference";

                                    // 填充数据行
                                    int row = 2;
                                    // Data starts on row 2 under the headers, one row per parsed
                                    // line, in file order.
                                    foreach (var item in zeroDatasList)
                                    {
                                        zeroWorksheet.Cell(row, 1).Value = item.Name;
                                        zeroWorksheet.Cell(row, 2).Value = item.AverageValue;
                                        zeroWorksheet.Cell(row, 3).Value = item.StandardDeviation;
                                        zeroWorksheet.Cell(row, 4).Value = item.PeakToPeak;
                                        row++;
                                    }

                                    // 设置整个表格的边框样式为细实线，将所有单元格收集在一起
                                    var dataRange3 = zeroWorksheet.Range($"A1:D{zeroDatasList.Count + 1}");
                                    // The range spans header and data, e.g. 3 parsed rows give
                                    // A1:D4; thin outside and inside borders together draw a full
                                    // grid over it.
                                    dataRange3.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                                    dataRange3.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                                    // Bold text and gray fill apply to the whole of row 1, not
                                    // just A1:D1.
                                    zeroWorksheet.Row(1).Style.Font.Bold = true;
                                    var headerRow4 = zeroWorksheet.Row(1);
                                    headerRow4.Style.Fill.BackgroundColor = XLColor.LightGray;

                                    // The picture is optional; its top-left corner is anchored in
                                    // column A two rows below the table, so with 3 data rows the
                                    // table ends on row 4, row 5 stays empty and the picture
                                    // starts at A6.
                                    if (File.Exists(filePath))
                                    {
                                        var picture = zeroWorksheet.AddPicture(filePath);
                                        // 将图片移动到Excel表格的指定单元格位置: 第一列，下一行
                                        picture.MoveTo(zeroWorksheet.Cell($"A{zeroDatasList.Count + 3}"));
                                    }
                                    // 自动调整列宽
                                    zeroWorksheet.Columns().AdjustToContents();
                                    
                                }
                            }
                        }

                        // Noise CSV has its own layout: after the header, each line supplies name,
                        // peak-to-peak and RMS, and only three columns are written.
                        string noiseFile = DataDir + $@"\Noise\noise.csv";
                        if (File.Exists(noiseFile))
                        {
                            string[] lines = File.ReadAllLines(noiseFile);
                            if (lines.Length > 1)
                            {
                                ObservableCollection<CalcDataModel> noiseDatasList1 = new ObservableCollection<CalcDataModel>();
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    string[] calc = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    // Lines with fewer than three fields are skipped; blank fields
                                    // are dropped before the count, as in the zero section.
                                    if (calc.Length > 2)
                                    {
                                        CalcDataModel cal = new CalcDataModel();
                                        cal.Name = calc[0].Trim();
                                        cal.PeakToPeak = calc[1].Trim();
                                        cal.Rms = calc[2].Trim();

                                        noiseDatasList1.Add(cal);
                                    }
                                }


                                // 再次检查列表是否有数据
                                if (noiseDatasList1.Count > 0)
                                {
                                    // 采集图来源
                                    var noiseFileImage = Path.Combine(DataDir + $@"\Noise", $"Noise.bmp");
                                    // Sheet named noise; column B is labelled Vpp and holds the
                                    // parsed PeakToPeak value.
                                    var noiseWorksheet = wb.Worksheets.Add("noise");
                                    // 设置表头
                                    noiseWorksheet.Cell("A1").Value = "Name";
                                    noiseWorksheet.Cell("B1").Value = "Vpp";
                                    noiseWorksheet.Cell("C1").Value = "RMS";
                                    // 填充数据行
                                    int row = 2;
                                    foreach (var item in noiseDatasList1)
                                    {
                                        noiseWorksheet.Cell(row, 1).Value = item.Name;
                                        noiseWorksheet.Cell(row, 2).Value = item.PeakToPeak;
                                        noiseWorksheet.Cell(row, 3).Value = item.Rms;
                                        row++;
                                    }

                                    // 设置整个表格的边框样式为细实线，将所有单元格收集在一起
                                    var dataRange3 = noiseWorksheet.Range($"A1:C{noiseDatasList1.Count + 1}");
                                    dataRange3.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                                    dataRange3.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                                    noiseWorksheet.Row(1).Style.Font.Bold = true;
                                    var headerRow4 = noiseWorksheet.Row(1);
                                    headerRow4.Style.Fill.BackgroundColor = XLColor.LightGray;

                                    // 自动调整列宽
                                    noiseWorksheet.Columns().AdjustToContents();
                                    // Picture is Noise\Noise.bmp under DataDir, anchored at
                                    // A{rows+3} like the zero picture; here the columns are
                                    // auto-fitted before it is inserted.
                                    if (File.Exists(noiseFileImage))
                                    {
                                        var picture = noiseWorksheet.AddPicture(noiseFileImage);
                                        // 将图片移动到Excel表格的指定单元格位置: 第一列，下一行
                                        picture.MoveTo(noiseWorksheet.Cell($"A{noiseDatasList1.Count + 3}"));
                                    }
                                }
                            }
                        }

                        // Keep-loading data: the CSV is keepLoading.csv while the picture is
                        // KeepLoading.bmp; parsing and layout match the zero section, with four
                        // fields per line and the header line skipped.
                        string keepLoadingFile = DataDir + $@"\KeepLoading\keepLoading.csv";
                        if (File.Exists(keepLoadingFile))
                        {
                            string[] lines = File.ReadAllLines(keepLoadingFile);
                            if (lines.Length > 1)
                            {
                                ObservableCollection<CalcDataModel> keepLoadingList = new ObservableCollection<CalcDataModel>();
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    string[] calc = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    // Same four-field requirement as the zero section, counted
                                    // after blank fields are dropped.
                                    if (calc.Length > 3)
                                    {
                                        CalcDataModel cal = new CalcDataModel();
                                        cal.Name = calc[0].Trim();
                                        cal.AverageValue = calc[1].Trim();
                                        cal.StandardDeviation = calc[2].Trim();
                                        cal.PeakToPeak = calc[3].Trim();

                                    
                                        keepLoadingList.Add(cal);        
                                    }
                                }
                                // 再次检查列表是否有数据
                                if (keepLoadingList.Count > 0)
                                {
                                    // 采集图来源
                                    filePath = DataDir + $@"\KeepLoading\KeepLoading.bmp";
                                    // Despite its name, zeroWorksheet here refers to the new
                                    // KeepLoading sheet.
                                    var zeroWorksheet = wb.Worksheets.Add("KeepLoading");
                                    // 设置表头
                                    zeroWorksheet.Cell("A1").Value = "Name";
                                    zeroWorksheet.Cell("B1").Value = "Average value";
                                    zeroWorksheet.Cell("C1").Value = "Standard deviation";
                                    zeroWorksheet.Cell("D1").Value = "Difference";

                                    // 填充数据行
                                    int row = 2;
                                    foreach (var item in keepLoadingList)
                                    {
                                        zeroWorksheet.Cell(row, 1).Value = item.Name;
                                        zeroWorksheet.Cell(row, 2).Value = item.AverageValue;
                                        zeroWorksheet.Cell(row, 3).Value = item.StandardDeviation;
                                        zeroWorksheet.Cell(row, 4).Value = item.PeakToPeak;
                                        row++;
                                    }

                                    // 设置整个表格的边框样式为细实线，将所有单元格收集在一起
                                    var dataRange3 = zeroWorksheet.Range($"A1:D{keepLoadingList.Count + 1}");
                                    dataRange3.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                                    dataRange3.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                                    zeroWorksheet.Row(1).Style.Font.Bold = true;
                                    var headerRow4 = zeroWorksheet.Row(1);
                                    headerRow4.Style.Fill.BackgroundColor = XLColor.LightGray;

                                    // Picture goes at column A two rows below the last data row,
                                    // as in the zero section.
                                    if (File.Exists(filePath))
                                    {
                                        var picture = zeroWorksheet.AddPicture(filePath);
                                        // 将图片移动到Excel表格的指定单元格位置: 第一列，下一行
                                        picture.MoveTo(zeroWorksheet.Cell($"A{keepLoadingList.Count + 3}"));
                                    }

                                    // 自动调整列宽
                                    zeroWorksheet.Columns().AdjustToContents();
                                }
                            }
                        }

                        // Summary temperature file for the whole record, giving a sheet named
                        // Temperature with the same four-field parsing and layout as zero. The
                        // per-index sheets further down read separate files from
                        // Temperature\{index} folders.
                        string temperatureFile = DataDir + $@"\Temperature\Temperature.csv";
                        if (File.Exists(temperatureFile))
                        {
                            string[] lines = File.ReadAllLines(temperatureFile);
                            if (lines.Length > 1)
                            {
                                ObservableCollection<CalcDataModel> temperatureDatasList = new ObservableCollection<CalcDataModel>();
                                for (int i = 1; i < lines.Length; i++)
                                {
                                    string[] calc = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                    if (calc.Length > 3)
                                    {
                                        CalcDataModel cal = new CalcDataModel();
                                        cal.Name = calc[0].Trim();
                                        cal.AverageValue = calc[1].Trim();
                                        cal.StandardDeviation = calc[2].Trim();
                                        cal.PeakToPeak = calc[3].Trim();
                                        temperatureDatasList.Add(cal);
                                    }
                                }
                                // 再次检查列表是否有数据
                                if (temperatureDatasList.Count > 0)
                                {
                                    // 采集图来源
                                    filePath = DataDir + $@"\Temperature" + $@"\Temperature.bmp";
                                    var temperatureWorksheet = wb.Worksheets.Add("Temperature");
                                    // 设置表头
                                    temperatureWorksheet.Cell("A1").Value ="Name";
                                    temperatureWorksheet.Cell("B1").Value = "Average value";
                                    temperatureWorksheet.Cell("C1").Value = "Standard deviation";
                                    temperatureWorksheet.Cell("D1").Value = "Difference";

                                    // 填充数据行
                                    int row = 2;
                                    foreach (var item in temperatureDatasList)
                                    {
                                        temperatureWorksheet.Cell(row, 1).Value = item.Name;
                                        temperatureWorksheet.Cell(row, 2).Value = item.AverageValue;
                                        temperatureWorksheet.Cell(row, 3).Value = item.StandardDeviation;
                                        temperatureWorksheet.Cell(row, 4).Value = item.PeakToPeak;
                                        row++;
                                    }

                                    // 设置整个表格的边框样式为细实线，将所有单元格收集在一起
                                    var dataRange3 = temperatureWorksheet.Range($"A1:D{temperatureDatasList.Count + 1}");
                                    dataRange3.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
                                    dataRange3.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                                    temperatureWorksheet.Row(1).Style.Font.Bold = true;
                                    var headerRow4 = temperatureWorksheet.Row(1);
                                    headerRow4.Style.Fill.BackgroundColor = XLColor.LightGray;

                                    // filePath here is Temperature\Temperature.bmp under DataDir.
                                    if (File.Exists(filePath))
                                    {
                                        var picture = temperatureWorksheet.AddPicture(filePath);
                                        // 将图片移动到Excel表格的指定单元格位置: 第一列，下一行
                                        picture.MoveTo(temperatureWorksheet.Cell($"A{temperatureDatasList.Count + 3}"));
                                    }
                                    // 自动调整列宽
                                    temperatureWorksheet.Columns().AdjustToContents();

                                }
                            }
                        }

                        // Increase-weight results come from a string on the record rather than a
                        // file. Records are separated by '/'; each is header:rows, where the
                        // header is comma-separated as position, direction, full scale, load
                        // error, full-scale error, own error, actual load, and rows are
                        // ';'-separated entries of name, before, after, difference and own-error
                        // percent.
                        if (!string.IsNullOrEmpty(testRecordModel.IncreaseWeightDataStr))
                        {
                            var increaseWeightSheet = wb.Worksheets.Add("Increase Weight");
                            // RemoveEmptyEntries drops empty records, so a trailing '/' adds
                            // nothing.
                            string[] weights = testRecordModel.IncreaseWeightDataStr.Split('/', StringSplitOptions.RemoveEmptyEntries);
                            int index = 1;
                            int row = 1;
                            foreach (string weight in weights)
                            {
                                // Each record opens with a label row numbered from 1, e.g. 第1次:,
                                // and row moves past it.
                                increaseWeightSheet.Cell(row++, 1).Value = $"第{index}次:";
                                // Splitting on ':' drops empty pieces; datas[0] is the header and
                                // datas[1], when present, holds the rows. A record without ':'
                                // still gets its label, info rows and table headers, just no data
                                // rows.
                                string[] datas = weight.Split(':', StringSplitOptions.RemoveEmptyEntries);
                                // positionInfo[0] is then passed to Convert.ToInt32, so it must be
                                // an integer string; otherwise a FormatException leaves WriteExcel
                                // through the outer catch and the workbook is not saved.
                                string[] positionInfo = datas[0].Split(',');
                                // 将position转换为int类型
                              
                                int position = Convert.ToInt32(positionInfo[0]);

                                // With fewer than seven header fields the two info rows stay
                                // empty, yet both rows are still reserved, so the table below
                                // starts on the same row either way.
                                if (positionInfo.Length >= 7)
                                {
                                    increaseWeightSheet.Cell(row, 1).Value = "测试方向:";
                                    increaseWeightSheet.Cell(row, 2).Value = positionInfo[1];
                                    increaseWeightSheet.Cell(row, 4).Value = "满量程:";
                                    increaseWeightSheet.Cell(row, 5).Value = positionInfo[2];

                                    increaseWeightSheet.Cell(row, 7).Value = "实际加载:";
                                    increaseWeightSheet.Cell(row, 8).Value = positionInfo[6];
                                }
                        
                                row++;
                                // Second info row: own error as given, full-scale and load errors
                                // with % appended.
                                if (positionInfo.Length >= 7)
                                {
                                    increaseWeightSheet.Cell(row, 1).Value = "自身误差:";
                                    increaseWeightSheet.Cell(row, 2).Value = positionInfo[5];
                                    increaseWeightSheet.Cell(row, 4).Value = "满量程误差:";
                                    increaseWeightSheet.Cell(row, 5).Value = positionInfo[4] + "%";
                                    increaseWeightSheet.Cell(row, 7).Value = "加载误差:";
                                    increaseWeightSheet.Cell(row, 8).Value = positionInfo[3] + "%";
                                }
                                // Two increments leave one empty row before the table header. For
                                // a record starting on row 1: label 1, info 2, errors 3, empty 4,
                                // headers 5, data from 6.
                                row++;
                                row++;

                                increaseWeightSheet.Cell(row, 1).Value = "名称";
                                increaseWeightSheet.Cell(row, 2).Value = "加载前";
                                increaseWeightSheet.Cell(row, 3).Value = "加载后";
                                increaseWeightSheet.Cell(row, 4).Value = "加载差值";
                                increaseWeightSheet.Cell(row, 5).Value = "自身误差%";
                                row++;



                                // 确保数组有足够的元素
                                if (datas.Length > 1)
                                {


                                    // Split without RemoveEmptyEntries, so a trailing ';' yields
                                    // an empty entry, which the field check below skips.
                                    string[] content = datas[1].Split(';');

                                    // 处理内容
                                    if (content.Length > 0)
                                    {
                                        foreach (string key in content)
                                        {
                                            string[] weightData = key.Split(',');
                                            // Entries need at least five fields; the fifth gets %
                                            // appended and any further fields are ignored.
                                            if (weightData.Length > 4)
                                            {
                                                increaseWeightSheet.Cell(row, 1).Value = weightData[0];
                                                increaseWeightSheet.Cell(row, 2).Value = weightData[1];
                                                increaseWeightSheet.Cell(row, 3).Value = weightData[2];
                                                increaseWeightSheet.Cell(row, 4).Value = weightData[3];
                                                increaseWeightSheet.Cell(row, 5).Value = weightData[4]+"%";
                                                row++;
                                            }
                                        }
                                    }
                                }
                                // Two empty rows follow the data, so with data on rows 6 and 7 the
                                // next record's label lands on row 10.
                                index++;
                                row++;
                                row++;
                            }
                            // 调整列宽
                            increaseWeightSheet.Columns().Width = 13;
                        }

                        //dll Direction 测试图片
                        string testDir = AppDomain.CurrentDomain.BaseDirectory + @"Test\";
                        // Pictures are always read from the base directory's Test\{Id} folder, in
                        // a subfolder spelled Diretion, independent of dataDir.
                        string DirectionDir = testDir + testRecordModel.Id+ @"\Diretion";
                        if (Directory.Exists(DirectionDir))
                        {
                            // Every file in the folder is inserted as a picture whatever its
                            // extension; Directory.GetFiles does not guarantee an order, so
                            // pictures may not follow file-name order.
                            var imageFiles = Directory.GetFiles(DirectionDir);
                            if (imageFiles.Length>0)
                            {
                                // An empty folder adds no sheet.
                                var directionSheet = wb.Worksheets.Add("diretion");
                                // 逐图片添加到Excel表格
                                int startRow = 1;
                                foreach (string imageFile in imageFiles)
                                {
                                    // Each picture takes three rows: a caption with the file name
                                    // without extension, the picture row, and an empty row, so
                                    // captions land on rows 1, 4, 7 and so on.
                                    directionSheet.Cell(startRow, 1).Value =Path.GetFileNameWithoutExtension(imageFile);
                                    startRow++;
                                    var picture = directionSheet.AddPicture(imageFile).MoveTo(directionSheet.Cell(startRow, 1));
                                    
                                    // Size is set after MoveTo, so the picture keeps its anchor
                                    // cell and is drawn at a fixed 650 by 400 pixels whatever the
                                    // source size.
                                    picture.Width = 650; // 设置宽度
                                    picture.Height = 400; // 设置高度
                                    // 0.75 is the points-per-pixel ratio at 96 DPI; the picture
                                    // row becomes 400 × 0.75 + 5 = 305 points high so the picture
                                    // fits inside it.
                                    double excelPointsToInches = 0.75;
                                    // 由于Excel中使用点（points）作为单位，需要将像素转换为点
                                    double newHeightPt = picture.Height * excelPointsToInches + 5; // +5磅额外空间
                                    directionSheet.Row(startRow).Height = newHeightPt; // 调整行高
                                    startRow++;
                                    startRow++;
                                }
                                directionSheet.Columns().AdjustToContents();
                            }
                        }

                        //Communication 通讯诊断图片
                        string communicationDir = AppDomain.CurrentDomain.BaseDirectory + @"Test\";
                        // DirectionDir is reused to hold the Communication folder path, which is
                        // likewise resolved under the base directory rather than dataDir.
                        DirectionDir = communicationDir + testRecordModel.Id + @"\Communication";
                        if (Directory.Exists(DirectionDir))
                        {
                            var imageFiles = Directory.GetFiles(DirectionDir);
                            if (imageFiles.Length > 0)
                            {
                                // The communication sheet has no captions: pictures sit on rows 1,
                                // 3, 5 and so on, each followed by one empty row, with the same
                                // fixed size and 305-point row height.
                                var directionSheet = wb.Worksheets.Add("communication");
                                // 逐图片添加到Excel表格
                                int startRow = 1;
                                foreach (string imageFile in imageFiles)
                                {

                                    var picture = directionSheet.AddPicture(imageFile).MoveTo(directionSheet.Cell(startRow, 1));

                                    picture.Width = 650; // 设置宽度
                                    picture.Height = 400; // 设置高度
                                    double excelPointsToInches = 0.75;
                                    // 由于Excel中使用点（points）作为单位，需要将像素转换为点
                                    double newHeightPt = picture.Height * excelPointsToInches + 5; // +5磅额外空间
                                    directionSheet.Row(startRow).Height = newHeightPt; // 调整行高
                                    startRow++;
                                    startRow++;
                                }
                                directionSheet.Columns().AdjustToContents();
                            }
                        }



                        //dll温漂 测试图片和数据
                        if (!string.IsNullOrEmpty(testRecordModel.TemperatureIndexStr))
                        {
                            // TemperatureIndexStr is a comma-separated list of index names, each
                            // naming a folder Temperature\{index} under the base directory's
                            // Test\{Id}. StringSplitOptions.None keeps empty items, so a doubled
                            // comma yields an empty index whose path is the Temperature folder
                            // itself.
                            string[] indexList = testRecordModel.TemperatureIndexStr.Split(',', StringSplitOptions.None);
                            foreach (var item in indexList)
                            {
                                string indexDir = AppDomain.CurrentDomain.BaseDirectory + @"Test\";
                                indexDir = indexDir + testRecordModel.Id +  @"\Temperature\"+ item;
                                if (Directory.Exists(indexDir))
                                {
                                    string temperaturePP=indexDir + $"\\TemperaturePP.csv";
                                    string temperature = indexDir + $"\\Temperature.csv";
                                    // Both Temperature.csv and TemperaturePP.csv must exist in the
                                    // index folder; otherwise that index adds no sheet.
                                    if (File.Exists(temperature)&& File.Exists(temperaturePP))
                                    {
                                        // Sheet name is Temperature followed by the index, e.g.
                                        // index 3 gives Temperature3. The sheet is added before
                                        // the file is read, so an empty Temperature.csv still
                                        // leaves an empty sheet.
                                        var temperatureWorksheet = wb.Worksheets.Add("Temperature"+item);
                                        int row = 1;
                                        string[] lines= File.ReadAllLines(temperature);
                                        // 添加表头
                                        if (lines.Length >0)
                                        {
                                            // 按逗号分割文件的第一行作为表头
                                            string[] headers = lines[0].Split(',', StringSplitOptions.None);
                                            if (headers.Length > 0)
                                            {
                                                // 按逗号分割文件的第一行作为表头
                                                for (int i = 0; i < headers.Length; i++)
                                                {
                                                    // The first line is copied as the header row
                                                    // starting at column A; empty fields are kept, so
                                                    // columns stay aligned with the data below.
                                                    temperatureWorksheet.Cell(row, i + 1).Value = headers[i];
                                                }

                                                // 增加行数
                                                row++;
                                                // 处理剩余的行数
                                                for (int curveRow = 1; curveRow < lines.Length; curveRow++)
                                                {
                                                    // 按逗号分割文件的每一行
                                                    string[] cells = lines[curveRow].Split(',', StringSplitOptions.None);
                                                    // Lines with fewer fields than the header are
                                                    // skipped without leaving a gap; longer lines are
                                                    // written in full, past the header columns.
                                                    if (cells.Length >= headers.Length)
                                                    {
                                                        // 添加数据到指定单元格
                                                        for (int col = 0; col < cells.Length; col++)
                                                        {
                                                            temperatureWorksheet.Cell(row, col + 1).Value = cells[col];
                                                        }
                                                        // 增加行数
                                                        row++;
                                                    }
                                                }
                                                // The Vpp block sits to the right of the table with
                                                // one empty column between: with 3 headers the data
                                                // fills A to C, D stays empty, Vpp: goes in E1 and
                                                // the names start in F.
                                                temperatureWorksheet.Cell(1, headers.Length + 2).Value = $"Vpp:";
                                                string[] tempLines = File.ReadAllLines(temperaturePP);
                                                // The header line of TemperaturePP.csv is skipped; a
                                                // file holding only that line leaves Vpp: with
                                                // nothing beside it.
                                                if (tempLines.Length > 1)
                                                {
                                                    ObservableCollection<NameValueModel> noiseDatasVpps = new ObservableCollection<NameValueModel>();
                                                    for (int i = 0; i < tempLines.Length; i++)
                                                    {
                                                        // Each later line contributes its first two fields
                                                        // as name and value; lines with fewer fields are
                                                        // skipped.
                                                        if(i!=0)
                                                        {
                                                            string[] value = tempLines[i].Split(',', StringSplitOptions.None);
                                                            if (value.Length > 1)
                                                            {
                                                                NameValueModel nv = new NameValueModel();
                                                                nv.Name = value[0];
                                                                nv.Value = value[1];
                                                                noiseDatasVpps.Add(nv);
                                                            }
                                                        }
                                                    }
                                                    if (noiseDatasVpps.Count > 0)
                                                    {
                                                        for (int i = 0; i < noiseDatasVpps.Count; i++)
                                                        {
                                                            // Names run across row 1 and values across row 2,
                                                            // one column per entry, sharing those rows with the
                                                            // table's header and first data row.
                                                            temperatureWorksheet.Cell(1, headers.Length + 3 +i).Value = noiseDatasVpps[i].Name;
                                                            temperatureWorksheet.Cell(2, headers.Length + 3 + i).Value =noiseDatasVpps[i].Value;
                                                        }
                                                        
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }




                            }
                        }
                        // Writes every added sheet back to the file the workbook was opened from.
                        wb.Save();

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors go to the caller unchanged; throw; keeps the original stack trace.
                throw;
               
            }
        }

        /// <summary>
        /// Builds the multi-station report at filePath, reading only from Test\{Id} under the base
        /// directory. After a Notes sheet like WriteExcel's, each subfolder of Multiple gets its
        /// own sheet on which the zero, noise, temperature, direction, increase-weight,
        /// keep-loading and communication sections are stacked top to bottom in that order. CSV
        /// lines are copied as they are, header line included, with no borders, styling or
        /// pictures.
        /// </summary>
        public void WriteDllExcel(string filePath, TestRecordModel testRecordModel)
        {
            try
            {
                // Same skip-if-present rule and placeholder-then-reopen sequence as WriteExcel; an
                // exception that escapes before the final Save leaves the placeholder-only file
                // behind.
                if (!File.Exists(filePath))
                {
                    using (var workbook = new XLWorkbook())
                    {
                        // 添加一个空的工作表以确保文件可以被打开
                        var emptySheet = workbook.Worksheets.Add("Sheet1");
                        workbook.SaveAs(filePath);
                    }
                    using (var wb = new XLWorkbook(filePath))
                    {
                        // 检查并删除默认工作表sheet1
                        var existingSheet = wb.Worksheets.FirstOrDefault(ws => ws.Name == "Sheet1");
                        if (existingSheet != null)
                        {
                            existingSheet.Delete();
                        }
                        string TestPath = AppDomain.CurrentDomain.BaseDirectory + @"Test\";
                        // Notes come from Test\{Id}\notes.txt; read errors are ignored and an
                        // empty file adds no sheet.
                        string notesFile = TestPath + testRecordModel.Id.ToString() + @"\notes.txt";
                        if (File.Exists(notesFile))
                        {
                            try
                            {
                                string notesContent = File.ReadAllText(notesFile);
                                if (!string.IsNullOrEmpty(notesContent))
                                {
                                    var notesSheet = wb.Worksheets.Add("Notes");
                                    notesSheet.Cell(1, 1).Value = notesContent;
                                }
                            }
                            catch (Exception ex)
                            {
                                // 忽略读取文件错误
                            }
                        }

                        //多工位测试
                        string multipleDir = AppDomain.CurrentDomain.BaseDirectory + @"Test\"+ testRecordModel.Id+ @"\Multiple";
                        // A record without a Multiple folder gets at most the Notes sheet.
                        if (Directory.Exists(multipleDir))
                        {
                            // Any exception inside the loop, such as a non-integer position or a
                            // sheet name Worksheets.Add rejects, ends processing of the remaining
                            // subfolders; the catch swallows it and the sheets filled so far are
                            // still saved below.
                            try

                            {
                                // Only direct subfolders are enumerated; deeper folders are
                                // reached only through the fixed subpaths below.
                                DirectoryInfo rootFolder = new DirectoryInfo(multipleDir);

                                foreach (var subFolder in rootFolder.GetDirectories())
                                {
                                    // The sheet takes the subfolder name unchanged; ClosedXML
                                    // rejects duplicate names, names longer than 31 characters and
                                    // characters Excel forbids, which sends control to the catch.
                                    var sheet1 = wb.Worksheets.Add(subFolder.Name);

                                    // index is the current row and start the current column; each
                                    // CSV section writes its label in column 1, then its lines
                                    // from column 2 onward, one row per line.
                                    int start = 1;
                                    int index = 1; 
                                    //零漂
                                    string zeroFile = subFolder.FullName + $@"\Zero\zero.csv";
                                    if (File.Exists(zeroFile))
                                    {
                                        string[] lines = File.ReadAllLines(zeroFile);
                                        if (lines.Length > 1)
                                        {
                                            // Every line is copied, header included. For a
                                            // three-line zero.csv: 零漂: goes in A1, the lines fill
                                            // rows 1 to 3 from column B, index ends at 4 and the
                                            // blank-row step makes the next section start on row
                                            // 5.
                                            sheet1.Cell(index, start++).Value = "零漂:";
                                            int start1 = start;
                                            for (int i = 0; i < lines.Length; i++)
                                            {
                                                // RemoveEmptyEntries drops blank fields, so in a
                                                // line with an empty field every later value is
                                                // written one column further left than its header.
                                                string[] str = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                                foreach (var item in str)
                                                {
                                                    sheet1.Cell(index, start1++).Value = item;
                                                }
                                                index++;
                                                start1 = start;
                                            }
                                            // One empty row separates sections, and start returns
                                            // to column 1 for the next label; a file with at most
                                            // one line writes nothing and adds no gap.
                                            index++;
                                            start = 1;
                                        }
                                    }


                                    //噪声
                                    string noiseFile = subFolder.FullName + $@"\Noise\noise.csv";
                                    // Noise section, read from Noise\noise.csv and copied the same
                                    // way as the zero section.
                                    if (File.Exists(noiseFile))
                                    {
                                        string[] lines = File.ReadAllLines(noiseFile);
                                        if (lines.Length > 1)
                                        {
                                            sheet1.Cell(index, start++).Value = "噪声:";
                                            int start1 = start;
                                            for (int i = 0; i < lines.Length; i++)
                                            {
                                                string[] str = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                                foreach (var item in str)
                                                {
                                                    sheet1.Cell(index, start1++).Value = item;
                                                }
                                                index++;
                                                start1 = start;
                                            }
                                            index++;
                                            start = 1;
                                        }
                                    }



                                    //温漂
                                    string temperatureFile = subFolder.FullName + $@"\Temperature\Temperature.csv";
                                    // Temperature and direction differ in one point: the empty-row
                                    // step sits outside the line-count check, so a file holding
                                    // only a header line still adds one empty row.
                                    if (File.Exists(temperatureFile))
                                    {
                                        string[] lines = File.ReadAllLines(temperatureFile);
                                        if (lines.Length > 1)
                                        {
                                            sheet1.Cell(index, start++).Value = "温漂:";
                                            int start1 = start;
                                            for (int i = 0; i < lines.Length; i++)
                                            {
                                                string[] str = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                                foreach (var item in str)
                                                {
                                                    sheet1.Cell(index, start1++).Value = item;
                                                }
                                                index++;
                                                start1 = start;
                                            }
                                        }
                                        index++;
                                        start = 1;
                                    }


                                    //方向 

                                    string directionFile = subFolder.FullName + $@"\Direction\direction.csv";
                                    // Direction is read from Direction\direction.csv in the
                                    // subfolder and laid out like the temperature section.
                                    if (File.Exists(directionFile))
                                    {
                                        string[] lines = File.ReadAllLines(directionFile);
                                        if (lines.Length > 1)
                                        {
                                            sheet1.Cell(index, start++).Value = "方向:";
                                            int start1 = start;
                                            for (int i = 0; i < lines.Length; i++)
                                            {
                                                string[] str = lines[i].Split(',',StringSplitOptions.RemoveEmptyEntries);
                                                foreach (var item in str)
                                                {
                                                    sheet1.Cell(index, start1++).Value = item;
                                                }
                                                index++;
                                                start1 = start;
                                            }
                                        }
                                        index++;
                                        start = 1;
                                    }


                                    //增重
                                    string increaseWeightFile = subFolder.FullName + $@"\IncreaseWeight\IncreaseWeight.txt";
                                    // Increase-weight text uses the same '/'-separated record
                                    // format as IncreaseWeightDataStr in WriteExcel and the same
                                    // layout in columns A to H, but here a record with no rows
                                    // part after ':' is skipped entirely.
                                    if (File.Exists(increaseWeightFile))
                                    {

                                        // The whole file is read as one string, so line breaks are
                                        // not separators and stay inside whichever field they fall
                                        // in.
                                        string[] weights = File.ReadAllText(increaseWeightFile).Split('/', StringSplitOptions.RemoveEmptyEntries);

                                        int wcount = 1;
                                        foreach (string weight in weights)
                                        {
                                            string[] parts = weight.Split(':', StringSplitOptions.RemoveEmptyEntries);
                                            if (parts.Length > 1)
                                            {
                                                // The 第N次加载: counter only advances for records that
                                                // passed the ':' check.
                                                sheet1.Cell(index++, 1).Value ="第"+wcount+"次加载:" ;
                                                // positionInfo[0] then goes through Convert.ToInt32;
                                                // a non-integer value throws and is caught by the
                                                // subfolder catch, ending the export of the
                                                // remaining subfolders.
                                                string[] positionInfo = parts[0].Split(',');
                                                // 将position转换为int类型
                                                int position = Convert.ToInt32(positionInfo[0]);

                                                // With fewer than seven header fields both info rows
                                                // stay empty but still take their rows, so the table
                                                // starts on the same row either way.
                                                if (positionInfo.Length >= 7)
                                                {
                                                    sheet1.Cell(index, 1).Value = "测试方向:";
                                                    sheet1.Cell(index, 2).Value = positionInfo[1];
                                                    sheet1.Cell(index, 4).Value = "满量程:";
                                                    sheet1.Cell(index, 5).Value = positionInfo[2];
                                                    sheet1.Cell(index, 7).Value ="实际加载:" ;
                                                    sheet1.Cell(index, 8).Value = positionInfo[6];
                                                }
                                         
                                                index++;
                                                if (positionInfo.Length >= 7)
                                                {
                                                    sheet1.Cell(index, 1).Value ="自身误差:" ;
                                                    sheet1.Cell(index, 2).Value = positionInfo[5];
                                                    sheet1.Cell(index, 4).Value = "满量程误差:";
                                                    sheet1.Cell(index, 5).Value = positionInfo[4] + "%";
                                                    sheet1.Cell(index, 7).Value = "加载误差:";
                                                    sheet1.Cell(index, 8).Value = positionInfo[3] + "%";
                                                }
                                                index++;
                                                // Leaves one empty row before the table header, as
                                                // in WriteExcel.
                                                index++;

                                                sheet1.Cell(index, 1).Value ="名称" ;
                                                sheet1.Cell(index, 2).Value = "加载前";
                                                sheet1.Cell(index, 3).Value = "加载后";
                                                sheet1.Cell(index, 4).Value = "加载差值";
                                                sheet1.Cell(index, 5).Value = "自身误差%";
                                                index++;



                                                // 确保数组有足够的元素
                                                if (parts.Length > 1)
                                                {


                                                    // Splitting on ';' keeps empty entries; an empty or
                                                    // short entry fails the five-field check and is
                                                    // skipped.
                                                    string[] content = parts[1].Split(';');

                                                    // 处理内容
                                                    if (content.Length > 0)
                                                    {
                                                       foreach (var key in content)
                                                       {
                                                            string[] weightData = key.Split(',');
                                                            if (weightData.Length > 4)
                                                            {
                                                                sheet1.Cell(index, 1).Value = weightData[0];
                                                                sheet1.Cell(index, 2).Value = weightData[1];
                                                                sheet1.Cell(index, 3).Value = weightData[2];
                                                                sheet1.Cell(index, 4).Value = weightData[3];
                                                                sheet1.Cell(index, 5).Value = weightData[4]+"%";
                                                                index++;
                                                            }
                                                       }
                                                   }
                                                }

                                                // Two empty rows separate records; the following
                                                // section continues from index, with start still at
                                                // column 1.
                                                index++;
                                                index++;
                                                wcount++;
                                            }
                                        }
                                        // A fixed width of 13 applies to every column of this
                                        // subfolder's sheet, including columns used by the other
                                        // sections.
                                        sheet1.Columns().Width = 13;

                                    }

                                    //保持加载
                                    string keepLoadingFile = subFolder.FullName + $@"\KeepLoading\keepLoading.csv";
                                    if (File.Exists(keepLoadingFile))
                                    {
                                        string[] lines = File.ReadAllLines(keepLoadingFile);
                                        if (lines.Length > 1)
                                        {
                                            sheet1.Cell(index, start++).Value = "保持加载:";
                                            int start1 = start;
                                            for (int i = 0; i < lines.Length; i++)
                                            {
                                                string[] str = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                                foreach (var item in str)
                                                {
                                                    sheet1.Cell(index, start1++).Value = item;
                                                }
                                                index++;
                                                start1 = start;
                                            }
                                            index++;
                                            start = 1;
                                        }
                                    }

                                    //通讯
                                    string communicationFile = subFolder.FullName +  @"\Communication";
                                    if (Directory.Exists(communicationFile))
                                    {
                                        // Only .csv files directly in Communication are read, each
                                        // becoming its own section labelled with the file name
                                        // without extension; GetFiles gives no guaranteed order.
                                        string[] files=Directory.GetFiles(communicationFile, "*.csv", SearchOption.TopDirectoryOnly);
                                        foreach (var file in files)
                                        {
                                            string[] lines = File.ReadAllLines(file);
                                            if (lines.Length > 1)
                                            {
                                                string fileName = Path.GetFileNameWithoutExtension(file);
                                                sheet1.Cell(index, start++).Value = fileName;
                                                int start1 = start;
                                                for (int i = 0; i < lines.Length; i++)
                                                {
                                                    string[] str = lines[i].Split(',', StringSplitOptions.RemoveEmptyEntries);
                                                    foreach (var item in str)
                                                    {
                                                        sheet1.Cell(index, start1++).Value = item;
                                                    }
                                                    index++;
                                                    start1 = start;
                                                }
                                                // Each communication file gets an empty row after it
                                                // and resets start, so the next file's label again
                                                // lands in column 1.
                                                index++;
                                                start = 1;
                                            }
                                        }

                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                // 忽略错误
                            }
                        }
                        // Save runs even when the subfolder loop ended early, keeping whatever was
                        // written up to the failure.
                        wb.Save();
                    }
                 }
            }
            catch (Exception ex)
            {
                // Only exceptions outside the inner catches arrive here, and they go to the caller
                // unchanged.
                throw;

            }
        }
    }
}
