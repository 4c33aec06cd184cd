/*
 * Two export choices, WavesValue and RealTime, as a plain enum.
 */
using Microsoft.Win32;
using Wpf.Ui.Demo.Simple.Common;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    public enum ExportType
    {
        WavesValue,
        RealTime,
    }
}
