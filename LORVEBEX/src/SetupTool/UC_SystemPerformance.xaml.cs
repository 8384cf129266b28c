/*
 * Shows live memory figures for this machine. The constructor starts a one-second dispatcher
 * timer. Each tick reads total and available memory in MiB from Common.CPU, writes them to three
 * labels in GB, and rebuilds the area chart's three-point list from them. The Next and Back
 * buttons hand navigation to the hosting AppSettings window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Management;
using Common;
namespace SetupTool
{
    /// <summary>
    /// Interaction logic for UC_SystemPerformance.xaml
    /// </summary>
    public partial class UC_SystemPerformance : UserControl
    {
        public UC_SystemPerformance()
        {
            // Must run before the timer starts, because the tick handler writes to the named
            // labels and the chart.
            InitializeComponent();
            DispatcherTimerSample();
            // The chart starts with this fixed Used/Available/Total list, and the first tick,
            // about a second later, replaces it with measured values.
            List<KeyValuePair<string, int>> PerformanceList = new List<KeyValuePair<string, int>>();
            PerformanceList.Add(new KeyValuePair<string, int>("Used", 5));
            PerformanceList.Add(new KeyValuePair<string, int>("Available", 3));
            PerformanceList.Add(new KeyValuePair<string, int>("Total", 8));
            areaChart.DataContext = PerformanceList;
        }

        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            LoadMemoryUsage();
        }

        private void LoadMemoryUsage()
        {
            // Both readings are in MiB and are divided by 1024 for the GB labels; e.g. total 8000
            // and available 3000 show total "7.8125  (8.0)", available "2.9296875" and used
            // "4.8828125".
            long TotMemory = Common.CPU.GetTotalMemoryInMiB();
                long AvailMemory = Common.CPU.GetPhysicalAvailableMemoryInMiB();
                txtTotMemory.Content = (Convert.ToDouble(TotMemory) / 1024).ToString() + "  (" + Convert.ToString(Math.Round(Convert.ToDouble(TotMemory) / 1024, 0)) + ".0)";
                txtAvaMem.Content = (Convert.ToDouble(AvailMemory) / 1024).ToString();
                txtUseMemory.Content = Convert.ToString(Convert.ToDouble(TotMemory) / 1024 - Convert.ToDouble(AvailMemory) / 1024);
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            // Assumes the control sits inside an AppSettings window, which owns the page order.
            AppSettings win = (AppSettings)System.Windows.Window.GetWindow(this);
            win.SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings win = (AppSettings)System.Windows.Window.GetWindow(this);
            win.SwitchPreviousMenu();
        }

        public void DispatcherTimerSample()
        {
            InitializeComponent();
            // Create a DispatcherTimer.
            DispatcherTimer timer = new DispatcherTimer();

            // Configure DispatcherTimer's interval.
            timer.Interval = TimeSpan.FromMilliseconds(1000);

            // Add a delegate to execute every interval.
            timer.Tick += new EventHandler(timer_Tick);

            // Start the timer.
            timer.Start();
            // Stopped while the page is out of the window and started again when it comes back.
            this.Loaded += (s, e) => timer.Start();
            this.Unloaded += (s, e) => timer.Stop();
        }
        /// <summary>
        /// Runs on the dispatcher thread every second, so it can set label contents directly.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                lbltime.Content = DateTime.Now.ToString("dd/MMM/yyyy HH:mm:ss");
                LoadMemoryUsage();

                long TotMemory = Common.CPU.GetTotalMemoryInMiB();
                long AvailMemory = Common.CPU.GetPhysicalAvailableMemoryInMiB();
                txtTotMemory.Content = (Convert.ToDouble(TotMemory) / 1024).ToString() + "  (" + Convert.ToString(Math.Round(Convert.ToDouble(TotMemory) / 1024, 0)) + ".0)";
                txtAvaMem.Content = (Convert.ToDouble(AvailMemory) / 1024).ToString();
                txtUseMemory.Content = Convert.ToString(Convert.ToDouble(TotMemory) / 1024 - Convert.ToDouble(AvailMemory) / 1024);

                List<KeyValuePair<string, double>> PerformanceList = new List<KeyValuePair<string, double>>();
                // Chart Used is the rounded total minus the available value read back from its
                // label, so it can differ from the Used label; with total 8000 and available 3000
                // MiB it is 8 - 2.9296875 = 5.0703125 against 4.8828125.
                PerformanceList.Add(new KeyValuePair<string, double>("Used", Math.Round(Convert.ToDouble(TotMemory) / 1024, 0) - Convert.ToDouble(txtAvaMem.Content)));
                PerformanceList.Add(new KeyValuePair<string, double>("Available", Convert.ToDouble(txtAvaMem.Content)));
                PerformanceList.Add(new KeyValuePair<string, double>("Total", Math.Round(Convert.ToDouble(TotMemory) / 1024, 0)));
                areaChart.Series[0].LegendItems[0] = "Usage";
                // Assigning a new list to DataContext rebinds the series ItemsSource, which
                // redraws the chart.
                areaChart.DataContext = PerformanceList;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the timer keeps ticking and the next tick
                // tries again.
                Common.Log.WriteLog(ex.ToString(), "Load System Performance");
            }
        }
    }
}
