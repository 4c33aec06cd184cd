/*
 * Provides one shared MySQL access point for reading and inserting MatrixRecord rows. Init must
 * run first, because it builds the connection string that every later GetConnection call uses.
 * GetAllMatrixRecord and InsertRecord build parameterised statements and hand them to ExecuteQuery
 * and ExecuteNonQuery. Each of those opens its own pooled connection per call and disposes it
 * afterwards. The record methods report failures through a false return value and console output
 * rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using MySql.Data.MySqlClient;

namespace Wpf.Ui.Demo.Simple.DataAccess
{
    public class MysqlMatrixHelper
    {
        // 延迟加载的单例实例
        private static readonly Lazy<MysqlMatrixHelper> instance = new Lazy<MysqlMatrixHelper>(() => new MysqlMatrixHelper());
        /// <summary>
        /// Set only by Init and used by every connection the helper creates.
        /// </summary>
        string mConnectionString;

        

        // 公共访问点
        public static MysqlMatrixHelper Instance
        {
            get { return instance.Value; }
        }

        // 私有构造函数，防止外部实例化
        private MysqlMatrixHelper() { }


        /// <summary>
        /// Port, database and pool settings are fixed, and only the server address varies. The pool
        /// holds 2 to 10 connections, and a connection attempt times out after 3 seconds. Calling
        /// Init again replaces the string for all later connections.
        /// </summary>
        public void Init(string ip)
        {
            mConnectionString = $"Server={ip};Port=3306;Database=quararel;Uid=quararel;Pwd=YOUR_DB_PASSWORD;Pooling=true;Min Pool Size=2;Max Pool Size=10;Connection Lifetime=300;Connection Reset=true;Connection Timeout=3;Allow User Variables=true;Default Command Timeout=30";
            GetConnection();
        }

        /// <summary>
        /// Returns a new, unopened connection on each call. The caller owns it and must dispose it,
        /// which both execute methods do with using.
        /// </summary>
        public MySqlConnection GetConnection()
        {
            return new MySqlConnection(mConnectionString);
        }

        /// <summary>
        /// dataTable is assigned before any work starts, so it is non-null even when false is
        /// returned. Only a MySqlException is turned into false; other exception types propagate to
        /// the caller.
        /// </summary>
        public bool ExecuteQuery(string query, out DataTable dataTable, params MySqlParameter[] parameters)
        {
            dataTable = new DataTable();

            // 使用连接池而不是每次创建新连接
            using (MySqlConnection conn = GetConnection())
            {
                try
                {
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(query, conn))
                    {
                        if (parameters != null && parameters.Length > 0)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }

                        using (MySqlDataAdapter adapter = new MySqlDataAdapter(cmd))
                        {
                            adapter.Fill(dataTable);
                        }
                    }
                }
                catch (MySqlException)
                {
                    return false;
                }
            }
            return true;
        }

        // 支持带事务的插入、更新、删除
        public bool ExecuteNonQuery(string commandText, params MySqlParameter[] parameters)
        {
            using (MySqlConnection connection = GetConnection())
            {
                try
                {
                    connection.Open();
                    // Runs the single command in its own transaction. True means the transaction
                    // was committed and at least one row was affected. A statement that matches no
                    // rows is still committed but returns false.
                    using (MySqlTransaction transaction = connection.BeginTransaction())
                    {
                        try
                        {
                            using (MySqlCommand cmd = new MySqlCommand(commandText, connection, transaction))
                            {
                                if (parameters != null && parameters.Length > 0)
                                {
                                    cmd.Parameters.AddRange(parameters);
                                }
                                int rowsAffected = cmd.ExecuteNonQuery();
                                transaction.Commit(); // 成功则提交
                                return rowsAffected > 0;
                            }
                        }
                        catch (MySqlException ex)
                        {
                            transaction.Rollback(); // 失败则回滚
                            Console.WriteLine("数据库操作失败: " + ex.Message);
                            return false;
                        }
                    }
                }
                catch (MySqlException ex)
                {
                    // Reached when opening the connection or starting the transaction fails, so
                    // there is no transaction to roll back.
                    Console.WriteLine("数据库连接或事务开启失败: " + ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the records for one SID, newest first, and records is never null. A null or
        /// empty sid is sent as NULL, and SQL equality with NULL matches no row, so the result is
        /// an empty list. Non-database exceptions are caught here and also give false.
        /// </summary>
        public bool GetAllMatrixRecord(string sid, out ObservableCollection<MatrixRecord> records)
        {
            records = new ObservableCollection<MatrixRecord>();

            try
            {
                // 添加SID条件参数化查询，防止SQL注入
                string query = "SELECT * FROM MatrixRecord WHERE SID = @SID ORDER BY RecordTime DESC;";

                // 创建参数（强制使用 SID 参数化）
                var parameters = new List<MySqlParameter>
                 {
                   new MySqlParameter("@SID", string.IsNullOrEmpty(sid) ? DBNull.Value : (object)sid)
                 };
                bool result = ExecuteQuery(query, out DataTable dt, parameters.ToArray());

                if (result)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Columns are read by name. NULL text columns become null, while id is
                        // converted directly to int.
                        MatrixRecord rec = new MatrixRecord
                        {
                            Id = Convert.ToInt32(row["id"]),
                            SID = row["SID"] == DBNull.Value ? null : row["SID"].ToString(),
                            Matrix = row["Matrix"] == DBNull.Value ? null : row["Matrix"].ToString(),
                            RecordTime = row["RecordTime"] == DBNull.Value ? null : row["RecordTime"].ToString(),
                            DeviceNumber = row["DeviceNumber"] == DBNull.Value ? null : row["DeviceNumber"].ToString()
                        };
                        records.Add(rec);
                    }
                    // Index counts down in line with the DESC order. With 3 rows, the newest gets
                    // 3 and the oldest gets 1, so the newest record carries the record total.
                    for (int i = 0; i < records.Count; i++)
                    {
                        // 降序排序，最大索引值 = 记录总数
                        records[i].Index = records.Count - i;
                    }
                    Console.WriteLine($"查询成功，找到 {records.Count} 条记录");
                    return true;
                }
                else
                {
                    Console.WriteLine("查询失败");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("查询失败: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only SID, Matrix and DeviceNumber are taken from record, and empty strings among them
        /// are stored as NULL. RecordTime is replaced by the local clock, formatted as yyyy-MM-dd
        /// HH:mm:ss. Id and Index are not sent.
        /// </summary>
        public bool InsertRecord(MatrixRecord record)
        {
            try
            {
                // 创建参数化查询
                var parameters = new List<MySqlParameter>
                {
                    new MySqlParameter("@SID", string.IsNullOrEmpty(record.SID) ? DBNull.Value : (object)record.SID),
                    new MySqlParameter("@Matrix", string.IsNullOrEmpty(record.Matrix) ? DBNull.Value : (object)record.Matrix),
                    new MySqlParameter("@RecordTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
                    new MySqlParameter("@DeviceNumber", string.IsNullOrEmpty(record.DeviceNumber) ? DBNull.Value : (object)record.DeviceNumber)
                };

                // 执行插入操作
                return ExecuteNonQuery("INSERT INTO MatrixRecord (SID, Matrix, RecordTime, DeviceNumber) \r\n                    VALUES (@SID, @Matrix, @RecordTime, @DeviceNumber)", parameters.ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine("插入记录失败: " + ex.Message);
                return false;
            }
        }
    }
}
