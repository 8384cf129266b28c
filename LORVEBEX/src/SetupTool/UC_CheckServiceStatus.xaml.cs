/*
 * Shows the state and memory use of the configured Windows services, helper programs and one IIS
 * site in a read-only grid, and starts a stopped entry from its row's Start button.
 * LoadServiceDetail builds the rows from three configuration keys plus the site, and records every
 * entry that is not running in the static strServicess. LodaServiceStatus binds those rows and
 * colours each status cell by row index. btnStart_Click_1 picks a start method from the entry's
 * name and then reloads. The first load runs from the grid's Loaded event, and sorting is
 * cancelled so the colouring order stays right.
 */
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LORVEBEX.DataLibrary;
using Microsoft.Web.Administration;

namespace SetupTool
{
    public partial class UC_CheckServiceStatus : UserControl
    {
        #region Variable

     

        /// <summary>
        /// Static, so every instance of this control shares one builder. LoadServiceDetail replaces
        /// it at the start of each load and adds one "&gt; name" line per entry found not running,
        /// so it reflects only the most recent load.
        /// </summary>
        public static StringBuilder strServicess = new StringBuilder();
        /// <summary>
        /// Folder of the running assembly, where helper executables are started by name.
        /// </summary>
        string SoftwareRootPath;
        #endregion Variable

        #region Constructor

        public UC_CheckServiceStatus()
        {
            InitializeComponent();
            // The constructor binds nothing; the grid's Loaded event performs the first load.
            SoftwareRootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            try
            {
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Service Status", AppSettings.LoginUserId, "Service Status");
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Service Status");
            }

        }

        #endregion Constructor
        #region Events
        /// <summary>
        /// Reloads first and writes the audit entry afterwards, and a failed audit write is
        /// silently ignored.
        /// </summary>
        private void btnRefresh_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            LodaServiceStatus();
            try
            {
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Services Status", AppSettings.LoginUserId, "Services Status Refreshed.");
            }
            catch
            {
            }
        }
        #endregion Events
        #region Functions

        private void LodaServiceStatus()
        {
            try
            {              
                // LoadServiceDetail returns null after an error, which leaves the grid empty and
                // gives the loop below no items.
                gridServiceStatus.ItemsSource= LoadServiceDetail();
          
                var bc = new BrushConverter();                 
                var rIterator = 0;
                // Cells are looked up by position, which matches the bound list because sorting is
                // cancelled. A null cell is skipped.
                foreach (ServiceDetail item in gridServiceStatus.Items)
                {
                    DataGridCell cell = GetCell(rIterator, 1);
                    if (cell != null)
                    {
                        // Only "Stopped" is red, and every other status string the checks return
                        // is shown green.
                        if (item.ServiceStatus == "Stopped") 
                            cell.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Red");
                        else
                            cell.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Green");

                    } rIterator++;
                }


            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load Servicess running status");
                System.Windows.MessageBox.Show("Error:" + ex.Message);               
            }
        }

        /// <summary>
        /// Returns a List of ServiceDetail, or null after any exception. In that case the error is
        /// logged and shown, and strServicess keeps whatever was added before the failure.
        /// </summary>
        public IEnumerable LoadServiceDetail()
        {
            try
            {

                strServicess = new StringBuilder();
                List<ServiceDetail> lstserDT = new List<ServiceDetail>(); 
                 
                // Holds the ChildWindowsServiceName list followed by the DatabaseCleanUpTool list.
                // For example, "A,B" and "C" join to "A,B,C" and give three entries. A missing key
                // makes ToString throw here.
                string[]  strChildwinServices=( System.Configuration.ConfigurationManager.AppSettings["ChildWindowsServiceName"].ToString()+","+ System.Configuration.ConfigurationManager.AppSettings["DatabaseCleanUpTool"].ToString()).Split(',');

                // Entries under the ParentService key are checked with EXE_CheckWinServiceStatus
                // and form the first rows of the grid.
                string strParentwinService = System.Configuration.ConfigurationManager.AppSettings["ParentService"].ToString();
                foreach (string getService in strParentwinService.Split(','))
                {                 

                    string wState = Common.SiteConfig.EXE_CheckWinServiceStatus(getService);
                    // An entry reported as "NA" gets no row and is not recorded in strServicess.
                    if (wState != "NA")
                    {
                        if (wState == "Stopped")
                            strServicess.AppendLine("> " + getService);
                        // MemoryCount is the GetMemoryUsage result with " k" appended, so 2048 is
                        // shown as "2048 k".
                        lstserDT.Add(new ServiceDetail { ServiceName = getService, ServiceStatus = wState, MemoryCount = Common.CPU.GetMemoryUsage(getService).ToString()+" k" });

                    }


                }

                string wwState = "";
                int i;
                for (i = 0; i < strChildwinServices.Length; i++)
                {
                    var getwinService = strChildwinServices[i];
                    wwState = Common.SiteConfig.EXE_CheckServiceStatus(getwinService);
                    // Every entry in this list gets a row, and any state other than "Running" is
                    // recorded, whereas the first loop records only "Stopped".
                    if (wwState != "Running")
                        strServicess.AppendLine("> " + getwinService);
                    // The row's status comes from a second EXE_CheckServiceStatus call rather than
                    // from wwState, so the shown status and the strServicess entry are read at
                    // different moments.
                    lstserDT.Add(new ServiceDetail { ServiceName = getwinService, ServiceStatus = Common.SiteConfig.EXE_CheckServiceStatus(getwinService), MemoryCount = Common.CPU.GetMemoryUsage(getwinService).ToString() + " k" });

                }
                string strMVICSite = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                // The site named by the Site key is matched by exact, case-sensitive name, and if
                // no site matches, no IIS row is added.
                using (ServerManager objServerManager = new ServerManager())
                {
                    SiteCollection objSiteColl = objServerManager.Sites;
                    if (objSiteColl != null)
                    {
                        foreach (Site objSite in objSiteColl)
                        {
                            if (objSite.Name == strMVICSite)
                            {
                                if (objSite.State.ToString() != "Started")
                                    strServicess.AppendLine("> IIS:" + objSite.Name);
                                // The "IIS:" prefix sends this row down the site start path in
                                // btnStart_Click_1. Any state other than Started is shown as
                                // "Stopped", and MemoryCount stays null, so the Memory cell is
                                // blank.
                                lstserDT.Add(new ServiceDetail{ServiceName = "IIS:"+objSite.Name, ServiceStatus =  objSite.State.ToString() == "Started" ? "Running" : "Stopped" });
                                break;
                            }

                        }
                    }

                }
           
                return lstserDT;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Error:Load Servicess running status: Start Service");
                System.Windows.MessageBox.Show("Error:" + ex.Message);               
                return null;

            }
        }
        
