/*
 * Shows a setup log as one grid row per line and keeps the log for saving, so LoadData must run
 * before the download button is used. Saving passes the log, the label text and a chosen folder to
 * Common.Log.WriteLog and reports the returned path. Closing asks the hosting AppSettings window
 * to switch menus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Common;
using System.Windows.Controls.Primitives;

// UC for show result
namespace SetupTool
{
    /// <summary>
    /// Interaction logic for Result.xaml
    /// </summary>
    public partial class Result : UserControl
    {
        public StringBuilder strLog { get; set; }
        public Result()
        {
            InitializeComponent();
        }

        internal void LoadData(StringBuilder str)
        {
            strLog = str;
            // Splitting only on '\n' keeps any '\r' in each row, and a trailing newline adds an
            // empty last row: "a\r\nb\n" gives "a\r", "b", "".
            string[] lines= str.ToString().Split('\n');
            List<StatusShow> ls = new List<StatusShow>();
            for (int i = 0; i < lines.Length; i++)
            {
                string state = lines[i];
                ls.Add(new StatusShow { State= state,Status=""});
            }
            gridServiceStatus.ItemsSource = ls;
        }

        private void btnDownloadLog_Click_1(object sender, RoutedEventArgs e)
        { 
            System.Windows.Forms.FolderBrowserDialog objDialoBox = new System.Windows.Forms.FolderBrowserDialog();
            if (objDialoBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = Common.Log.WriteLog(strLog.ToString(), lblresult.Content.ToString(), objDialoBox.SelectedPath);
                MessageBox.Show("Log has been imported to path " + path + ".");
            }
        }

        private void gridServiceStatus_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the grid from sorting, so rows stay in log order.
            e.Handled = true;
        }

        private void btnClose_Click_1(object sender, RoutedEventArgs e)
        {
            // Assumes the host window is an AppSettings; any other host makes this handler fail.
            AppSettings win = (AppSettings)Window.GetWindow(this);
            win.SwitchMenu();       
        }
    }

    public class StatusShow
    {
        public string State { get; set; }
        public string Status { get; set; }
    }
}
