/*
 * Holds one sample of six force and torque values with a packet id; DynAdjZero6 reads only FX to
 * MZ, not the _Cal set.
 */
namespace Wpf.Ui.Demo.Simple.Common.AlgorithmCalc
{
    public class SensorCalcItem
    {
        public int packet_id { get; set; }

        public float FX_Cal { get; set; }
        public float FY_Cal { get; set; }
        public float FZ_Cal { get; set; }
        public float MX_Cal { get; set; }
        public float MY_Cal { get; set; }
        public float MZ_Cal { get; set; }

        public float FX { get; set; }
        public float FY { get; set; }
        public float FZ { get; set; }
        public float MX { get; set; }
        public float MY { get; set; }
        public float MZ { get; set; }
    }
}