        #endregion Functions
        #region Button Events
        private void btnNext_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast throws if the control is not hosted in an AppSettings window, and the
            // exception is not caught.
            AppSettings appSettings = (AppSettings)System.Windows.Window.GetWindow(this);
            appSettings.SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            AppSettings appSettings = (AppSettings)System.Windows.Window.GetWindow(this);
            appSettings.SwitchPreviousMenu();
        }

       
        #endregion  Button Events
        #region User Defined

        #region Events



        /// <summary>
        /// Colours a "Stopped" status red as each row is generated, for example when virtualized
        /// rows are created on scrolling. It never sets green.
        /// </summary>
        private void gridServiceStatus_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            DataGridCell cell = GetCell(e.Row.GetIndex(), 1);
            if (cell != null)
            {
                ServiceDetail service = (ServiceDetail)e.Row.Item;
                if (service.ServiceStatus == "Stopped")
                {
                    var bc = new BrushConverter();
                    cell.Foreground = (SolidColorBrush)bc.ConvertFromString("Red");
                }
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first descendant of type T, or
        /// null.
        /// </summary>
        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Returns null only when GetRow yields no row. If the cells presenter is still missing
        /// after scrolling, it returns a new DataGridCell that is not in the grid.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = GetRow(row);
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    gridServiceStatus.ScrollIntoView(rowContainer, gridServiceStatus.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                DataGridCell cell = new DataGridCell();
                if (presenter != null)
                {
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);
                }
                return cell;
            }
            return null;
        }
        /// <summary>
        /// On a miss this forces layout and scrolls the item into view so that the row container is
        /// generated. It can still return null, and an index outside Items throws.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            DataGridRow row = (DataGridRow)gridServiceStatus.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                gridServiceStatus.UpdateLayout();
                gridServiceStatus.ScrollIntoView(gridServiceStatus.Items[index]);
                row = (DataGridRow)gridServiceStatus.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }
        #endregion Events
        #endregion User Defined

        /// <summary>
        /// First load of the page, run once the grid is in the visual tree so that row containers
        /// can be generated for colouring.
        /// </summary>
        private void gridServiceStatus_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LodaServiceStatus();
        }

        /// <summary>
        /// Cancels sorting so that row indexes keep matching the order of the bound list.
        /// </summary>
        private void gridServiceStatus_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
        }

        

        /// <summary>
        /// The clicked button's DataContext is the row's ServiceDetail, and a row already "Running"
        /// is left alone. Any exception, such as one from a missing ParentWindowsServiceName key,
        /// is logged and shown.
        /// </summary>
        private void btnStart_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                
                string strParentService = System.Configuration.ConfigurationManager.AppSettings["ParentWindowsServiceName"].ToString();
                ServiceDetail service = ((System.Windows.FrameworkElement)sender).DataContext as ServiceDetail;
              
                if (service.ServiceStatus != "Running")
                {
                    // Site rows are started through SiteConfig.StartSite with the prefix removed,
                    // so "IIS:Default" becomes "Default". Start_IISSite runs only if that call
                    // throws, and only this fallback writes an audit entry and shows a message.
                    if (service.ServiceName.Contains("IIS:"))
                    {
                        try
                        {
                            SiteConfig.StartSite(service.ServiceName.Replace("IIS:",""));
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                if (Start_IISSite(service.ServiceName.Replace("IIS:", "")) == true)
                                {
                                    try
                                    {
                                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Services Status", AppSettings.LoginUserId, "Web Site Started:" + service.ServiceName);
                                    }
                                    catch
                                    {
                                    }
                                    System.Windows.MessageBox.Show("Web site started successfully.", "Service Status Certificate", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    try
                                    {
                                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Services Status", AppSettings.LoginUserId, "Web Site Unable start:" + service.ServiceName);
                                    }
                                    catch
                                    {
                                    }
                                    Log.WriteLog(service.ServiceName.Replace("IIS:", "")+" Web Site Unable start,Please contact with administrator .", "Service Status");
                                    System.Windows.MessageBox.Show(service.ServiceName.Replace("IIS:", "") + " Web Site Unable start,Please contact with administrator.", "Service Status", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                                }

                            }
                            catch
                            {
                                try
                                {
                                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Services Status", AppSettings.LoginUserId, "Web Site Unable start:" + service.ServiceName);
                                }
                                catch
                                {
                                }
                                Log.WriteLog(service.ServiceName.Replace("IIS:", "") + " Web Site Unable start,Please contact with administrator .", "Service Status");
                                System.Windows.MessageBox.Show(service.ServiceName.Replace("IIS:", "") + " Web Site Unable start,Please contact with administrator.", "Services", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            }
                        }
                    }
                    else
                    {
                        // Only the row named exactly as the ParentWindowsServiceName setting is
                        // started as that service.
                        if (strParentService == service.ServiceName)
                        {
                            SiteConfig.Exe_StartProcess(strParentService);
                        }
                        else if (service.ServiceName.Contains("DatabaseAdministrator"))
                        {
                            System.Diagnostics.Process[] pProcess = null;

                            System.Diagnostics.Process process = null;

                            // Starts DatabaseAdministrator.exe hidden from SoftwareRootPath only
                            // when no process with that name is running, so repeated clicks do not
                            // launch a second copy.
                            pProcess = System.Diagnostics.Process.GetProcessesByName("DatabaseAdministrator");
                            if (pProcess.Length == 0)
                            {
                                process = new System.Diagnostics.Process();
                                process.StartInfo.WorkingDirectory = SoftwareRootPath;
                                process.StartInfo.FileName = "DatabaseAdministrator.exe";
                                process.StartInfo.CreateNoWindow = true;
                                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                                process.Start();
                            }
                        }
                        else
                        {
                            // Any other entry is launched as an executable named after it in
                            // SoftwareRootPath; for example, "Worker" runs Worker.exe from that
                            // folder.
                            System.Diagnostics.Process.Start(SoftwareRootPath+ "\\"+service.ServiceName + ".exe");
                        }

                        try
                        {
                            // Written after any of the three branches, including when
                            // DatabaseAdministrator was already running and nothing was started.
                            LORVEBEX.DataLibrary.AuditLogging.InsertLog("Services Status", AppSettings.LoginUserId, "Services Started:" + service.ServiceName);
                        }
                        catch
                        {
                        }
                    }
                    // Reloads after both the site path and the program paths, so the grid shows
                    // the new states.
                    LodaServiceStatus();
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load Servicess running status: Start Service");
                System.Windows.MessageBox.Show("Error:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks for a site whose name matches after trimming and ignoring case, and acts only if
        /// that site is Stopped, Stopping or Unknown; it sets ServerAutoStart and starts it.
        /// Returns false when no such site is found, including when the site is already started,
        /// and when an exception occurs, which is logged.
        /// </summary>
        private bool Start_IISSite(string VMS_SITE)
        {

            try
            {
                using (ServerManager objServerManager = new ServerManager())
                {
                    SiteCollection objSiteColl = objServerManager.Sites;
                    if (objSiteColl != null)
                    {
                        foreach (Site objSite in objSiteColl)
                        {
                            if (objSite.State == ObjectState.Stopped || objSite.State == ObjectState.Stopping || objSite.State == ObjectState.Unknown)
                            {
                                if (objSite.Name.Trim().ToUpper() == VMS_SITE.Trim().ToUpper())
                                {
                                    objSite.ServerAutoStart = true;
                                    objSite.Start();
                                    objServerManager.CommitChanges();
                                     return true;
                                }
                            }

                        }
                    }
                    objServerManager.CommitChanges();
                }
                return false;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Start IIS Site");
                return false;
            }
        }
 
    }

    /// <summary>
    /// One grid row. A site row's ServiceName carries the "IIS:" prefix that btnStart_Click_1 uses
    /// to choose the start path.
    /// </summary>
    public class ServiceDetail
    {
        public string ServiceName { get; set; }
        public string ServiceStatus { get; set; }
        public string MemoryCount { get; set; }
    }
}
