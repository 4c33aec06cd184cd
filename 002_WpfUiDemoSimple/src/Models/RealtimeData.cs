/*
 * Holds one timestamped reading with its name, value, type label and unit.
 */
using System;

namespace Wpf.Ui.Demo.Simple.Models
{
    public class RealtimeData
    {
        public string Name { get; set; }
        public DateTime T { get; set; }
        public double Data { get; set; }
        public string DataType { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RealtimeData()
        {
            // Strings start empty rather than null, and T starts at DateTime.MinValue, so an unset
            // reading can be recognized.
            Name = "";
            T = DateTime.MinValue;
            Data = 0.0;
            Unit = "";
            DataType = "";
        }
    }
}
