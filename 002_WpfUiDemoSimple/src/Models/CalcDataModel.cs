namespace Wpf.Ui.Demo.Simple.Models
{
    /// <summary>
    /// 计算数据模型
    /// </summary>
    public class CalcDataModel
    {
        /// <summary>
        /// 参数名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 峰峰值
        /// </summary>
        public string PeakToPeak { get; set; }

        /// <summary>
        /// 均方根值
        /// </summary>
        public string Rms { get; set; }

        /// <summary>
        /// 标准偏差
        /// </summary>
        public string StandardDeviation { get; set; }

        /// <summary>
        /// 平均值
        /// </summary>
        public string AverageValue { get; set; }


        /// <summary>
        /// 首值
        /// </summary>
        public string FirstValue { get; set; }

        /// <summary>
        /// 末值
        /// </summary>
        public string EndValue { get; set; }
    }
}
