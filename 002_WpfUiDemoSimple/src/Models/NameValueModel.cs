namespace Wpf.Ui.Demo.Simple.Models
{
    /// <summary>
    /// 键值对
    /// </summary>
    public  class NameValueModel
    {
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// 采集一次数据的结果
        /// </summary>
        public bool Result { get; set; }
        //通信测试结果
        //0 不存在问题(绿色√)
        //2 存在问题(红色×)
        public int CommunicateResult { get; set; }


    }
}
