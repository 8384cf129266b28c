/*
 * Shows two views: per-service memory usage, re-read every second, and the disk usage of the
 * largest database tables. Service names come from the comma-separated ChildWindowsServiceName
 * setting, and a DispatcherTimer redraws that chart on the UI thread. The table view turns the DBA
 * disk-usage query for the top N tables into DBClass items, which become the control's
 * DataContext. N comes from the ddlRows selection, and changing that selection rebuilds the
 * collection, while clicking a column header changes which property the pie plots.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DataAccessLayer;
using WPFPieChart;
using System.Data.SqlClient;
using System.Data;
using ServerConfigurationManager.Common;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_Dashboard.xaml
    /// </summary>
    public partial class UC_Dashboard : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Serves as the DataContext and is replaced whenever the row count changes, and AddNewItem
        /// appends to whichever instance is current.
        /// </summary>
        private ObservableCollection<DBClass> classes;
        public UC_Dashboard()
        {
            InitializeComponent();
            // Drawing once here gives the chart data before the first timer tick, one second
            // later.
            LoadChart();
            DispatcherTimerSample();
            // LoadDBSizeTablesData reads ddlRows.SelectedItem, so this must run after
            // InitializeComponent has created the combo box.
            classes = new ObservableCollection<DBClass>(LoadDBSizeTablesData());
           DataContext = classes;
        }

        void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            GridViewColumn clickedColumn = ((GridViewColumnHeader)e.OriginalSource).Column;
            // The clicked column's header text is used as the name of the property the pie plots.
            piePlotter.PlottedProperty = clickedColumn.Header.ToString();
        }

        private void AddNewItem(object sender, RoutedEventArgs e)
        {
            DBClass newDBClassItem = new DBClass();
            // Only Class is set, so the new item's Tables keeps its default value.
            newDBClassItem.Class = "new class";
            classes.Add(newDBClassItem);
        }

        public List<DBClass> LoadDBSizeTablesData()
        {
            

            List<DBClass> dBClasses = new List<DBClass>();
            // Five rows are used when the selected item's text is empty.
            int toprows = 5;
            if (!String.IsNullOrEmpty(ddlRows.SelectedItem.ToString()))
            {
                // Takes the text after the first ':', so an item reading "Top:10" gives 10, while
                // "All" becomes 0 and is passed to the query as is.
                string selectedRows = ddlRows.SelectedItem.ToString().Split(':')[1] == "All" ? "0" : ddlRows.SelectedItem.ToString().Split(':')[1];
                toprows = Convert.ToInt32(selectedRows);
            }

            // The connection is only used to read the database name for the header and is never
            // opened.
            SqlConnection sqlConnection = new SqlConnection(Common.SQLConnection.GetConnectionString());
            lblhdrDB.Content = sqlConnection.Database.ToUpper() + " Database Disk Usage Utilisation by Top " + toprows + " Tables";
            DBA dp = new DBA();
            DataSet dSet = dp.GET_DISK_USAGE_BY_TOP_TABLES(toprows);
            TableLists tableData = new TableLists();
            TableList table;
            List<KeyValuePair<string, float>> list = new List<KeyValuePair<string, float>>();
            // Each row of the first result table becomes one TableList and one DBClass.
            for (int i = 0; i < dSet.Tables[0].Rows.Count; i++)
            {
                table = new TableList();
                table.Table_Name= dSet.Tables[0].Rows[i]["Table_Name"].ToString();
                table.Records = Convert.ToInt32(dSet.Tables[0].Rows[i]["Records"].ToString());
                table.Reserved = Convert.ToInt32(dSet.Tables[0].Rows[i]["Reserved"].ToString());
                // "Data (in KB)" is kept as a string here and parsed to a number below for the
                // chart value.
                table.Data= dSet.Tables[0].Rows[i]["Data (in KB)"].ToString();
                table.Index = dSet.Tables[0].Rows[i]["Index"].ToString();
                table.Unused  = dSet.Tables[0].Rows[i]["Unused"].ToString();

                tableData.Add(table);
                string label = table.Table_Name;
                // float.Parse uses the current culture and needs a plain number, so "1024" gives
                // 1024.
                float val = float.Parse(table.Data);
                list.Add(new KeyValuePair<string, float>(label,val));
                // Class holds the table name and Tables holds its data size, and these are the
                // values the pie and list bind to.
                dBClasses.Add(new DBClass() { Class = label, Tables = val });   

            }
            return dBClasses;
        }
    

        public void DispatcherTimerSample()
        {
            InitializeComponent();

            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            //set the interval of timer in miliseconds
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(1000);
            dispatcherTimer.Tick += timer_Tick;
            dispatcherTimer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
           // Every tick rebuilds the whole series from fresh readings.
           LoadChart();
        }


        private void LoadChart()
        {
            List<KeyValuePair<string, float>> list = new List<KeyValuePair<string, float>>();
            // Names are used exactly as written, so any spaces around commas stay in the labels
            // passed to GetMemoryUsage.
            string cnames = ConfigurationManager.AppSettings["ChildWindowsServiceName"].ToString();

            foreach (var label in cnames.Split(','))
            {
                float val = Common.CPU.GetMemoryUsage(label);
                list.Add(new KeyValuePair<string, float>(label, val));
            }

            chartExe.Series[0].LegendItems[0] = "EXE";
            // Assigning a new list instance makes the bound series re-read its data.
            chartExe.DataContext = list;
        }

        private void LoadDatabaseChart()
        {
        }

        private void ddlRows_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Skips the reload while the combo box text is empty.
            if (!String.IsNullOrEmpty(ddlRows.Text))
            {
                classes = new ObservableCollection<DBClass>(LoadDBSizeTablesData());
                DataContext = classes;
            }
        }

        /// <summary>
        /// Uses the same top-N parsing as LoadDBSizeTablesData, but reads the "Data" column,
        /// expects values like "512 KB", and shows a message when the query returns nothing.
        /// </summary>
        private void LoadControlDetail()
        {
            try
            {
                if (ddlRows.Text == "") return;
                int toprows = 5;
                if (!String.IsNullOrEmpty(ddlRows.SelectedItem.ToString()))
                {
                    string selectedRows = ddlRows.SelectedItem.ToString().Split(':')[1] == "All" ? "0" : ddlRows.SelectedItem.ToString().Split(':')[1];
                    toprows = Convert.ToInt32(selectedRows);
                }
                else return;

                DBA dp = new DBA();
                DataSet dSet = dp.GET_DISK_USAGE_BY_TOP_TABLES(toprows);
                // The null check must come before Tables[0] is accessed, which would otherwise
                // throw.
                if (dSet == null)
                {
                    MessageBox.Show("No Database found.", "Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (dSet.Tables[0].Rows.Count == 0)
                {
                    MessageBox.Show("No Database found.", "Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                TableLists tableData = new TableLists();
                TableList table;
                List<KeyValuePair<string, float>> list = new List<KeyValuePair<string, float>>();
                for (int i = 0; i < dSet.Tables[0].Rows.Count; i++)
                {
                    table = new TableList();
                    table.Table_Name = dSet.Tables[0].Rows[i]["Table_Name"].ToString();
                    table.Records = Convert.ToInt32(dSet.Tables[0].Rows[i]["Records"].ToString());
                    table.Reserved = Convert.ToInt32(dSet.Tables[0].Rows[i]["Reserved"].ToString());
                    table.Data = dSet.Tables[0].Rows[i]["Data"].ToString();
                    table.Index = dSet.Tables[0].Rows[i]["Index"].ToString();
                    table.Unused = dSet.Tables[0].Rows[i]["Unused"].ToString();

                    tableData.Add(table);
                    // Example: table Orders with Data "512 KB" gets the label "Orders-512 KB" and
                    // the value 512.
                    string label = table.Table_Name + "-" + table.Data;
                    float val = float.Parse(table.Data.Replace(" KB", ""));
                    list.Add(new KeyValuePair<string, float>(label, val));

                }
            }
            catch (Exception ex)
            {
                // Any failure, including a parse error, is logged and then shown to the user.
                Common.Log.WriteLog(ex.ToString(), "Dashboard-Database Usage report");
                MessageBox.Show(ex.Message, "Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }

    }
}
