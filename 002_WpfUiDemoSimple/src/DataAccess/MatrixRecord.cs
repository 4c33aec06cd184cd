/*
 * One MatrixRecord table row held as settable properties. Index is not a column;
 * GetAllMatrixRecord assigns it after loading, giving the newest row the highest value.
 */
using System;
using System.Reflection.Emit;
using System.Text.Json.Serialization;

namespace Wpf.Ui.Demo.Simple.DataAccess
{
    public class MatrixRecord
    {
        public int Index { get; set; }
        public int Id{ get; set; }

        public string SID { get; set; }

        public string Matrix { get; set; }
        public string RecordTime { get; set; }
        public string DeviceNumber { get; set; }
        public MatrixRecord() { }
    }
}
