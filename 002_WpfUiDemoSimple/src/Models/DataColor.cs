/*
 * Value type that holds one WPF Brush in its Color property.
 */
using System.Windows.Media;

namespace Wpf.Ui.Demo.Simple.Models
{
    public struct DataColor
    {
        public Brush Color { get; set; }
    }
}
