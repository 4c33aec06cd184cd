/*
 * Shows a topmost loading window whose bar is driven by a background thread. The bar starts at 10
 * and gains 10 every 30 ms through the dispatcher until Stop sets the flag that ends the loop.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Wpf.Ui.Demo.Simple.Views.Control
{
    /// <summary>
    /// LoadDialog.xaml 的交互逻辑
    /// </summary>
    public partial class LoadDialog : Window
    {
        public LoadDialog()
        {
            InitializeComponent();

            this.Topmost = true;

            value = 10;
            LoadingProgressBar.Value = 10;
            stopFlag = false;

            Thread thread = new Thread(OnStartTimerThreadFunction);
            thread.IsBackground = true;
            thread.Start();
        }


        double value;
        bool stopFlag;

        private void OnStartTimerThreadFunction()
        {
            while(!stopFlag)
            {
                value += 10;

                // Clamped at 100; starting from 10, the bar reaches 100 after nine steps, about
                // 270 ms of sleeps, and holds there.
                if (value >= 100)
                {
                    value = 100;
                }

                Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    LoadingProgressBar.Value = value;

                }));

                Thread.Sleep(30);
            }
        }
        public void Stop()
        {
            this.Topmost = false;
            // Stop does not close the window; it only clears Topmost and ends the update loop.
            stopFlag = true;
            Thread.Sleep(100);
        }
    }
}
