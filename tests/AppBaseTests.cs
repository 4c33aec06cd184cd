/*
 * Drives the application's non-WPF classes against real back ends: SQLite and MariaDB record
 * stores, the matrix string comparer, the six-channel zero-drift calculation, Excel reports read
 * back with ClosedXML, INI files, the Modbus CRC and a TCP server for force-torque frames. The two
 * database helpers are shared singletons, so these tests key their rows with fresh GUID-based
 * serials and SIDs to keep rows from earlier runs out of the checks. Files go either under the
 * output folder, where the code looks for them, or under the temp folder with unique names.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using ClosedXML.Excel;
using MySql.Data.MySqlClient;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Common.AlgorithmCalc;
using Wpf.Ui.Demo.Simple.DataAccess;
using Wpf.Ui.Demo.Simple.Models;

// Part 002's data access and common classes, which touch no WPF type. Paths the code builds with "\\"
// name, off Windows, a file beside the output folder; the tests put their files at exactly those paths.
public class AppBaseTests
{
    /// <summary>
    /// Output folder of the test run; the schema and the per-station folders are placed relative to
    /// it because the code under test builds its paths from there.
    /// </summary>
    static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;

    [Fact]
    public void SqliteHelper_InitCreatesTheTableFromTheShippedSchema_ThenInsertsListsUpdatesAndDeletes()
    {
        // Overwrite is true so a copy left by an earlier run doesn't make File.Copy throw.
        File.Copy(Path.Combine(Base, "tables", "tables.sql"), Base + "tables\\tables.sql", true);
        var db = SqliteHelper.Instance;
        // Init has to come before the record calls, since the table they use is created from the
        // schema file copied above.
        Assert.True(db.Init());

        var record = new TestRecordModel { Model = "M3813", SerialNumber = "SN-" + Guid.NewGuid().ToString("N"), TestTime = new DateTime(2024, 5, 6, 7, 8, 9) };
        record.Id = db.InsertTestRecord(record);
        Assert.True(record.Id > 0);
        // First() relies on that order: the record just inserted must be the newest one in the
        // table.
        TestRecordModel stored = db.GetAllTestRecords().First();                      // newest first
        Assert.Equal((record.Id, record.SerialNumber, record.TestTime), (stored.Id, stored.SerialNumber, stored.TestTime));
        // KeepLoadingSamplingFrequency is left at its default, so this checks that a field the
        // test never set still round-trips.
        Assert.Equal(record.KeepLoadingSamplingFrequency, stored.KeepLoadingSamplingFrequency);

        record.Notes = "checked";
        record.MaxTemperature = 61.5;
        // The result is the number of rows changed; 1 means the update found the record by its Id.
        Assert.Equal(1, db.UpdateTestRecord(record));
        stored = db.GetAllTestRecords().Single(r => r.Id == record.Id);
        Assert.Equal(("checked", 61.5), (stored.Notes, stored.MaxTemperature));

        Assert.Equal(1, db.DeleteTestRecord(record.Id));
        Assert.DoesNotContain(db.GetAllTestRecords(), r => r.Id == record.Id);
    }

    // Needs the MariaDB that .ci/run starts on 127.0.0.1 with MysqlMatrixHelper's database, user and table.
    [Fact]
    public void MysqlMatrixHelper_StoresAMatrixForAnSnAndReadsItBackNewestFirst()
    {
        var db = MysqlMatrixHelper.Instance;
        db.Init("127.0.0.1");
        // The SID is "SID" plus 16 hex digits, new each run, so the read below can only see the
        // two rows written here.
        string sid = "SID" + Guid.NewGuid().ToString("N").Substring(0, 16);
        // The older row goes in by raw SQL with a fixed old RecordTime and device "old", so the
        // row InsertRecord adds next is expected ahead of it in the result.
        Assert.True(db.ExecuteNonQuery("INSERT INTO MatrixRecord (SID, Matrix, RecordTime, DeviceNumber) VALUES (@SID, @Matrix, @RecordTime, @DeviceNumber)",
            new MySqlParameter("@SID", sid), new MySqlParameter("@Matrix", "ACK+DCPM=(9,9)"),
            new MySqlParameter("@RecordTime", "2020-01-01 00:00:00"), new MySqlParameter("@DeviceNumber", "old")));

        Assert.True(db.InsertRecord(new MatrixRecord { SID = sid, Matrix = "ACK+DCPM=(1,0),(0,1)", DeviceNumber = "D7" }));

        Assert.True(db.GetAllMatrixRecord(sid, out var records));
        // Index counts up from the oldest row, so with the newest listed first the indexes run 2,
        // then 1.
        Assert.Equal(new[] { ("ACK+DCPM=(1,0),(0,1)", "D7", 2), ("ACK+DCPM=(9,9)", "old", 1) },
            records.Select(r => (r.Matrix, r.DeviceNumber, r.Index)));
        Assert.All(records, r => Assert.Equal(sid, r.SID));
    }

    /// <summary>
    /// Values are compared as numbers, so 1.0 equals 1; extra columns in the reading pass only when
    /// they are zero, while a changed value, a missing row, a non-number or an empty reading fails.
    /// </summary>
    [Theory]
    [InlineData("ACK+DCPM=(1,2,3),(4,5,6)", "ACK+DCPM=(1.0,2,3),(4,5,6.000)", true)]
    [InlineData("ACK+DCPM=(1,2),(4,5)", "ACK+DCPM=(1,2,0),(4,5,0)", true)]             // extra columns of zeros
    [InlineData("ACK+DCPM=(1,2),(4,5)", "ACK+DCPM=(1,2,0.5),(4,5,0)", false)]
    [InlineData("ACK+DCPM=(1,2,3),(4,5,6)", "ACK+DCPM=(1,2,3),(4,5,7)", false)]
    [InlineData("ACK+DCPM=(1,2,3),(4,5,6)", "ACK+DCPM=(1,2,3)", false)]                // row missing
    [InlineData("ACK+DCPM=(1,2,3)", "ACK+DCPM=(1,x,3)", false)]
    [InlineData("ACK+DCPM=(1,2,3)", "", false)]
    public void DataParser_ParseAndCompare_AcceptsEqualMatricesOnly(string stored, string read, bool valid)
    {
        var result = new DataParser().ParseAndCompare(stored, read);
        Assert.Equal(valid, result.IsValid);
        // ErrorMessage is empty exactly when the matrices match, and holds text whenever they
        // don't.
        Assert.Equal(valid, result.ErrorMessage == "");
    }

    [Fact]
    public void DynAdjZero6_Calc_FlagsAStepInFxAndSettlesAfterIt()
    {
        // 200 Hz: 300 points fill the start buffer, then 2 s flat, a step of 1 in Fx, 3 s flat.
        var items = Enumerable.Range(0, 1300).Select(i => new SensorCalcItem { FX = i < 700 ? 1f : 2f, FY = 0.5f, FZ = -3f }).ToList();
        // 3000 is the long-stable time of 3 s in milliseconds, as 12000 is 12 s further down;
        // items is passed by ref.
        var calc = new DynAdjZero6(200, 900, 900, 3000, 900, ref items);

        Assert.True(calc.Calc(out var data));

        // Six series come back, each as long as the input: the test reads series 0 as Fx's fast
        // delta and series 3 as Fx's distance from the line, while series 1, 2, 4 and 5 stay zero
        // because Fy and Fz never change.
        Assert.Equal(6, data.Count);
        Assert.All(data, series => Assert.Equal(items.Count, series.Count));
        // Before the step at point 700 (3.5 s at 200 Hz) every series is zero to six decimals.
        Assert.All(data, series => Assert.All(series.Take(700), v => Assert.Equal(0, v, 6)));   // flat: no delta, on the line
        Assert.True(data[0].Skip(700).Max() > 0.15);                                          // over the fast-delta threshold
        Assert.True(data[3].Skip(700).Max() > 0.025);                                         // off the line
        Assert.All(data.Skip(1).Take(2).Concat(data.Skip(4)), series => Assert.All(series, v => Assert.Equal(0, v, 6)));
        // The last point comes 600 points (3 s) after the step, and by then both Fx series must
        // have fallen back to zero.
        Assert.Equal(0, data[0].Last(), 6);
        Assert.Equal(0, data[3].Last(), 6);

        // A long-stable time of 12 s asks for more points than the ring buffer holds.
        Assert.True(new DynAdjZero6(200, 900, 900, 12000, 900, ref items).Calc(out _));
    }

    [Fact]
    public void ExcelHelper_WriteExcel_WritesTheRecordsReport()
    {
        // A unique temp folder, removed at the end, holds both the data folder and the report.
        string dir = Path.Combine(Path.GetTempPath(), "report" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string dataDir = Path.Combine(dir, "12");
        // One header row and one row per channel; the zero sheet takes the rows as they are, so
        // Fy's Std of 0.003 is expected at row 3, column 3.
        File.WriteAllText(dataDir + "\\Zero\\zero.csv", "Name,Average,Std,PP\nFx,0.01,0.002,0.005\nFy,0.02,0.003,0.006\n");
        // SendConfigStr is expected in the Config sheet at row 1, column 2; WriteExcel splits
        // IncreaseWeightDataStr into the cells checked below, and 0.5 and 0.1 are expected back as
        // percentages.
        var record = new TestRecordModel { Id = 12, SendConfigStr = "AT+SMPR=1000", IncreaseWeightDataStr = "2,Fx,100,0.5,0.2,0.1,98:Fx,0,98,98,0.1/" };
        string file = Path.Combine(dir, "report.xlsx");

        new ExcelHelper().WriteExcel(file, record, dataDir);

        using var book = new XLWorkbook(file);
        // Exactly three sheets, in this order.
        Assert.Equal(new[] { "Config", "zero", "Increase Weight" }, book.Worksheets.Select(s => s.Name));
        Assert.Equal("AT+SMPR=1000", book.Worksheet("Config").Cell(1, 2).GetString());
        Assert.Equal(("Fy", "0.003"), (book.Worksheet("zero").Cell(3, 1).GetString(), book.Worksheet("zero").Cell(3, 3).GetString()));
        var weight = book.Worksheet("Increase Weight");
        Assert.Equal(("Fx", "98", "0.5%"), (weight.Cell(2, 2).GetString(), weight.Cell(2, 8).GetString(), weight.Cell(3, 8).GetString()));
        Assert.Equal(("Fx", "0.1%"), (weight.Cell(6, 1).GetString(), weight.Cell(6, 5).GetString()));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ExcelHelper_WriteDllExcel_WritesOneSheetPerStation()
    {
        // A random id keeps this run's Test folder apart from others; WriteDllExcel is given only
        // the record's Id and has to find the station folders from it.
        int id = Random.Shared.Next(100000, int.MaxValue);
        string multiple = Base + "Test\\" + id + "\\Multiple";
        string station = Path.Combine(multiple, "Slave1");
        Directory.CreateDirectory(station);
        // Noise data for station Slave1; one sheet named after each station folder under Multiple
        // is expected.
        File.WriteAllText(station + "\\Noise\\noise.csv", "Name,Vpp\nFx,0.004\n");
        string file = Path.Combine(Path.GetTempPath(), id + ".xlsx");

        new ExcelHelper().WriteDllExcel(file, new TestRecordModel { Id = id });

        using (var book = new XLWorkbook(file))
        {
            var sheet = book.Worksheets.Single();
            Assert.Equal("Slave1", sheet.Name);
            // The sheet starts with a label in A1 and the CSV beside it from column 2, so Vpp of
            // 0.004 lands at row 2, column 3.
            Assert.Equal(("噪声:", "Name", "0.004"), (sheet.Cell(1, 1).GetString(), sheet.Cell(1, 2).GetString(), sheet.Cell(2, 3).GetString()));
        }
        File.Delete(file);
        Directory.Delete(multiple, true);
    }

    [Fact]
    public void IniParserHelper_WritesSectionsThatANewReaderGetsBack()
    {
        // The GUID folder doesn't exist yet; the writes are still expected to succeed.
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config.ini");
        var ini = new IniParserHelper(file);
        Assert.True(ini.WriteString("Config", "MysqlIp", "10.0.0.5"));
        Assert.True(ini.WriteInt("Config", "Language", 1));
        Assert.True(ini.WriteBool("DisPlay", "CH1", false));
        // Writing the same key again replaces its value, so the second reader sees 127.0.0.1.
        Assert.True(ini.WriteString("Config", "MysqlIp", "127.0.0.1"));

        var again = new IniParserHelper(file);
        Assert.Equal(("127.0.0.1", 1, false), (again.ReadString("Config", "MysqlIp", "x"), again.ReadInt("Config", "Language", 0), again.ReadBool("DisPlay", "CH1", true)));
        Assert.Equal(("x", 7, true), (again.ReadString("Config", "Nope", "x"), again.ReadInt("Nope", "Language", 7), again.ReadBool("Config", "MysqlIp", true)));
        // ParseIniFile maps section, then key, to the raw text, so the int written as 1 reads as
        // "1".
        Assert.Equal("1", IniParserHelper.ParseIniFile(file)["Config"]["Language"]);
        Directory.Delete(Path.GetDirectoryName(file), true);
    }

    [Fact]
    public void ControlCylinder485_CalculateCrc16Modbus_GivesTheModbusCheckValue()
    {
        var cylinder = new ControlCylinder485();
        // Starting at offset 1 skips the leading '#', leaving the nine ASCII digits of the
        // standard CRC check string.
        byte[] bytes = "#123456789"u8.ToArray();
        // 0x4B37 is the standard CRC-16/MODBUS check value for "123456789".
        Assert.Equal(0x4B37, cylinder.CalculateCrc16Modbus(bytes, 1, 9));
        // A Modbus read request for one register; its CRC 0x0A84 goes on the wire low byte first,
        // as 84 0A.
        Assert.Equal(0x0A84, cylinder.CalculateCrc16Modbus(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0, 0 }, 0, 6));
        // Offset 2 plus 9 bytes runs past the 10-byte array, which gives 0 instead of an
        // exception.
        Assert.Equal(0, cylinder.CalculateCrc16Modbus(bytes, 2, 9));                   // past the end
    }

    [Fact]
    public void TCPServerSOEM_AcceptsAClientAndHandsOnItsForceFrames()
    {
        // FreePort, shared with RenroNoTests, picks a TCP port nothing listens on.
        int port = RenroNoTests.FreePort(SocketType.Stream, ProtocolType.Tcp);
        var server = new TCPServerSOEM();
        var connected = new BlockingCollection<string>();
        var frames = new BlockingCollection<ForceTorqueDataFloat>();
        server.TcpClientConnected += (_, ip) => connected.Add(ip);
        server.SOEMDataDataReceived += frame => { frames.Add(frame); return true; };
        server.Start(port);
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            Assert.True(connected.TryTake(out string ip, 2000));
            Assert.Equal("127.0.0.1", ip);

            // The force fields travel as the raw bits of floats, so the server has to turn them
            // back into floats; Status 8 is the state read back below.
            var frame = new ForceTorqueData { DataNo = 7, Fx = BitConverter.SingleToUInt32Bits(1.5f), Mz = BitConverter.SingleToUInt32Bits(-2.25f), Status = 8 };
            byte[] bytes = new byte[Marshal.SizeOf<ForceTorqueData>()];
            // Writes the struct's bytes as laid out in memory, filling the buffer sized by Marshal
            // above.
            MemoryMarshal.Write(bytes, in frame);
            client.GetStream().Write(bytes);

            Assert.True(frames.TryTake(out var received, 2000));
            Assert.Equal((7, 1.5f, -2.25f), (received.DataNo, received.Fx, received.Mz));
            // Slave 0's state comes from the frame's Status field, here 8.
            Assert.Equal("OP", server.GetSlaveStatus(0));
        }
        finally
        {
            // Stop is in finally so a failed assertion doesn't leave the listener holding the
            // port.
            server.Stop();
        }
    }
}
