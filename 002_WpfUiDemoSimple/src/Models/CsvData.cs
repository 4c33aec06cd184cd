/*
 * Holds CSV contents in memory as one unit, a list of channel names, and typed rows of double
 * values.
 */
using System.Collections.Generic;

namespace Wpf.Ui.Demo.Simple.Models
{
    /// <summary>
    /// 内存存储Csv文件数据变量
    /// </summary>
    public class CsvData
    {
        public string Unit { get; set; }
        /// <summary>
        /// Both lists start null, since no constructor creates them.
        /// </summary>
        public List<string> ChannelNames { get; set; }
        public List<ChannelData> Rows { get; set; }
    }

    public class ChannelData
    {
        public string Type { get; set; }
        public List<double> Values { get; set; }
    }
}
