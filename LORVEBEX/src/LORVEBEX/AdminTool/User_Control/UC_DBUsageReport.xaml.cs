/*
 * Shows the largest tables of the configured database in a grid and exports that grid. Picking a
 * row count in ddlRows, or pressing the generate or refresh button, runs LoadControlDetail. It
 * asks DBA.GET_DISK_USAGE_BY_TOP_TABLES for a DataSet and copies each row into a TableList bound
 * to grdInfo. The print, PDF and Excel actions read the grid's TableLists back, flatten it to a
 * DataTable by reflection, and write it out through ExportToPdf, ExcelCreator or ExportToExcel.
 * Status text moves from thread-pool delegates to the labels through the UI dispatcher, carried in
 * the shared Msg field. Page load, report generation and the PDF and Excel buttons write audit
 * entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using LORVEBEX.Application;
using Common;
using LORVEBEX.DataLibrary;

using iTextSharp.text;
using iTextSharp.text.pdf;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_DBUsageReport.xaml
    /// </summary>
    public partial class UC_DBUsageReport : UserControl
    {
        /// <summary>
        /// Status text shared between writers and one reader. Load, Load2 and UpdateProgress write
        /// it, and UpdateMyDelegateLabel shows it; Load and Load2 write it from thread-pool
        /// threads.
        /// </summary>
        public string Msg;
        public UC_DBUsageReport()
        {
            InitializeComponent();
            // The connection only parses the connection string for its database and server names.
            // It is never opened here, so the labels fill without contacting the server.
            SqlConnection Con = new SqlConnection(Common.SQLConnection.GetConnectionString());
            lblDBName.Content = Con.Database.ToUpper();
            lblDBServerName.Content = Con.DataSource;

            // Report timestamp, with hh on the 12-hour clock. Exports that read lbldt strip '/',
            // ':' and spaces from it, so the pattern dd/MM/yyyy hh:mm ss becomes ddMMyyyyhhmmss in
            // a file name.
            lbldt.Content = DateTime.Now.ToString("dd/MM/yyyy hh:mm ss");
            // A failed audit write is logged and does not stop the page from loading.
            try
            {
                AuditLogging.InsertLog("Database Table Report", SetupTool.AppSettings.LoginUserId, "Database Table Report Page Loaded");
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Database Table Report");
            }
        }
        private delegate void UpdateMyDelegatedelegate(int i);
        private UpdateMyDelegatedelegate UpdateMyDelegate;
        /// <summary>
        /// Runs on the UI thread through the dispatcher and reads Msg when it runs, not when it was
        /// posted, so it shows whatever text was written last. For i = 1, lblss gets "1%" and the
        /// bar gets value 1, though the bar itself is hidden.
        /// </summary>
        private void UpdateMyDelegateLabel(int i)
        {
            lblss.Content = i + "%";
            PbStatus.Value = i;
            PbStatus.Visibility = Visibility.Hidden;
            lblsts.Visibility = Visibility.Visible;
            lblsts.Content = Msg;
        }

        /// <summary>
        /// Msg is stored first so the label update posted afterwards shows it. OnWorkerMethodStart
        /// blocks until its modal window closes, so the BeginInvoke only happens after that.
        /// </summary>
        private void UpdateProgress(string message, int progress)
        {
            Msg = message;
            OnWorkerMethodStart(progress);
            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            lblsts.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateMyDelegate, progress);
        }

        /// <summary>
        /// Current progress window. OnWorkerMethodStart replaces it each time, and
        /// OnWorkerMethodComplete closes whichever instance it holds at that moment.
        /// </summary>
        private ShowProgress pbw = new ShowProgress();

        /// <summary>
        /// For showing pop up screen during server configuration
        /// </summary>
        /// <param name="val"></param>
        private void OnWorkerMethodStart(int val)
        {
            MyClass myClass = new MyClass();
            // The completion handler is attached before the thread starts, so a worker that
            // finishes quickly still reaches it.
            myClass.OnWorkerComplete += new MyClass.OnWorkerMethodCompleteDelegate(OnWorkerMethodComplete);
            ThreadStart method = new ThreadStart(myClass.WorkerMethod);
            Thread th = new Thread(method);
            th.Start();
            // The explicit cast needs the hosting window to be SetupTool.AppSettings; any other
            // host throws InvalidCastException here.
            SetupTool.AppSettings pw = (SetupTool.AppSettings)Window.GetWindow(this);
            pbw = new ShowProgress();
            pbw.StatusShow(val.ToString());
            pbw.Owner = pw;
            // With opacity 0 and transparency allowed, the window cannot be seen but, being modal,
            // still blocks input to its owner.
            pbw.Opacity = 0.0;
            pbw.AllowsTransparency = true;
            // ShowDialog returns only once the window is closed, which OnWorkerMethodComplete does
            // when the worker's completion event fires. The status controls below are reset after
            // that.
            pbw.ShowDialog();
            lblsts.Visibility = Visibility.Visible;
            lblss.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;       
        }
        // This method is called from within the background thread...
        private void OnWorkerMethodComplete(string message)
        {
            // This runs on the worker thread, so Close is marshalled onto the window's dispatcher;
            // Invoke blocks the worker until the close has run.
            pbw.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { pbw.Close(); }));
        }
        private void HideProgress()
        {
            lblsts.Visibility = Visibility.Hidden;
            lblss.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;
        }
        private void LoadControlDetail()
        {
            try
            {            
                // The null check covers the handler running before InitializeComponent has
                // connected btnRefresh. The three buttons are enabled on every attempt, even when
                // the load then returns early.
                if (btnRefresh != null)
                {
                    btnRefresh.IsEnabled = true;
                    btnExcel.IsEnabled = true;
                    btnPdf.IsEnabled = true;
                }

                // Nothing loads while the combo box shows no text.
                if (ddlRows.Text == "")
                    return;

                int iRowNum = 100;
                if (!string.IsNullOrEmpty(ddlRows.SelectedItem.ToString()))
                {
                    // A ComboBoxItem's ToString gives its type name, a colon and its content. So
                    // "System.Windows.Controls.ComboBoxItem: 25" gives "25", and "All" is passed
                    // on as 0.
                    string strRows = ddlRows.SelectedItem.ToString().Split(':')[1].Trim();
                    string strVal = (!(strRows == "All") ? strRows : "0");
                    iRowNum = Convert.ToInt32(strVal);
                }
                else
                {
                    return;
                }

                DataAccessLayer.DBA objDBA = new DataAccessLayer.DBA();
                DataSet dsDetail = objDBA.GET_DISK_USAGE_BY_TOP_TABLES(iRowNum);

                // A null result and an empty first table show the same message and leave the grid
                // showing its previous rows.
                if (dsDetail == null)
                {
                    MessageBox.Show("No Database found.", "Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (dsDetail.Tables[0].Rows.Count == 0)
                {
                    MessageBox.Show("No Database found.", "Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error); 
                    return;
                }
                TableLists lsttbl = new TableLists();
                TableList itemx;
                // Each row is copied into a fresh TableList. The column names must match the query
                // result exactly, including "Data (in KB)"; otherwise the indexer throws and the
                // outer catch logs and shows the error.
                for (int i = 0; i < dsDetail.Tables[0].Rows.Count; i++)
                {
                    itemx = new TableList();
                    itemx.Table_Name = dsDetail.Tables[0].Rows[i]["Table_Name"].ToString();
                    // Records and Reserved are parsed as Int32, so a non-integer value or one
                    // above Int32.MaxValue throws. The whole load then stops and the grid keeps
                    // its old rows; Data, Index and Unused stay as text.
                    itemx.Records = Convert.ToInt32(dsDetail.Tables[0].Rows[i]["Records"].ToString());
                    itemx.Reserved = Convert.ToInt32(dsDetail.Tables[0].Rows[i]["Reserved"].ToString());
                    itemx.Data = dsDetail.Tables[0].Rows[i]["Data (in KB)"].ToString();
                    itemx.Index = dsDetail.Tables[0].Rows[i]["Index"].ToString();
                    itemx.Unused = dsDetail.Tables[0].Rows[i]["Unused"].ToString();
                    lsttbl.Add(itemx);
                }
                // grdInfo generates its columns from TableList's properties. The print and export
                // handlers later cast ItemsSource back to TableLists.
                grdInfo.ItemsSource = lsttbl;

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Database Usage report");
                MessageBox.Show(ex.Message, "Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds one typed column per public instance property and one row per item, in the order
        /// GetProperties returns them; ExportToPdf reads these columns by position 0 to 5. Callers
        /// pass a TableLists, which infers T as TableList.
        /// </summary>
        public static DataTable ToDataTable<T>(List<T> items)
        {
            DataTable dataTable = new DataTable(typeof(T).Name);
            //Get all the properties
            PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in Props)
            {
                //Setting column names as Property names
                Type type = (prop.PropertyType.IsGenericType && prop.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)) ? Nullable.GetUnderlyingType(prop.PropertyType) : prop.PropertyType;
                // A Nullable property type is unwrapped to its underlying type, because a
                // DataColumn cannot be typed as System.Nullable.
                dataTable.Columns.Add(prop.Name, type);
            }
            foreach (T item in items)
            {
                var values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {

                    values[i] = Props[i].GetValue(item, null);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }


        /// <summary>
        /// Builds an all-text table for ExcelCreator. Columns are added without a type, so they
        /// default to string, and the int values of Records and Reserved become text when rows are
        /// added. The first row repeats the property names in upper case as a header, e.g.
        /// TABLE_NAME, RECORDS, RESERVED, DATA, INDEX, UNUSED, followed by one row per item.
        /// </summary>
        public static DataTable ToDataTableForExcel<T>(List<T> items)
        {
            DataTable dataTable = new DataTable(typeof(T).Name);
            //Get all the properties
            PropertyInfo[] Props = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (PropertyInfo prop in Props)
            {
                //Setting column names as Property names               
                dataTable.Columns.Add(prop.Name);

            }
            object[] header = new object[Props.Length];
            int j = 0;
            foreach (PropertyInfo prop in Props)
            {
                header[j] = prop.Name.ToUpper();
                j++;
            }
            dataTable.Rows.Add(header);
            foreach (T item in items)
            {
                var values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {
                    values[i] = Props[i].GetValue(item, null);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }



        /// <summary>
        /// Every change of row count reloads the grid at once.
        /// </summary>
        private void ddlRows_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            LoadControlDetail();            
        }

        private void btnPrint_Click_1(object sender, RoutedEventArgs e)
        {

            try
            {
                PrintDialog pd = new PrintDialog();
                if (pd.ShowDialog() == true)
                {
                    string selectedPrinter = pd.PrintQueue.FullName;
                    #region Stream to PDF Printer                    
                    // If no report has been generated yet, ItemsSource is unset and ToDataTable
                    // throws; the catch below shows the message.
                    DataTable dt = ToDataTable((TableLists)grdInfo.ItemsSource);

                    // The PDF is written two directory levels above the executing assembly, e.g.
                    // <root>\bin\Tool.exe gives <root>. It is named from the report timestamp and
                    // left in place, so printing the same report again overwrites it.
                    String path = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\TableUsageDetail_" + lbldt.Content.ToString().Replace("/", "").Replace(":", "").Replace(" ", "") + ".pdf";

                    ExportToPdf(dt, path);

                    // The whole PDF is read back and written as raw job data to the print queue
                    // chosen in the dialog, so the printer receives the PDF bytes unchanged.
                    byte[] printBytes = File.ReadAllBytes(path);

                    PrintQueue printQueue = pd.PrintQueue;

                    using (PrintSystemJobInfo job = printQueue.AddJob())
                    using (Stream printStream = job.JobStream)
                    {
                        printStream.Write(printBytes, 0, printBytes.Length);
                    }

                    #endregion                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Disk Database Table Usage", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
                        
        /// <summary>
        /// The export choice is read the same way as the row count, so
        /// "System.Windows.Controls.ComboBoxItem: PDF" gives "PDF". "Export" falls to the default
        /// case.
        /// </summary>
        private void ddlExport_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (ddlExport.Text == "")
                return;
            string exportval = ddlExport.SelectedItem.ToString().Split(':')[1].Trim();
            switch (exportval)
            {
                case "PDF":
                    try
                    {
                        System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                        if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            DataTable dt = ToDataTable((TableLists)grdInfo.ItemsSource);                            
                            // The name comes from the report timestamp, so exporting the same
                            // report twice to one folder overwrites the first file.
                            ExportToPdf(dt, fbd.SelectedPath + "\\TableUsageDetail_" + lbldt.Content.ToString().Replace("/", "").Replace(":", "").Replace(" ", "") + ".pdf");
                            MessageBox.Show("PDF saved Sucecessfully." + fbd.SelectedPath + "\\TableUsageDetail_" + lbldt.Content.ToString().Replace("/", "").Replace(":", "").Replace(" ", "") + ".pdf", "Table Usage", MessageBoxButton.OK, MessageBoxImage.Information);
                        }       
                    }
                    catch (Exception ex)
                    {
                        Common.Log.WriteLog(ex.ToString(), "PDF-Database Usage report");
                        MessageBox.Show(ex.Message, "PDF-Database Usage report", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    break;
                case "Excel":
                    // This path opens a live Excel workbook through ExportToExcel rather than
                    // saving a file. GenerateReport catches errors that occur inside it.
                    ExportToExcel<TableList, TableLists> obj = new ExportToExcel<TableList, TableLists>();                    
                    ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(grdInfo.ItemsSource);
                    // SourceCollection is the bound TableLists itself, so rows keep their load
                    // order whatever sort the grid shows. Before any report there is no view, and
                    // the null list writes nothing.
                    obj.dataToPrint = (TableLists)view?.SourceCollection;
                    obj.GenerateReport();
                    break;
                default:
                    break;
            }
            // Resetting to "Export" raises this handler again, which falls to the default case.
            // Setting the same index once more raises no further event, so the cycle ends there.
            ddlExport.SelectedIndex = 0;
        }

        /// <summary>
        /// Writes a PDF to path, overwriting any existing file because of FileMode.Create. It holds
        /// a two-column header table of label and value cells, then a data table with one column
        /// per DataTable column.
        /// </summary>
        public void ExportToPdf(DataTable dt, string path)
        {     
            Document doc = new Document();
            PdfWriter writer = PdfWriter.GetInstance(doc, new FileStream(path, FileMode.Create));    
            doc.Open();            
            iTextSharp.text.Font font = FontFactory.GetFont("Helvetica", 9);
            PdfPTable headerTable = new PdfPTable(2);                    
            // Widths are relative, so the label column takes 10/24 of the page width and the value
            // column 14/24.
            float[] widths = new float[] { 10f,14f};          
            headerTable.SetWidths(widths);
            headerTable.WidthPercentage = 100;            
            // Cells fill left to right, so each label is followed by its value; this first label
            // pairs with the database name.
            headerTable.AddCell(new iTextSharp.text.Phrase("Disk Usage By Top Tables:", font));

            headerTable.AddCell(new iTextSharp.text.Phrase(lblDBName.Content.ToString(), font));
            headerTable.AddCell(new iTextSharp.text.Phrase("Server:", font));
            headerTable.AddCell(new iTextSharp.text.Phrase(lblDBServerName.Content.ToString(), font));
            headerTable.AddCell(new iTextSharp.text.Phrase("Dated:", font));
            headerTable.AddCell(new iTextSharp.text.Phrase(lbldt.Content.ToString(), font));
            headerTable.AddCell(new iTextSharp.text.Phrase("Rows:", font));
            // Uses the same ':' split as LoadControlDetail but without Trim, so the value keeps
            // its leading space.
            headerTable.AddCell(new iTextSharp.text.Phrase(ddlRows.SelectedItem.ToString().Split(':')[1], font));
            headerTable.AddCell(new iTextSharp.text.Phrase(" "));
            doc.Add(headerTable); 
            doc.AddAuthor("LORVEBEX Software Pvt. Ltd");            
            doc.Add(new Paragraph("\n"));           
            PdfPTable dataTable = new PdfPTable(dt.Columns.Count);
            // SetWidths needs exactly one width per column, so dt must have six columns, which
            // TableList's six properties provide. The table name gets 9/24 of the width and each
            // other column 3/24.
            float[] dataWidths = new float[] { 9f, 3f, 3f, 3f, 3f,3f};
            dataTable.SetWidths(dataWidths);
            dataTable.WidthPercentage = 100;
            foreach (DataColumn column in dt.Columns)
            {                
                dataTable.AddCell(new iTextSharp.text.Phrase(column.ColumnName, font));      
            }
            // Each row adds exactly six cells, so rows stay aligned under the six header cells.
            foreach (DataRow row in dt.Rows)
            {
                if (dt.Rows.Count > 0)
                {                    
                    dataTable.AddCell(new iTextSharp.text.Phrase(row[0].ToString(), font));              
                    dataTable.AddCell(new iTextSharp.text.Phrase(row[1].ToString(), font));
                    dataTable.AddCell(new iTextSharp.text.Phrase(row[2].ToString(), font));
                    dataTable.AddCell(new iTextSharp.text.Phrase(row[3].ToString(), font));
                    dataTable.AddCell(new iTextSharp.text.Phrase(row[4].ToString(), font));
                    dataTable.AddCell(new iTextSharp.text.Phrase(row[5].ToString(), font));                  
                }

            }
            doc.Add(dataTable);
            doc.Close();                  
        }
        /// <summary>
        /// Saves an .xls through ExcelCreator in a folder the user picks.
        /// </summary>
        private void btnExcel_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // In the name pattern ddmmhhssff, mm is minutes, hh the 12-hour hour and ff
                    // hundredths of a second. The pattern has no separators, so the Replace calls
                    // leave it unchanged.
                    ICollectionView viw = System.Windows.Data.CollectionViewSource.GetDefaultView(grdInfo.ItemsSource);
                    // SourceCollection is the TableLists itself, so the file keeps load order
                    // regardless of any sort applied in the grid.
                    DataTable dt = ToDataTableForExcel((TableLists)viw.SourceCollection);
                    string fileName = fbd.SelectedPath + "\\TableUsageDetail_" + DateTime.Now.ToString("ddmmhhssff").Replace("/", "").Replace(":", "").Replace(" ", "") + ".xls";
                    ExcelCreator.Create(dt, fileName);
                    // An audit failure is ignored, so the save is still confirmed.
                    try
                    {
                        AuditLogging.InsertLog("Database Table Report", SetupTool.AppSettings.LoginUserId, "Excel Generated.");
                    }
                    catch (Exception ex)
                    {
                    }
                    MessageBox.Show("Excel workbook saved Sucecessfully." + fileName, "Table Usage", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                
             }
            catch (Exception ex)
            {
                // Failures here are only logged; the user sees no message.
                Common.Log.WriteLog(ex.ToString(), "Excel Download-Database Usage report");
            }
        }

        /// <summary>
        /// Follows the Excel button's flow but writes a PDF through ExportToPdf. The name comes
        /// from the current time, not the report timestamp, so repeated exports get distinct files.
        /// </summary>
        private void btnPdf_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog fbd= new System.Windows.Forms.FolderBrowserDialog();
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DataTable dt = ToDataTable((TableLists)grdInfo.ItemsSource);
                    string fileName = fbd.SelectedPath + "\\TableUsageDetail_" + DateTime.Now.ToString("ddmmhhssff").Replace("/", "").Replace(":", "").Replace(" ", "") + ".pdf";
                    ExportToPdf(dt, fileName);
                    try
                    {
                        AuditLogging.InsertLog("Database Table Report", SetupTool.AppSettings.LoginUserId, "PDF Generated.");
                    }
                    catch (Exception ex)
                    {
                    }
                    MessageBox.Show("PDF saved Sucecessfully." + fileName, "Table Usage", MessageBoxButton.OK, MessageBoxImage.Information);
                }             
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "PDF-Database Usage report");
            }
        }

        /// <summary>
        /// Runs the same sequence as btlGenerate_Click_1, with lblWebSite_Copy as the wait
        /// indicator instead of the button caption.
        /// </summary>
        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                lblWebSite_Copy.Visibility = Visibility.Visible;
                // Invoking an empty action at Render priority lets the dispatcher process pending
                // work down to that priority. This draws the wait label before the blocking load
                // below.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);
                UC_DBUsageReport.mymethod obj = new UC_DBUsageReport.mymethod(Load);
                obj.BeginInvoke(null, null);
                LoadControlDetail();
                obj = new UC_DBUsageReport.mymethod(Load2);
                obj.BeginInvoke(null, null);
                lblsts.Content = "";
                lbldt.Content = DateTime.Now.ToString("dd/MM/yyyy hh:mm ss");
                lblWebSite_Copy.Visibility = Visibility.Hidden;

                try
                {
                    AuditLogging.InsertLog("Database Table Report", SetupTool.AppSettings.LoginUserId, "Database Table Report Generated.");
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception)
            {                
            }
        }
        /// <summary>
        /// Parameterless delegate whose BeginInvoke runs Load or Load2 on a thread-pool thread.
        /// </summary>
        public delegate void mymethod();
        /// <summary>
        /// Runs off the UI thread: it writes Msg there and posts the label update to lblsts's
        /// dispatcher. That update shows "Please Wait.." only if nothing else has written Msg by
        /// the time it runs.
        /// </summary>
        private void Load()
        {
            Msg = "Please Wait..";            
            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            lblsts.Dispatcher.BeginInvoke(DispatcherPriority.Render, UpdateMyDelegate, 1);
        }
        /// <summary>
        /// Clears the status text the same way. Both updates read the shared Msg when they run, so
        /// the final text depends on which thread wrote Msg last.
        /// </summary>
        private void Load2()
        {
            Msg = "";            
            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            lblsts.Dispatcher.BeginInvoke(DispatcherPriority.Render, UpdateMyDelegate, 1);
        }
        /// <summary>
        /// Loads the grid synchronously on the UI thread between posting Load and Load2, then
        /// stamps lbldt. The timestamp later used in PDF file names therefore marks when loading
        /// finished.
        /// </summary>
        private void btlGenerate_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                btlGenerate.Content = "Loading...";
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { }), System.Windows.Threading.DispatcherPriority.Render);
                // Load's posted label update has to wait for the UI thread, which
                // LoadControlDetail below keeps busy.
                UC_DBUsageReport.mymethod obj = new UC_DBUsageReport.mymethod(Load);
                obj.BeginInvoke(null, null);
                LoadControlDetail();
                obj = new UC_DBUsageReport.mymethod(Load2);
                obj.BeginInvoke(null, null);
                lblsts.Content = "";
                lbldt.Content = DateTime.Now.ToString("dd/MM/yyyy hh:mm ss");
                btlGenerate.Content = "GENERATE REPORT";
                try
                {
                    // Audit failures are ignored because the report is already on screen.
                    AuditLogging.InsertLog("Database Table Report", SetupTool.AppSettings.LoginUserId, "Database Table Report Generated.");
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Restores the caption even if loading threw.
                btlGenerate.Content = "GENERATE REPORT";
            }
        }
    }
    /// <summary>
    /// One row of the usage grid. The order of its six public properties sets the grid columns, the
    /// PDF columns and the Excel header. Records and Reserved are int; the rest hold the query's
    /// text as read.
    /// </summary>
    public class TableList
    {
        string table_Name;
        int records;
        int reserved;
        string data;
        string index;
        string unused;

        public string Table_Name
        {
            get
            {
                return table_Name;
            }

            set
            {
                table_Name = value;
            }
        }

        public int Records
        {
            get
            {
                return records;
            }

            set
            {
                records = value;
            }
        }

        public int Reserved
        {
            get
            {
                return reserved;
            }

            set
            {
                reserved = value;
            }
        }

        public string Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }

        public string Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }

        public string Unused
        {
            get
            {
                return unused;
            }

            set
            {
                unused = value;
            }
        }
    }
    /// <summary>
    /// Named list type that grdInfo binds to, that the handlers cast ItemsSource back to, and that
    /// satisfies ExportToExcel's U constraint.
    /// </summary>
    public class TableLists : List<TableList>
    {

    }
}
