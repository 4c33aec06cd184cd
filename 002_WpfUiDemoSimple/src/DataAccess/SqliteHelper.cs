/*
 * Keeps one shared SQLite connection behind a singleton and runs schema setup plus TestRecord
 * reads and writes over it. Init must run first: it opens the connection, executes the tables.sql
 * script from the application folder, then adds any columns listed in addColum.ini that the tables
 * lack. ExecuteNonQuery makes up to three attempts and reopens the connection between them, while
 * the query, insert, update and delete methods use the connection as it stands. Reads map columns
 * by ordinal and writes bind the same fields by name, so the three TestRecord methods must change
 * together with the table.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Wpf.Ui.Demo.Simple.Common;
using Wpf.Ui.Demo.Simple.Models;
using System;
using Microsoft.Data.Sqlite;

namespace Wpf.Ui.Demo.Simple.DataAccess
{
    internal class SqliteHelper
    {
        /// <summary>
        /// Created once when the type initializes, and the private constructor stops outside code
        /// from making another, so every caller shares mConnection.
        /// </summary>
        private static readonly SqliteHelper instance = new SqliteHelper();
        /// <summary>
        /// Null until InitializeConnection runs, and every command method uses this one connection,
        /// so no query can run before Init.
        /// </summary>
        private SqliteConnection mConnection = null;
        private string mConnectionString = null;
        private readonly object _lockObject = new object();

        /// <summary>
        /// Counts total attempts, not extra retries: with 3, a failing operation is tried three
        /// times in all.
        /// </summary>
        private const int mMaxRetryCount = 3;
        private SqliteHelper()
        {
            mConnectionString = "Data Source=iDAS RD.db";
        }

        public static SqliteHelper Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Builds a fresh connection on each attempt and returns true as soon as Open succeeds. A
        /// failed attempt closes any half-open connection before the next one. After the third
        /// failure it returns false, and mConnection still holds the last unopened object.
        /// </summary>
        private bool InitializeConnection()
        {
            int retryCount = 0;

            while (retryCount < mMaxRetryCount)
            {
                try
                {
                    mConnection = new SqliteConnection(mConnectionString);
                    mConnection.Open();
                    break;
                }
                catch (Exception ex)
                {
                    retryCount++;
                    if (retryCount == mMaxRetryCount)
                    {
                        return false;
                    }
                    if (mConnection != null)
                    {
                        if (mConnection.State != System.Data.ConnectionState.Closed)
                        {
                            mConnection.Close();
                        }
                    }
                }
            }

            return true;
        }

        public bool Init()
        {
            InitializeConnection();

            // BaseDirectory is the running application's folder and ends with a separator, so the
            // script is expected in a tables subfolder beside the executable.
            string initSqlPath = AppDomain.CurrentDomain.BaseDirectory + @"tables\tables.sql";
            ExecuteSqlFile(initSqlPath);

            ExecuteAddColumn();

            // Returns true whatever happened, because neither the open result nor the outcome of
            // the script and column steps is checked.
            return true;
        }

        /// <summary>
        /// Reads the whole file as UTF-8 and sends it as one command text, so a multi-statement
        /// script runs in a single call. It returns false only when the file is missing, and it
        /// still returns true when ExecuteNonQuery reports -1.
        /// </summary>
        public bool ExecuteSqlFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }
            string sql = File.ReadAllText(filePath, Encoding.UTF8);
            ExecuteNonQuery(sql);
            return true;
        }

        /// <summary>
        /// Returns the affected-row count from the first attempt that succeeds. After a failure it
        /// closes and reopens the connection and tries again, and three failed attempts give -1.
        /// Example: one failure then a success means one reconnect, and the second attempt's row
        /// count is returned.
        /// </summary>
        public int ExecuteNonQuery(string sql)
        {
            int retryCount = 0;
            while (retryCount < mMaxRetryCount)
            {
                try
                {
                    using (var command = new SqliteCommand(sql, mConnection))
                    {
                        return command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    retryCount++;
                    if (retryCount == mMaxRetryCount)
                    {
                        return -1;
                    }
                    if (mConnection != null)
                    {
                        if (mConnection.State != System.Data.ConnectionState.Closed)
                        {
                            mConnection.Close();
                        }
                    }
                    // The reconnect result is not checked. If reopening fails, the next attempt
                    // fails too and counts toward the limit.
                    InitializeConnection();
                }
            }
            return 0;
        }

        public bool ExecuteAddColumn() {
            string iniFilePath = AppDomain.CurrentDomain.BaseDirectory + @"tables\addColum.ini";
            if (File.Exists(iniFilePath))
            {
                Dictionary<string, Dictionary<string,string>> dic = IniParserHelper.ParseIniFile(iniFilePath);
                if(dic.Count > 0)
                {
                    foreach (var sectionPair in dic)
                    {
                        foreach (var keyValuePair in sectionPair.Value)
                        {
                            if(!CheckColumnExists(sectionPair.Key, keyValuePair.Key))
                            {
                                AddColumn(sectionPair.Key, keyValuePair.Key,keyValuePair.Value);
                            }
                        }
                    }
                }
            }
            

            return true;
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any quote inside it, so my"tab becomes
        /// "my""tab". A null name is treated as empty and yields just a pair of quotes.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        public bool CheckColumnExists(string tableName, string columnName)
        {
            using (var command = new SqliteCommand($"PRAGMA table_info({QuoteIdentifier(tableName)})", mConnection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = reader.GetString(1);
                    if (name.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        } 

        public void AddColumn(string tableName, string columnName, string columnType)
        { 
            // Only the table and column names are quoted, while columnType is appended as written,
            // so it may carry a type plus further clauses. SQLite places the added column after
            // the existing ones, so no ordinal read by GetAllTestRecords moves.
            using (var command = new SqliteCommand($"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {QuoteIdentifier(columnName)} {columnType}", mConnection))
            {
                command.ExecuteNonQuery();
            }
        }
         

        // TestRecord 相关操作
        public ObservableCollection<TestRecordModel> GetAllTestRecords()
        {
            var records = new ObservableCollection<TestRecordModel>();

            // Rows come back newest first by id. Each field is read by ordinal 0 through 28 of
            // SELECT *, so the table's column order must match this mapping exactly, and an
            // inserted or reordered column shifts every later value.
            using (var command = new SqliteCommand("SELECT * FROM TestRecord ORDER BY id DESC;", mConnection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Nullable text columns become null. Ordinals 24, 25 and 28 fall back to 200,
                    // 5 and 5 when NULL. TestTime is parsed from the round-trip "o" text written
                    // by insert and update, and IsLimitTemperature is true only for a stored 1,
                    // matching the 1 or 0 those methods write.
                    records.Add(new TestRecordModel
                    {
                        Id = reader.GetInt32(0),
                        TestName = reader.IsDBNull(1) ? null : reader.GetString(1),
                        Model = reader.IsDBNull(2) ? null : reader.GetString(2),
                        SerialNumber = reader.IsDBNull(3) ? null : reader.GetString(3),
                        TestTime = reader.IsDBNull(4) ? null : (DateTime?)DateTime.Parse(reader.GetString(4)),
                        TestEquipmentNumber = reader.IsDBNull(5) ? null : reader.GetString(5),
                        Operator = reader.IsDBNull(6) ? null : reader.GetString(6),
                        Notes = reader.IsDBNull(7) ? null : reader.GetString(7),
                        NoiseSamplingFrequency = reader.GetInt32(8),
                        NoiseStatisticsTimeLength = reader.GetInt32(9),
                        NoiseDataStr = reader.IsDBNull(10) ? null : (string)reader.GetString(10),
                        ZeroValueSamplingFrequency = reader.GetInt32(11),
                        ZeroValueStatisticsTimeLength = reader.GetInt32(12),
                        ZeroValueDataStr = reader.IsDBNull(13)? null : (string)reader.GetString(13),
                        TemperatureSamplingFrequency = reader.GetInt32(14),
                        TemperatureInterval = reader.GetInt32(15),
                        MaxTemperature = reader.GetDouble(16),
                        MinTemperature = reader.GetDouble(17),
                        IsLimitTemperature = reader.GetInt32(18) == 1,
                        TemperatureIndexStr = reader.IsDBNull(19) ? null : (string)reader.GetString(19),
                        IncreaseWeightDataStr = reader.IsDBNull(20) ? null : (string)reader.GetString(20),
                        SendConfigStr = reader.IsDBNull(21) ? null : (string)reader.GetString(21),
                        ReceiveConfigStr = reader.IsDBNull(22) ? null : (string)reader.GetString(22),
                        DiretionDataStr = reader.IsDBNull(23) ? null : (string)reader.GetString(23),
                        KeepLoadingSamplingFrequency = reader.IsDBNull(24) ? 200 : reader.GetInt32(24),
                        KeepLoadingStatisticsTimeLength = reader.IsDBNull(25)? 5 : reader.GetInt32(25),
                        KeepLoadingDataStr = reader.IsDBNull(26)? null : (string)reader.GetString(26),
                        CommunicateResult = reader.IsDBNull(27) ? null : (string)reader.GetString(27),
                        TemperatureStatisticsTimeLength = reader.IsDBNull(28) ? 5 : reader.GetInt32(28)
                    });
                }
            }

            // An empty table gives an empty collection, not null.
            return records;
        }

        /// <summary>
        /// Null strings and a TestTime without a value are bound as DBNull, so those columns store
        /// NULL, and TestTime is stored as ISO 8601 text through the "o" format. The trailing
        /// SELECT last_insert_rowid() makes ExecuteScalar return the id SQLite assigned to the new
        /// row. Any exception, including a missing table, is caught and turned into -1, so callers
        /// must treat -1 as failure.
        /// </summary>
        public int InsertTestRecord(TestRecordModel record)
        {
            try
            {
                using (var command = new SqliteCommand(
                    @"INSERT INTO TestRecord (
        TestName, Model, SerialNumber, TestTime, TestEquipmentNumber, 
        Operator, Notes, NoiseSamplingFrequency, NoiseStatisticsTimeLength, NoiseDataStr,ZeroValueSamplingFrequency,
        ZeroValueStatisticsTimeLength,ZeroValueDataStr,TemperatureSamplingFrequency,TemperatureInterval,MaxTemperature,MinTemperature,IsLimitTemperature,
        TemperatureIndexStr,IncreaseWeightDataStr,SendConfigStr,ReceiveConfigStr,DiretionDataStr,KeepLoadingSamplingFrequency,KeepLoadingStatisticsTimeLength,
        KeepLoadingDataStr,CommunicateResult,TemperatureStatisticsTimeLength
    ) VALUES (
        @TestName, @Model, @SerialNumber, @TestTime, @TestEquipmentNumber,
        @Operator, @Notes, @NoiseSamplingFrequency, @NoiseStatisticsTimeLength, @NoiseDataStr,@ZeroValueSamplingFrequency,
        @ZeroValueStatisticsTimeLength,@ZeroValueDataStr,@TemperatureSamplingFrequency,@TemperatureInterval,@MaxTemperature,@MinTemperature,@IsLimitTemperature,
        @TemperatureIndexStr,@IncreaseWeightDataStr,@SendConfigStr,@ReceiveConfigStr,@DiretionDataStr,@KeepLoadingSamplingFrequency,@KeepLoadingStatisticsTimeLength,
        @KeepLoadingDataStr,@CommunicateResult,@TemperatureStatisticsTimeLength
    ); SELECT last_insert_rowid();", mConnection))
                {
                    object testTime = record.TestTime.HasValue ? record.TestTime.Value.ToString("o") : DBNull.Value;
                    command.Parameters.AddWithValue("@TestName", record.TestName ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Model", record.Model ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@SerialNumber", record.SerialNumber ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@TestTime", testTime);
                    command.Parameters.AddWithValue("@TestEquipmentNumber", record.TestEquipmentNumber ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Operator", record.Operator ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Notes", record.Notes ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@NoiseSamplingFrequency", record.NoiseSamplingFrequency);
                    command.Parameters.AddWithValue("@NoiseStatisticsTimeLength", record.NoiseStatisticsTimeLength);
                    command.Parameters.AddWithValue("@NoiseDataStr", record.NoiseDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@ZeroValueSamplingFrequency", record.ZeroValueSamplingFrequency);
                    command.Parameters.AddWithValue("@ZeroValueStatisticsTimeLength", record.ZeroValueStatisticsTimeLength);
                    command.Parameters.AddWithValue("@ZeroValueDataStr", record.ZeroValueDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@TemperatureSamplingFrequency", record.TemperatureSamplingFrequency);
                    command.Parameters.AddWithValue("@TemperatureInterval", record.TemperatureInterval);
                    command.Parameters.AddWithValue("@MaxTemperature", record.MaxTemperature);
                    command.Parameters.AddWithValue("@MinTemperature", record.MinTemperature);
                    command.Parameters.AddWithValue("@IsLimitTemperature", record.IsLimitTemperature ? 1 : 0);
                    command.Parameters.AddWithValue("@TemperatureIndexStr", record.TemperatureIndexStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@IncreaseWeightDataStr", record.IncreaseWeightDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@SendConfigStr", record.SendConfigStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@ReceiveConfigStr", record.ReceiveConfigStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@DiretionDataStr", record.DiretionDataStr ?? (object)DBNull.Value);

                    command.Parameters.AddWithValue("@KeepLoadingSamplingFrequency", record.KeepLoadingSamplingFrequency);
                    command.Parameters.AddWithValue("@KeepLoadingStatisticsTimeLength", record.KeepLoadingStatisticsTimeLength);
                    command.Parameters.AddWithValue("@KeepLoadingDataStr", record.KeepLoadingDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@CommunicateResult", record.CommunicateResult ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@TemperatureStatisticsTimeLength", record.TemperatureStatisticsTimeLength);
                    // ExecuteScalar runs the insert and takes the first column of the SELECT's
                    // row. Convert.ToInt32 narrows the 64-bit rowid, so an id above int.MaxValue
                    // throws OverflowException, which is caught and returned as -1.
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {

            }
            return -1;
        }

        /// <summary>
        /// Overwrites every column of the row whose id equals record.Id, using the same bindings as
        /// InsertTestRecord. It returns the number of rows changed: 1 on a match, 0 when no row has
        /// that id, and -1 when an exception is caught.
        /// </summary>
        public int UpdateTestRecord(TestRecordModel record)
        {
            try
            {
                using (var command = new SqliteCommand(
                    @"UPDATE TestRecord SET
        TestName = @TestName,
        Model = @Model,
        SerialNumber = @SerialNumber,
        TestTime = @TestTime,
        TestEquipmentNumber = @TestEquipmentNumber,
        Operator = @Operator,
        Notes = @Notes,
        NoiseSamplingFrequency = @NoiseSamplingFrequency,
        NoiseStatisticsTimeLength = @NoiseStatisticsTimeLength,
        NoiseDataStr = @NoiseDataStr,
        ZeroValueSamplingFrequency=@ZeroValueSamplingFrequency,
        ZeroValueStatisticsTimeLength=@ZeroValueStatisticsTimeLength,
        ZeroValueDataStr=@ZeroValueDataStr,
        TemperatureSamplingFrequency=@TemperatureSamplingFrequency,
        TemperatureInterval=@TemperatureInterval,
        MaxTemperature=@MaxTemperature,
        MinTemperature=@MinTemperature,
        IsLimitTemperature=@IsLimitTemperature,
        TemperatureIndexStr=@TemperatureIndexStr,
        IncreaseWeightDataStr=@IncreaseWeightDataStr,
        SendConfigStr=@SendConfigStr,
        ReceiveConfigStr=@ReceiveConfigStr,
        DiretionDataStr=@DiretionDataStr,
        KeepLoadingSamplingFrequency=@KeepLoadingSamplingFrequency,
        KeepLoadingStatisticsTimeLength=@KeepLoadingStatisticsTimeLength,
        KeepLoadingDataStr = @KeepLoadingDataStr,
        CommunicateResult = @CommunicateResult,
        TemperatureStatisticsTimeLength=@TemperatureStatisticsTimeLength
        WHERE id = @Id;", mConnection))
                {
                    object testTime = record.TestTime.HasValue ? record.TestTime.Value.ToString("o") : DBNull.Value;
                    // @Id is bound first, but parameters are matched by name, so their order
                    // relative to the SQL text does not matter.
                    command.Parameters.AddWithValue("@Id", record.Id);
                    command.Parameters.AddWithValue("@TestName", record.TestName ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Model", record.Model ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@SerialNumber", record.SerialNumber ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@TestTime", testTime);
                    command.Parameters.AddWithValue("@TestEquipmentNumber", record.TestEquipmentNumber ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Operator", record.Operator ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Notes", record.Notes ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@NoiseSamplingFrequency", record.NoiseSamplingFrequency);
                    command.Parameters.AddWithValue("@NoiseStatisticsTimeLength", record.NoiseStatisticsTimeLength);
                    command.Parameters.AddWithValue("@NoiseDataStr", record.NoiseDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@ZeroValueSamplingFrequency", record.ZeroValueSamplingFrequency);
                    command.Parameters.AddWithValue("@ZeroValueStatisticsTimeLength", record.ZeroValueStatisticsTimeLength);
                    command.Parameters.AddWithValue("@ZeroValueDataStr", record.ZeroValueDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@TemperatureSamplingFrequency", record.TemperatureSamplingFrequency);
                    command.Parameters.AddWithValue("@TemperatureInterval", record.TemperatureInterval);
                    command.Parameters.AddWithValue("@MaxTemperature", record.MaxTemperature);
                    command.Parameters.AddWithValue("@MinTemperature", record.MinTemperature);
                    command.Parameters.AddWithValue("@IsLimitTemperature", record.IsLimitTemperature ? 1 : 0);
                    command.Parameters.AddWithValue("@TemperatureIndexStr", record.TemperatureIndexStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@IncreaseWeightDataStr", record.IncreaseWeightDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@SendConfigStr", record.SendConfigStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@ReceiveConfigStr", record.ReceiveConfigStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@DiretionDataStr", record.DiretionDataStr ?? (object)DBNull.Value);

                    command.Parameters.AddWithValue("@KeepLoadingSamplingFrequency", record.KeepLoadingSamplingFrequency);
                    command.Parameters.AddWithValue("@KeepLoadingStatisticsTimeLength", record.KeepLoadingStatisticsTimeLength);
                    command.Parameters.AddWithValue("@KeepLoadingDataStr", record.KeepLoadingDataStr ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@CommunicateResult", record.CommunicateResult ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@TemperatureStatisticsTimeLength", record.TemperatureStatisticsTimeLength);
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {

            }
            return -1;
        }


        /// <summary>
        /// Returns 1 when the row existed and 0 otherwise. Unlike insert and update there is no
        /// catch here, so a database error reaches the caller as an exception.
        /// </summary>
        public int DeleteTestRecord(int id)
        {
            using (var command = new SqliteCommand("DELETE FROM TestRecord WHERE id = @Id;", mConnection))
            {
                command.Parameters.AddWithValue("@Id", id);
                return command.ExecuteNonQuery();
            }
        }
    }
}
