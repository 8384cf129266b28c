/*
 * Lets an administrator watch the clock and set the system date and time. The constructor changes
 * the UI thread's short date pattern, starts a half-second clock timer and seeds the date picker
 * and time boxes from the current time. Change then starts separate command shell processes
 * running DATE and TIME with the chosen values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Threading;
using System.Globalization;
using System.Windows.Threading;
using SetupTool;
namespace LORVEBEX.Application.User_Control
{
    /// <summary>
    /// Interaction logic for UC_AdjustDateTime.xaml
    /// </summary>
    public partial class UC_AdjustDateTime : UserControl
    {
        public UC_AdjustDateTime()
        {
            InitializeComponent();
            // Replaces the whole UI thread's culture with a copy whose short date pattern is
            // dd/MMM/yyyy, the same pattern written into dtDate below.
            CultureInfo culture = CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name);
            culture.DateTimeFormat.ShortDatePattern = "dd/MMM/yyyy";
            Thread.CurrentThread.CurrentCulture = culture;
            DispatcherTimerSample();
            // "tt" gives the culture's AM/PM designator, and "hh" gives a 12-hour value from 01 to
            // 12 that matches the hour items.
            ddlAP.Text = DateTime.Now.ToString("tt");
            ddlHH.Text = DateTime.Now.ToString("hh");
            ddlMI.Text = DateTime.Now.ToString("mm");
            dtDate.Text = DateTime.Now.ToString("dd/MMM/yyyy");

        }
        /// <summary>
        /// Ticks every 500 ms, so the seconds shown trail the clock by at most about half a second.
        /// </summary>
        public void DispatcherTimerSample()
        {
           
            InitializeComponent();

            // Create a DispatcherTimer.
            DispatcherTimer t = new DispatcherTimer();

            // Configure DispatcherTimer's interval.
            t.Interval = TimeSpan.FromMilliseconds(500);

            // Add a delegate to execute every interval.
            t.Tick += new EventHandler(timer_Tick);

            // Start the timer.
            t.Start();
            // Stopped while the page is out of the window and started again when it comes back.
            this.Loaded += (s, e) => t.Start();
            this.Unloaded += (s, e) => t.Stop();

        }
        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings win = (AppSettings)System.Windows.Window.GetWindow(this);
            win.SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings win = (AppSettings)System.Windows.Window.GetWindow(this);
            win.SwitchPreviousMenu();
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                lblTime.Content = DateTime.Now.ToString("hh:mm:ss");
                lblDate.Content =DateTime.Now.ToLongDateString();
                lblAMPM.Content = DateTime.Now.ToString("tt");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load System Performance");
            }
        }

       

        private void btnChange_Click_1(object sender, RoutedEventArgs e)
        {
            // If no date is selected, DATE is not run. The date goes out in the machine's own short
            // date form, day first where the locale puts it first, as DATE reads it.
            if (dtDate.SelectedDate.HasValue)
                System.Diagnostics.Process.Start("CMD", "/C DATE " + dtDate.SelectedDate.Value.ToString("d", CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)));
            string hour = ddlHH.Text ?? "";
            string minute = ddlMI.Text ?? "";
            string period = ddlAP.Text ?? "";
            // TIME runs only when hour and minute are digits and period is letters, e.g. 07, 30,
            // PM gives TIME 07:30:00 PM; empty text passes All, and DATE has already started
            // when a date was chosen.
            if (hour.All(char.IsDigit) && minute.All(char.IsDigit) && period.All(char.IsLetter))
                System.Diagnostics.Process.Start("CMD", "/C TIME " + hour + ":" + minute + ":00 " + period);
            
        }
    }


    
}
