/*
 * Shows total processor load on demand: the SHOW button samples the "% Processor Time" counter of
 * the Processor category's _Total instance once a second for ten readings and writes each reading
 * into a label.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_PerformanceCounter.xaml
    /// </summary>
    public partial class UC_PerformanceCounter : System.Windows.Controls.UserControl
    {
        public UC_PerformanceCounter()
        {
            InitializeComponent();
        }
        private void ShowProcess1()
        {
            MessageBox.Show("1");
        }
        /// <summary>
        /// Runs on the UI thread and awaits a one-second delay between readings, so the window
        /// keeps responding; the empty Render-priority Invoke lets each new value be drawn. The
        /// first NextValue of a new counter returns 0, so the first reading shows 0 %.
        /// </summary>
        private async void ShowProcess()
        {
            PerformanceCounterCategory cat = PerformanceCounterCategory.GetCategories().FirstOrDefault(cat1 => cat1.CategoryName == "Processor");
            PerformanceCounter[] counters = cat.GetCounters("_Total");
            int i = 0;
            do
            {
                
                lblCPU_ProceTime.Content = Convert.ToString(counters.First(cnt => cnt.CounterName == "% Processor Time").NextValue()) + " %"; 
                System.Windows.Application.Current.Dispatcher.Invoke(
                                                 () =>
                                                 { },
                                                 DispatcherPriority.Render);
                await System.Threading.Tasks.Task.Delay(1000);
                i++;
            } while (i != 10);
        }

        public void DispatcherTimerSample()
        {
            this.InitializeComponent();
            var timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(1000);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        public void timer_Tick(object sender, EventArgs e)
        {
           
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            ShowProcess();
        }
    }
}
