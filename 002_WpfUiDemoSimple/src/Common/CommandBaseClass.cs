/*
 * Supplies a delegate-driven ICommand for WPF bindings, plus several plain property holders for
 * test settings, task entries and error entries. The command forwards CanExecute and Execute to
 * whatever delegates are assigned, and it leaves re-querying to its owner. Apart from the defaults
 * set in MultipleTestInfo's constructor, the holder classes carry no logic.
 */
using System;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.IO.Ports;
using System.Net.Sockets;
using System.Windows.Threading;
using System.Collections.Generic;

namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// Behaviour comes entirely from the DoExecute and DoCanExecute delegates, so one class serves
    /// every command, and WPF calls CanExecute to decide whether bound controls are enabled.
    /// </summary>
    public class CommandBaseClass : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // With no predicate assigned the command reports false, so bound controls stay
            // disabled until DoCanExecute is set.
            return DoCanExecute?.Invoke(parameter) ?? false;
        }

        public void Execute(object parameter)
        {
            // Executing with no DoExecute delegate assigned does nothing.
            DoExecute?.Invoke(parameter);
        }

        public Action<object> DoExecute { get; set; }
        public Func<object, bool> DoCanExecute { get; set; }

        /// <summary>
        /// Nothing raises CanExecuteChanged automatically. The owner must call this after changing
        /// any state the predicate reads, or WPF keeps showing the old enabled state.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, new EventArgs());
        }
    }

    public class DirectionResultItem
    {
        public string testDirection { get; set; }
        public bool Result { get; set; }

    }

    public class MultipleTestInfo
    {

        public int StatisticsTimeLength { get; set; }
        public int SamplingFrequency { get; set; }

        public Dictionary<int, string> IdNameMap { get; set; }

        public string RootDir { get; set; }
        public string Project { get; set; }
        public int aver { get; set; }
        public double threshold { get; set; }

        public double thresholdLJ { get; set; }
        public int thresholdCount { get; set; }

        public string testDirection { get; set; }
        public int  IncreaseWeightIndex { get; set; }

        public bool IsWithTemperatureSensor { get; set; }
        public bool IsAddTemperature { get; set; }
        public double MaxTemperature { get; set; }
        public double MinTemperature { get; set; }

        public bool IsHighTemperature { get; set; }

        /// <summary>
        /// Both thresholds start at 0, thresholdCount at 10 and the temperature sensor flag at
        /// false. Every other member keeps its type default, so IdNameMap and the strings start
        /// null.
        /// </summary>
        public MultipleTestInfo()
        {
            threshold = 0;
            thresholdLJ = 0;
            thresholdCount = 10;
            IsWithTemperatureSensor = false;
          
        }
    }

    public class SlaveInfo
    {
        public string Com { get; set; }
        public int Id { get; set; }

        public string Name { get; set; }

        public string rootDir { get; set; }
        public string projectName { get; set; }

        public string testDirection { get; set; }
        public double threshold { get; set; }

        public double thresholdLJ { get; set; }
        public int thresholdCount { get; set; }

        public int testSampRate { get; set; }
        public int IncreaseWeightIndex { get; set; }
        public int aver { get; set; }

        public bool IsHighTemperature { get; set; }
    }

    public class TaskInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string rootDir { get; set; }
        public string projectName { get; set; }
        public double threshold { get; set; }
        public int thresholdCount { get; set; }

    }

    public class ErrorInfo
    {
        public string Name { get; set; }
        public string projectName { get; set; }
        public string info { get; set; }
    }

}
