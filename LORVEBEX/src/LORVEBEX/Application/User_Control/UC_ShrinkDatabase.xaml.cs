/*
 * Runs a WPF screen that shows the connected SQL Server database's data size, its log file size
 * and path, and the free space on the log file's drive, and offers three actions on them. The
 * database shrink button and the log file button each stop the web site and the configured Windows
 * services, run SQL through DataAccessLayer.DBA, and restart what they stopped. Each collects a
 * plain-text step log in a StringBuilder that is written out at the end, and a failure flag set
 * along the way picks the final message. LoadDBDetail fills the labels and the DB_MDF_FilePath and
 * LogFileName_Logical properties that the log rebuild reads later, so it must run before that
 * button is used. The auto-shrink checkbox with its TURN ON button switches the database's
 * AUTO_SHRINK option, and the SAVE button stores the log-shrink thresholds as global configuration
 * values.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.DirectoryServices;
using System.Diagnostics;
using System.Configuration;


namespace LORVEBEX.Application.User_Control
{
    /// <summary>
    /// Interaction logic for UC_ShrinkDatabase.xaml
    /// </summary>
    public partial class UC_ShrinkDatabase : UserControl
    {
        /// <summary>
        /// Set once in the constructor to the parent of the directory that holds the executing
        /// assembly.
        /// </summary>
        private string SoftwareRootPath;

        /// <summary>
        /// Fills the name labels from the connection string, loads sizes and the auto-shrink state,
        /// colours the auto-shrink label, loads the saved auto-mode settings and writes a page-load
        /// audit entry, in that order.
        /// </summary>
        public UC_ShrinkDatabase()
        {
            InitializeComponent();
           
            // The connection is never opened; it is built only so Database and DataSource can be
            // parsed out of the connection string.
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Common.SQLConnection.GetConnectionString());
            lblDBName.Content = conn.Database;
            lblDBName1.Content = conn.Database;
            lblDBServerName.Content = conn.DataSource;

            lblDBName_Copy.Content = conn.Database;
            lblDBServerName_Copy.Content = conn.DataSource;

            // Runs before the colour check below because it sets chkAutoShrink from sys.databases.
            // Setting IsChecked in code raises the Checked or Unchecked event, so
            // chkAutoShrink_Checked, and its warning box when the value is true, can already run
            // here during construction.
            LoadDBDetail();
            
            // Two GetDirectoryName calls go up two levels, for example C:\App\bin\Tool.exe gives
            // C:\App\bin and then C:\App.
            SoftwareRootPath = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

            var converter = new System.Windows.Media.BrushConverter();
            // Green when LoadDBDetail found auto shrink on, red otherwise, including when that
            // lookup returned early and left the box unchecked.
            if (chkAutoShrink.IsChecked == true && chkAutoShrink.IsChecked != null)
            {
                lblAutoShrink.Foreground = (SolidColorBrush)converter.ConvertFromString("Green");
            }
            else
            {
                lblAutoShrink.Foreground = (SolidColorBrush)converter.ConvertFromString("Red");
            }

            LoadAutoShrinkDetail();
           

            // An audit failure is only written to the local log so that the screen still opens.
            try
            {
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Database Shrink", SetupTool.AppSettings.LoginUserId, "Database Shrink Page Loaded");

            }
            catch (Exception ex)
            {

                Common.Log.WriteLog(ex.ToString(), "Database Shrink");
            }
          
        }
        /// <summary>
        /// Reads the three saved auto-mode values into the controls; any exception is shown in a
        /// message box and leaves the controls as they were.
        /// </summary>
        private void LoadAutoShrinkDetail()
        {
            try
            {
                // The three arguments appear to name the key, the value column and the key column;
                // Convert.ToString turns a null result into an empty string.
                txtTempDBLogFileSize.Text = Convert.ToString(DataAccessLayer.CommAccess.GetGlobal_Configuration_Details("DB_TEMP_DB_LOG_FILE_MAX_SIZE", "parameter_value", "parameter_name"));
                txtDBLogAutoShrink_ReqSize.Text = Convert.ToString(DataAccessLayer.CommAccess.GetGlobal_Configuration_Details("DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE", "parameter_value", "parameter_name"));
                string TempStrChk = Convert.ToString(DataAccessLayer.CommAccess.GetGlobal_Configuration_Details("DB_CLEAR_LOG_FILE_ACTIVE", "parameter_value", "parameter_name"));
                // Only "0", null or empty count as inactive; any other stored text, such as "1",
                // checks the box.
                chkActive.IsChecked = (TempStrChk == "0" || string.IsNullOrEmpty(TempStrChk)) ? false : true;
                chkActive.Content = (TempStrChk == "0" || string.IsNullOrEmpty(TempStrChk)) ? "Inactive" : "Active";
                // Both size boxes are editable only while the auto mode is active, matching what
                // txtChkActive_Click_1 does on later clicks.
                txtTempDBLogFileSize.IsEnabled = (chkActive.IsChecked == true && chkActive.IsChecked != null) ? true : false;
                txtDBLogAutoShrink_ReqSize.IsEnabled = (chkActive.IsChecked == true && chkActive.IsChecked != null) ? true : false;
            }
            catch (Exception ex)
            {
               
                MessageBox.Show(ex.Message, "Shrink Log Auto Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /// <summary>
        /// Reads the space details DataSet and the auto-shrink flag and fills the size labels, the
        /// log path, the drive free space and the two path properties; any exception is shown in a
        /// message box and stops the remaining steps.
        /// </summary>
        private void LoadDBDetail()
        {
            try
            {
                DataAccessLayer.DBA daDba = new DataAccessLayer.DBA();
                DataSet DSArcSpaceDetail = daDba.GetDBSpaceDetail();
                // A null result or no tables leaves every label at its previous value and skips
                // the auto-shrink lookup as well.
                if (DSArcSpaceDetail == null) return;
                if (DSArcSpaceDetail.Tables.Count == 0) return;
                if (DSArcSpaceDetail.Tables[0].Rows.Count > 0)
                {
                    lblCurrAllSpc.Content = DSArcSpaceDetail.Tables[0].Rows[0]["db_size"].ToString().Trim();
                }

                //# Log File Path
                if (DSArcSpaceDetail.Tables[1].Rows.Count > 0)
                {

                    // The size text loses its " KB" suffix and is divided by 1024, so "20480 KB"
                    // shows as 20 and "1536 KB" as 1.5, in MB as the label says.
                    lblLogFileSize.Content = Convert.ToString(Convert.ToDouble(DSArcSpaceDetail.Tables[1].Rows[1]["size"].ToString().Trim().Replace(" KB", "")) / 1024);
                }

                // The first three characters give the drive root, for example D:\Data\app_log.ldf
                // gives "D:\", which is the same form as DriveInfo.Name uses.
                string TempDrv = DSArcSpaceDetail.Tables[1].Rows[1]["filename"].ToString().Trim().Substring(0, 3);
                txtDBLogPhyPath.Text = DSArcSpaceDetail.Tables[1].Rows[1]["filename"].ToString().Trim();
                // Stored for the log rebuild, which reattaches the database from this file.
                DB_MDF_FilePath = DSArcSpaceDetail.Tables[1].Rows[0]["filename"].ToString().Trim();

                // Logical name used later in ALTER DATABASE ... MODIFY FILE after the log has been
                // rebuilt.
                LogFileName_Logical = DSArcSpaceDetail.Tables[1].Rows[1]["name"].ToString().Trim();
                // If no ready drive matches, the free-space label keeps its old value, which is
                // null on first load.
                foreach (DriveInfo info in DriveInfo.GetDrives())
                {
                    if (info.IsReady && info.Name == TempDrv)
                    {
                        // Bytes are divided by 1024^3 and rounded to two places, so 53687091200
                        // free bytes shows as 50 (GB).
                        lblAvailPhysicalStor.Content = Convert.ToString(Math.Round(Convert.ToDouble(info.TotalFreeSpace) / (1024 * 1024 * 1024.0), 2));
                    }
                }
                {
                    
                    System.Text.StringBuilder StrQuery = new System.Text.StringBuilder();
                    // Single quotes in the name are doubled, so O'Brien becomes 'O''Brien' in the
                    // SQL literal.
                    StrQuery.Append("SELECT is_auto_shrink_on  FROM  sys.databases  WHERE name='" + lblDBName.Content.ToString().Trim().Replace("'", "''") + "'");
                    {
                        DataSet DSQCheck;
                        {
                            DataAccessLayer.DBA daAuth = new DataAccessLayer.DBA();
                            
                            DSQCheck = daAuth.ExecuteDatasetScript(StrQuery);
                            // These returns leave chkAutoShrink unchanged, so the constructor then
                            // colours the label red.
                            if (DSQCheck == null) return;
                            if (DSQCheck.Tables.Count == 0) return;
                            if (DSQCheck.Tables[0].Rows.Count > 0)
                            {
                                // The bit column comes back as the text "True" or "False", which
                                // Convert.ToBoolean parses; setting IsChecked here raises the
                                // checkbox event handler.
                                chkAutoShrink.IsChecked = Convert.ToBoolean(DSQCheck.Tables[0].Rows[0]["is_auto_shrink_on"].ToString().Trim());
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                
                MessageBox.Show(ex.Message, "Shrink Database info", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        #region Event Back and Next

        /// <summary>
        /// Changes only the on-screen state; nothing is stored until SAVE is pressed.
        /// </summary>
        private void txtChkActive_Click_1(object sender, RoutedEventArgs e)
        {
            chkActive.Content = (chkActive.IsChecked == true) ? "Active" : "Inactive";
            txtTempDBLogFileSize.IsEnabled = (chkActive.IsChecked == true && chkActive.IsChecked != null) ? true : false;
            txtDBLogAutoShrink_ReqSize.IsEnabled = (chkActive.IsChecked == true && chkActive.IsChecked != null) ? true : false;
        }
        private void btnSave_Click_1(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// The cast requires this control to be hosted in a SetupTool.AppSettings window; any other
        /// host throws InvalidCastException.
        /// </summary>
        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings currentWindow = (SetupTool.AppSettings)Window.GetWindow(this);
            currentWindow.SwitchPreviousMenu();
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            SetupTool.AppSettings currentWindow = (SetupTool.AppSettings)Window.GetWindow(this);
            currentWindow.SwitchNextMenu();
        }
        #endregion

        #region Progress bar
        /// <summary>
        /// The delegate lets the label and bar update be queued on the dispatcher with the
        /// percentage as its argument.
        /// </summary>
        private delegate void UpdateMyDelegatedelegate(Int32 i);
        UpdateMyDelegatedelegate UpdateMyDelegate;
        /// <summary>
        /// Shows the percentage, moves the bar and copies the shared Msg field into the status
        /// label; Msg is read when this runs, not when it was queued.
        /// </summary>
        private void UpdateMyDelegateLabel(Int32 i)
        {
            lblss.Content = i.ToString() + "%";
            PbStatus.Value = i;
            PbStatus.Visibility = Visibility.Visible;
            lblsts.Content = Msg;
        }
        /// <summary>
        /// Each call blocks until a modal progress window closes, then queues the inline label
        /// update. Callers pass rising percentages such as 1, 10, 20, 30, 65, 75 and 100.
        /// </summary>
        private void UpdateProgress(string message, int progress)
        {
            // Stored in the field because the queued delegate only carries the integer.
            Msg = message;
            OnWorkerMethodStart(progress);
            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            // BeginInvoke only queues the update; it runs the next time the dispatcher works
            // through its queue, for example inside a later modal window's message loop or after
            // the click handler returns.
            lblsts.Dispatcher.BeginInvoke(DispatcherPriority.Normal, UpdateMyDelegate, progress);
        }
        public string Msg;
        /// <summary>
        /// Starts a worker thread and then shows a modal ShowProgress window. ShowDialog blocks the
        /// UI thread until OnWorkerMethodComplete closes that window from the worker's completion
        /// callback.
        /// </summary>
        private void OnWorkerMethodStart(Int32 val)
        {
            // A fresh worker object and thread are made on every progress step.
            MyClass worker = new MyClass();
            worker.OnWorkerComplete += new MyClass.OnWorkerMethodCompleteDelegate(OnWorkerMethodComplete);
            ThreadStart ts = new ThreadStart(worker.WorkerMethod);
            Thread t = new Thread(ts);
            t.Start();


            SetupTool.AppSettings Parentwindow = (SetupTool.AppSettings)Window.GetWindow(this);

            // Replaces pbw before the dialog opens, so the completion callback closes this window
            // and not an earlier one.
            pbw = new ShowProgress();
            pbw.StatusShow(val.ToString());
            pbw.Owner = Parentwindow;
            // The inline status controls become visible only after the dialog has closed.
            pbw.ShowDialog();
            lblsts.Visibility = Visibility.Visible;
            lblss.Visibility = Visibility.Visible;
            PbStatus.Visibility = Visibility.Visible;
            Status.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Called on the worker thread, so Close is marshalled to the window's own dispatcher.
        /// </summary>
        private void OnWorkerMethodComplete(String message)
        {
            // Invoke waits until the window has closed before the worker thread continues.
            pbw.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { pbw.Close(); }));
        }
        /// <summary>
        /// This first instance is replaced before it is ever shown.
        /// </summary>
        private ShowProgress pbw = new ShowProgress();
        /// <summary>
        /// Called only on the success paths; after a failure the inline bar stays visible with its
        /// last message.
        /// </summary>
        private void HideProgress()
        {
            lblsts.Visibility = Visibility.Hidden;
            lblss.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;
            brdProgress.Visibility = Visibility.Hidden;
        }

        #endregion


        #region Event Setup menu

        /// <summary>
        /// Order: set rights, confirm, stop the site, the parent service and the child services,
        /// shrink, restart the site and the parent service, report. tchkStopped gathers every
        /// failure, and StrQuery holds only the text log, not SQL.
        /// </summary>
        private void btnDBShrink_Click_1(object sender, RoutedEventArgs e)
        {
            System.Text.StringBuilder StrQuery = new System.Text.StringBuilder();
            try
            {
                // If the app setting is missing, ToString on null throws and the outer catch
                // reports it before anything has been stopped.
                string parentService = System.Configuration.ConfigurationManager.AppSettings["ParentWindowsServiceName"].ToString();

                StrQuery.AppendLine("# Shrink Database");
                StrQuery.AppendLine("-----------------------------------------------");
                StrQuery.AppendLine("");
               
                #region "SP Configure DB Rights"
                // A failure here is only logged. This step runs before the confirmation, so it
                // runs even when the user answers No.
                try
                {
                    DataAccessLayer.DBA daCountCheck = new DataAccessLayer.DBA();
                    daCountCheck.SP_Configure_DB();
                    StrQuery.AppendLine("SP Configure rights");
                }
                catch(Exception exc2)
                {
                    Common.Log.WriteLog(exc2.ToString(), "Shrink Database-Log file clear");
                }
                #endregion

                bool tchkStopped = false;
                MessageBoxResult result = MessageBox.Show("Are you sure to shrink database. This may cause performance issue.", "Shrink Database", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    #region Event Shrink Click

                    // The button text acts as a busy indicator and is restored in finally.
                    btnDBShrink.Content = "Please Wait...";
                    btnDBShrink.FontSize = 11;
                    // Invoking an empty delegate at Render priority lets the dispatcher finish
                    // pending rendering work first, so the changed button text is drawn before the
                    // UI thread is held by the long synchronous steps.
                    App.Current.Dispatcher.Invoke(new Action(
                                          delegate
                                          {}), System.Windows.Threading.DispatcherPriority.Render);

                    UpdateProgress("Initiating...", 1);

                    MessageBox.Show("Please wait while completion,Do not Close Application or Shut down your machine, It will take few Second's.", "Shrink Database", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    StrQuery.AppendLine("> Connection Established");
                    // Key "Site" holds the web site name; a missing key throws and is handled by
                    // the outer catch.
                    string SiteName = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                    #region "IIS & EXE service site stopped "
                    if (Common.SiteConfig.StopSite(SiteName) == false)
                    {
                        UpdateProgress("Initiating...", 10);
                        StrQuery.AppendLine("> IIS Stoped ");
                        // Child services are stopped only when the parent service stop returns
                        // true. If it returns false, the child loop is skipped and tchkStopped is
                        // set, so the shrink does not run.
                        if (Common.SiteConfig.Exe_StopProcess(parentService))
                        {
                            UpdateProgress("Initiating...", 20);
                            StrQuery.AppendLine("> " + parentService + " Windows Service Stoped ");


                            // The list is comma-separated and not trimmed, so "SvcA, SvcB" passes
                            // " SvcB" with its leading space.
                            string[] TempExes = System.Configuration.ConfigurationManager.AppSettings["ChildWindowsServiceName"].ToString().Split(',');
                            try
                            {
                                UpdateProgress("Initiating...", 30);
                                for (int i = 0; i < TempExes.Length; i++)
                                {
                                    try
                                    {
                                        if (!Common.SiteConfig.Exe_StopProcess(TempExes[i]))
                                            throw new Exception("Child service not stopped:" + TempExes[i]);
                                        StrQuery.AppendLine("Child service Stopped:" + TempExes[i]);
                                        // The percentage rises 5 per service, giving 30, 35, 40
                                        // for indexes 0, 1 and 2.
                                        UpdateProgress("Child service Stopped:" + TempExes[i], 30 + (i * 5));
                                    }
                                    catch (Exception ex)
                                    {
                                        // One failing child skips the shrink, but the loop goes on
                                        // to the other children, and the restarts below still run.
                                        tchkStopped = true;
                                        MessageBox.Show("#Error:" + ex.Message + ",Please contact with administrator", "Shrink Database", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        StrQuery.AppendLine("#Error:" + ex.ToString());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                tchkStopped = true;
                                MessageBox.Show("#Error:" + ex.Message + ",Please contact with administrator", "Shrink Database", MessageBoxButton.OK, MessageBoxImage.Hand);
                                StrQuery.AppendLine("#Error:" + ex.ToString());
                            }

                        }
                        else
                        {
                            tchkStopped = true;
                        }
                    }
                    #endregion
                    Common.Log.WriteLog("1", "Shrink Database");
                    #region "Shrink database space "

                    // The shrink runs only when no stop step reported a failure.
                    if (!tchkStopped)
                    {
                       
                        Common.Log.WriteLog("2", "Shrink Database");
                        UpdateProgress("Shrinking Database Process", 65);
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        // The database name comes from the label filled from the connection
                        // string, with its quotes doubled for the N'' literal.
                        sb.Append(" DBCC SHRINKDATABASE(N'" + lblDBName.Content.ToString().Trim().Replace("'", "''") + "' ) ");

                        DataAccessLayer.DBA daDBShrink = new DataAccessLayer.DBA();

                        int rowsAffected = daDBShrink.ExecuteScript(sb);
                        Common.Log.WriteLog("2-1", "Shrink Database");
                        // A positive return from ExecuteScript is taken as success; anything else
                        // marks the run as failed without throwing.
                        if (rowsAffected > 0)
                        {
                            Common.Log.WriteLog("2-2", "Shrink Database");
                            StrQuery.AppendLine(">Shrinking Database done...");

                            UpdateProgress("Shrinking Database done...", 70);
                            // Reloads the sizes so the label shows the space after the shrink;
                            // this also reloads the auto-shrink checkbox.
                            LoadDBDetail();
                            Common.Log.WriteLog("2-5", "Shrink Database");
                        }
                        else
                        {
                            tchkStopped = true;
                            MessageBox.Show("Shrinking Database interupted...,Please contact with administator", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                        Common.Log.WriteLog("2-6", "Shrink Database");
                    }
                    #endregion
                    Common.Log.WriteLog("3", "Shrink Database");
                    #region "Restart IIS "
                   
                    try
                    {
                        
                        // This calls the WMI-based StartSite in this class, while the stop above
                        // went through Common.SiteConfig.
                        if (StartSite(SiteName))
                        {
                            Common.Log.WriteLog("4", "Shrink Database");
                           
                            UpdateProgress("IIS Has been restarted successfully...", 75);
                            StrQuery.AppendLine("> IIS Has been restarted successfully");
                        }
                        else
                        {
                            tchkStopped = true;
                            Common.Log.WriteLog("5", "Shrink Database");
                            StrQuery.AppendLine("> IIS Has been not Started after stop for setup,Please contact with administator");
                            MessageBox.Show("IIS Has been not Started after stop for setup,Please contact with administator", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    catch (Exception exc1)
                    {
                        tchkStopped = true;
                        StrQuery.AppendLine("> IIS Has been not Started after stop for setup,Please contact with administator");
                        MessageBox.Show("IIS Has been not Started after stop for setup,Please contact with administator", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    Common.Log.WriteLog("7", "Shrink Database");
                    // The parent service is started whether or not the shrink succeeded, and
                    // whether or not it was stopped.
                    if (Common.SiteConfig.Exe_StartProcess(parentService))
                    {
                        Common.Log.WriteLog("6", "Shrink Database");
                        StrQuery.AppendLine("> " + parentService + " Service Has been restarted successfully");
                    }
                    else
                    {
                        Common.Log.WriteLog("8", "Shrink Database");
                        tchkStopped = true;
                        StrQuery.AppendLine(">  " + parentService + " Service Has been not Started after stop for setup,Please contact with administator");
                    }
                    #endregion
                    // Success requires that no step at all set tchkStopped, including the
                    // restarts.
                    if (!tchkStopped)
                    {
                        Common.Log.WriteLog("9", "Shrink Database");
                        UpdateProgress("Completed....", 100);
                        try
                        {
                            // An audit failure here is swallowed so that the success message is
                            // still shown.
                            LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Shrinking Database done successfully.");
                        }
                        catch
                        {
                            
                        }
                        MessageBox.Show("Shrinking Database done successfully", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        HideProgress();
                    }
                    else
                    {
                        // HideProgress is not called, so the inline bar stays at 100 with
                        // "unsuccessful....".
                        UpdateProgress("unsuccessful....", 100);
                        MessageBox.Show("Shrinking Database unsuccessful,Please contact with administator", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    #endregion
                }
                else
                {
                    // Answering No only adds this line to the text log before it is written out.
                    StrQuery.AppendLine("# IIS not stopped successfully");
                }
                // The text log is written once at the end; on an exception the catch block writes
                // it instead.
                Common.Log.WriteLog(StrQuery.ToString(), "Shrink Database");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("10", "Shrink Database");
                MessageBox.Show(ex.Message, "Shrink Database", MessageBoxButton.OK, MessageBoxImage.Hand);
                Common.Log.WriteLog(ex.ToString(), "Shrink Database");
                Common.Log.WriteLog(StrQuery.ToString(), "Shrink Database");
            }
            finally
            {
                // Runs on every path, including No and exceptions, so the button is always reset
                // and a "Processed" audit entry is always attempted.
                btnDBShrink.Content = "SHRINK";
                btnDBShrink.FontSize = 13;
                try
                {
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Shrinking Database Processed.");
                }
                catch
                {

                }
            }
        }

        #endregion

        #region Event Setup menu ( Shrink DB > LOg file clear > Auto Shrink)

        /// <summary>
        /// Wired in the XAML to both Checked and Unchecked, and also raised when code sets
        /// IsChecked. It changes only the label, not the database option.
        /// </summary>
        private void chkAutoShrink_Checked(object sender, RoutedEventArgs e)
        {
            var converter = new System.Windows.Media.BrushConverter();
            // The warning appears each time the box becomes checked, including the automatic check
            // made while loading.
            if (chkAutoShrink.IsChecked == true && chkAutoShrink.IsChecked != null)
            {
                lblAutoShrink.Content = "Enable";
                lblAutoShrink.Foreground = (SolidColorBrush)converter.ConvertFromString("Green");
                MessageBox.Show("Selecting this option may effect performance.We strongly recommend that don't use this option.", "Shrink Database", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                lblAutoShrink.Content = "Disable";
                lblAutoShrink.Foreground = (SolidColorBrush)converter.ConvertFromString("Red");
            }
        }

        /// <summary>
        /// Despite its caption, the button applies whatever the checkbox shows: checked sends ON
        /// and unchecked sends OFF.
        /// </summary>
        private void btnUatoShrinkOn_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                #region "SP Configure DB Right set "
                // As in the shrink handler, a rights failure is only logged and the mode change is
                // still attempted.
                try
                {
                    DataAccessLayer.DBA daCountCheck = new DataAccessLayer.DBA();
                    daCountCheck.SP_Configure_DB();
                    Common.Log.WriteLog("SP Configure rights set", "Shrink Database-Log file clear");
                }
                catch (Exception exc1)
                {
                    Common.Log.WriteLog(exc1.ToString(), "Shrink Database-Log file clear");
                }
                #endregion
                string strOption = "";
                DataAccessLayer.DBA daSetshrinkAutoMd=null;
                bool IsModeset = false;
                if (chkAutoShrink.IsChecked == true && chkAutoShrink.IsChecked != null)
                {
                    strOption = "ON";
                   
                }
                else
                {
                    strOption = "OFF";
                }

                daSetshrinkAutoMd= new DataAccessLayer.DBA();
                // The success flag comes from the data access layer; false gives a generic error
                // box and no audit entry.
                IsModeset = daSetshrinkAutoMd.SetShrinkDatabase_AutoMode(strOption, lblDBName.Content.ToString().Trim());
                if (IsModeset)
                {
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Auto Shrinking Mode>>Changed to " + strOption);
                    }
                    catch
                    {

                    }
                    MessageBox.Show("Shrinking database mode set successfully", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    MessageBox.Show("Something goes wrong,Please contact with administrator", "Shrink database", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Auto Shrinking Mode");
                try
                {
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Auto Shrinking Mode>>Processed");
                }
                catch
                {

                }
            }

        }
        /// <summary>
        /// Rebuilds the log file: checks free space, sets rights, confirms, stops the site and
        /// services, then kills sessions, detaches, deletes the log and reattaches with a rebuilt
        /// log. It then caps the log and tempdb sizes, restarts the site and services, and shows a
        /// result window with the text log.
        /// </summary>
        private void btnClearLogFile_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                #region
                bool IsSukessChk = false;
                double LogFileSize = Convert.ToDouble(lblLogFileSize.Content);
                // The free-space figure is scaled by 1073.74 before the comparison; for example 2
                // becomes 2147.48.
                double AvailablePhySpc = Convert.ToDouble(lblAvailPhysicalStor.Content) * 1073.74;
                // Requires more room than the log size plus 100. With a 20 MB log and 2 shown,
                // 2147.48 is not below 120, so the run goes ahead; with both labels unset, 0 < 100
                // and it stops here.
                if (AvailablePhySpc< (LogFileSize+100))
                {
                    MessageBox.Show("Log File directory memory size is short to perform this operation.", "Shrink database-Log file clear", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                string parentService = System.Configuration.ConfigurationManager.AppSettings["ParentWindowsServiceName"].ToString();
                System.Text.StringBuilder StrQuery = new System.Text.StringBuilder();
                StrQuery.AppendLine("# Shrink Database-Log file clear");
                StrQuery.AppendLine("-----------------------------------------------");
                StrQuery.AppendLine("");

                #region "SP Configure DB Rights"
                try
                {
                    DataAccessLayer.DBA daCountCheck = new DataAccessLayer.DBA();
                    daCountCheck.SP_Configure_DB();
                    StrQuery.AppendLine("SP Configure rights");
                }
                catch (Exception exc2)
                {
                    Common.Log.WriteLog(exc2.ToString(), "Shrink Database-Log file clear");
                }
                #endregion

                // Tracks failures in the stop steps; the final message below depends on
                // IsSukessChk instead.
                bool tchkStopped = false;
                MessageBoxResult result = MessageBox.Show("Are you sure to shrink database Log file.This operation will restart all application and EXE services related to database.This may cause performance issue.", "Shrink Database", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (result == MessageBoxResult.Yes)
                {
                    #region Event Shrink Click

                    btnClearLogFile.Content = "Please Wait...";
                    btnClearLogFile.FontSize = 11;
                    // Same empty Render-priority invoke as in the shrink handler, so the button
                    // text is drawn before the blocking work.
                    App.Current.Dispatcher.Invoke(new Action(
                                          delegate
                                          { }), System.Windows.Threading.DispatcherPriority.Render);
                    UpdateProgress("Initiating...", 1);

                    MessageBox.Show("Please wait while completion,Do not Close Application or Shut down your machine, It will take few Second's.", "Shrink Database- Database Log Clear", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                    StrQuery.AppendLine("> Connection Established");
                    string SiteName = System.Configuration.ConfigurationManager.AppSettings["Site"].ToString();
                    #region "IIS & EXE service site stopped "
                    // When this condition fails, the else branch at the end shows a message and
                    // skips every later step, including the restarts and the result window.
                    if (Common.SiteConfig.StopSite(SiteName) == false)
                    {
                        UpdateProgress("Initiating...", 10);
                        StrQuery.AppendLine("> IIS Stoped ");
                        if (Common.SiteConfig.Exe_StopProcess(parentService))
                        {
                            UpdateProgress("Initiating...", 20);
                            StrQuery.AppendLine("> " + parentService + " Windows Service Stoped ");


                            string[] TempExes = System.Configuration.ConfigurationManager.AppSettings["ChildWindowsServiceName"].ToString().Split(',');
                            try
                            {
                                UpdateProgress("Initiating...", 30);
                                for (int k = 0; k < TempExes.Length; k++)
                                {
                                    try
                                    {
                                        if (!Common.SiteConfig.Exe_StopProcess(TempExes[k]))
                                            throw new Exception("Child service not stopped:" + TempExes[k]);
                                        StrQuery.AppendLine("    Child service Stopped:" + TempExes[k]);
                                        // Progress is 30 + 5 × index, so the third child reports
                                        // 40.
                                        UpdateProgress("Child service Stopped:" + TempExes[k], 30 + (k * 5));
                                    }
                                    catch (Exception ex)
                                    {
                                        tchkStopped = true;
                                        MessageBox.Show("#Error:" + ex.Message + ",Please contact with administrator", "Shrink database-Log File", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        StrQuery.AppendLine("#Error:" + ex.ToString());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                tchkStopped = true;
                                MessageBox.Show("#Error:" + ex.Message + ",Please contact with administrator", "Shrink database-Log File", MessageBoxButton.OK, MessageBoxImage.Hand);
                                StrQuery.AppendLine("#Error:" + ex.ToString());
                            }

                        }
                        else
                        {
                            tchkStopped = true;
                        }
                        #endregion

                        #region "Shrink database space "
                        // If a stop step failed, the rebuild is skipped and IsSukessChk stays
                        // false, but the restarts below still run.
                        if (!tchkStopped)
                        {
                            try
                            {
                                // Same database as the connection string, read from the log
                                // section's label.
                                string DBNameText = lblDBName1.Content.ToString().Trim();
                                // Bracket-quoted first and then single quotes doubled, because the
                                // name sits inside the EXECUTE('...') literal. "A'B" becomes
                                // [A''B], which the inner statement reads as [A'B], and "x]y"
                                // becomes [x]]y].
                                string DBNameIdent = QuoteIdentifier(DBNameText).Replace("'", "''");
                                // The path sits inside two nested string literals, the EXECUTE
                                // text and the N'' argument in it, so each quote is written as
                                // four. D:\O'x.ldf becomes D:\O''''x.ldf, which reaches the inner
                                // literal as a single quote.
                                string LogPathText = txtDBLogPhyPath.Text.Trim().Replace("'", "''''");
                                // A null path, left when LoadDBDetail stopped early, is replaced
                                // by an empty string here.
                                string MdfPathText = (DB_MDF_FilePath ?? "").Replace("'", "''''");
                                // The first part builds one KILL per session attached to the
                                // database and runs them. The EXECUTE string then sets EMERGENCY
                                // and multi_user, detaches the database, and deletes the log file
                                // through the OLE Automation procedures, which work only when that
                                // server option is enabled. Finally it reattaches the data file
                                // with FOR ATTACH_FORCE_REBUILD_LOG, which creates a new log file.
                                string SQL_string = " DECLARE @sqlCmd VARCHAR(MAX) ;"
                                + "SET @sqlCmd = '';"
                                + "SELECT   @sqlCmd = @sqlCmd + 'KILL ' + CAST(session_id AS VARCHAR) + CHAR(13) "
                                + "FROM  sys.dm_exec_sessions "
                                + "WHERE " 
                                + "DB_NAME(database_id) = '" + DBNameText.Replace("'", "''") + "' ;"
                                + "EXEC (@sqlCmd); "
                                + " Execute (\' ALTER DATABASE  " + DBNameIdent + "  SET EMERGENCY; ALTER DATABASE " 
                                    + DBNameIdent + " set multi_user; EXEC sp_detach_db " + DBNameIdent
                                    + " DECLARE @Filehandle int  EXEC sp_OACreate \'\'Scripting.FileSystemObject\'\', @Filehandle OUTPUT "
                                    + "; EXEC sp_OAMethod @Filehandle, \'\'DeleteFile\'\', NULL," + "N'\'" + LogPathText + "\'\'; EXEC sp_OADestroy @Filehandle "
                                    + "'+' " + "CREATE DATABASE " + DBNameIdent + " ON (FILENAME = N'\'" + MdfPathText + "\'') FOR ATTACH_FORCE_REBUILD_LOG');";
                            
                                DataAccessLayer.DBA daCountCheck = new DataAccessLayer.DBA();

                                // The name and script go to the data access layer, which returns
                                // whether the script succeeded.
                                IsSukessChk = daCountCheck.ShrinkDatabaseLogFile(lblDBName1.Content.ToString().Trim(), SQL_string);
                                if (IsSukessChk == true)
                                {
                                    StrQuery.AppendLine("> [" + lblDBName1.Content.ToString().Trim() + "] Database Log file shriniking has been done successfully.");

                                    try
                                    {
                                        // Sets the rebuilt log's growth to 1 and its maximum to
                                        // 500; with no unit suffix SQL Server reads both in MB. A
                                        // null logical name is sent as an empty string.
                                        SQL_string =
                                        " ALTER DATABASE "+ QuoteIdentifier(lblDBName1.Content.ToString().Trim()) +
                                        " MODIFY FILE ( NAME = N'"+ (LogFileName_Logical ?? "").Replace("'", "''") + "', FILEGROWTH = 1, MAXSIZE  = 500 ) ;";

                                        if (daCountCheck.ShrinkDatabaseLogFile(lblDBName1.Content.ToString().Trim(), SQL_string) == true)
                                        {
                                            StrQuery.AppendLine("> [" + lblDBName1.Content.ToString().Trim() + " Database and Log file max size has been set successfully.");
                                        }
                                        else
                                        {
                                            StrQuery.AppendLine("###Error### [" + lblDBName1.Content.ToString().Trim() + " Database and Log file max size not able to set,Please do it manualy or conatct with administrator.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // On an exception the SQL text itself is added to the text
                                        // log ahead of the error line.
                                        StrQuery.AppendLine(SQL_string+"###Error### ["+lblDBName1.Content.ToString().Trim() + " Database and Log file max size not able to set,Please do it manualy or conatct with administrator.");
                                    }
                                }
                                // tempdb is handled only after the log rebuild has succeeded.
                                if(IsSukessChk == true)
                                {
                                    #region Shrink tempdb
                                    try
                                    {
                                        System.Text.StringBuilder SbQry = new System.Text.StringBuilder();
                                        // Kills every session in tempdb, shrinks tempdb, and
                                        // limits its files named templog and tempdev to growth 1
                                        // and maximum 500, all in one batch.
                                        SbQry.Append(" DECLARE @sqlCmd VARCHAR(MAX) ;"
                                         + "SET @sqlCmd = '';"
                                         + "SELECT   @sqlCmd = @sqlCmd + 'KILL ' + CAST(session_id AS VARCHAR) + CHAR(13) "
                                         + "FROM  sys.dm_exec_sessions "
                                         + "WHERE "
                                         + "DB_NAME(database_id) = 'tempdb' ;"
                                         + "EXEC (@sqlCmd);  ");

                                        SbQry.Append(" DBCC SHRINKDATABASE(N'tempdb' ) " + "; ");


                                        SbQry.Append(" ALTER DATABASE [tempdb]"
                                        +" MODIFY FILE ( NAME = N'templog', FILEGROWTH = 1, MAXSIZE  = 500 ) ; ");


                                        SbQry.Append(" ALTER DATABASE [tempdb]"
                                        + " MODIFY FILE ( NAME = N'tempdev', FILEGROWTH = 1, MAXSIZE  = 500 ) ; ");
                                    
                                        DataAccessLayer.DBA daCountCheck1 = new DataAccessLayer.DBA();

                                        // The target database name is passed along, but the batch
                                        // names tempdb itself.
                                        if (daCountCheck1.ShrinkDatabaseLogFile(lblDBName1.Content.ToString().Trim(), SbQry.ToString()) == true)
                                        {
                                            StrQuery.AppendLine("> [tempdb] Database and Log file shriniking has been done successfully.");
                                        }
                                        else
                                        {
                                            StrQuery.AppendLine("###Error### [tempdb] Database and Log file shriniking Error.");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Only the message is kept here, without the stack trace.
                                        StrQuery.AppendLine("###Error###[tempdb] database shrinking:> " + ex.Message);
                                    }
                                    #endregion
                                }
                                else
                                {
                                    StrQuery.AppendLine("> ###Error###Something went wrong,Database log file shrink unsuccessful.Kindly contact with administrator.");
                                }

                            
                            }
                            catch (Exception ex)
                            {
                                StrQuery.AppendLine("> ###Error###Something went wrong,Database log file shrink unsuccessful.Kindly contact with administrator.");
                            }
                        }
                        #endregion

                        #region "Restart IIS "
                        try
                        {
                            // This path uses Common.SiteConfig.StartSite, not the WMI-based
                            // StartSite in this class.
                            if (Common.SiteConfig.StartSite(SiteName))
                            {
                                UpdateProgress("IIS Has been restarted successfully...", 75);
                                StrQuery.AppendLine("> IIS Has been restarted successfully");
                            }
                            else
                            {
                                tchkStopped = true;
                                StrQuery.AppendLine("> IIS Has been not Started after stop for setup,Please contact with administator");
                                MessageBox.Show("IIS Has been not Started after stop for setup,Please contact with administator", "Shrink database-Log File", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                        catch (Exception ex)
                        {
                            tchkStopped = true;
                            StrQuery.AppendLine("> IIS Has been not Started after stop for setup,Please contact with administator");
                            MessageBox.Show("IIS Has been not Started after stop for setup,Please contact with administator:"+ex.ToString(), "Shrink database-Log File", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        // The parent service is started even when the rebuild was skipped or
                        // failed.
                        if (Common.SiteConfig.Exe_StartProcess(parentService))
                        {
                            StrQuery.AppendLine("> " + parentService + " Service Has been restarted successfully");
                        }
                        else
                        {
                            tchkStopped = true;
                            StrQuery.AppendLine(">  " + parentService + " Service Has been not Started after stop for setup,Please contact with administator");
                        }
                        #endregion

                        // The final message depends only on the rebuild result; restart failures
                        // appear in the text log and in their own message boxes.
                        if (IsSukessChk == true)
                        {
                            UpdateProgress("Completed....", 100);
                            try
                            {
                                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Shrink database-Log File>>Done successfully.");
                            }
                            catch
                            {

                            }
                            MessageBox.Show("Database Log file shriniking has been done successfully.", "Shrink database-Log File", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                       
                            HideProgress();
                        }
                        else
                        {
                            UpdateProgress("unsuccessful....", 100);
                            MessageBox.Show("###Error###Something went wrong,Database log file shrink unsuccessful.Kindly contact with administrator.", "Shrink database-Log File", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        // Written only inside the branch where the site-stop check passed; the
                        // else branch writes no text log.
                        Common.Log.WriteLog(StrQuery.ToString(), "Shrink Database-Log file clear");
                        SetupTool.AppSettings currentWindow = (SetupTool.AppSettings)Window.GetWindow(this);
                        // Hands the same StringBuilder to the host window to show the collected
                        // steps to the user.
                        currentWindow.ResultShow(StrQuery, "Shrink Database-Log file clear");
                    }
                    else
                    {
                        MessageBox.Show("IIS not stopped successfully", "Shrink Database-Log file clear", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    #endregion
                }

                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Shrink Database-Log file clear", MessageBoxButton.OK, MessageBoxImage.Hand);
                Common.Log.WriteLog(ex.ToString(), "Shrink Database-Log file clear");
            }
            finally
            {
                // Runs on every path, including No, the disk-space return and exceptions.
                btnClearLogFile.Content = "SHRINK";
                btnClearLogFile.FontSize = 13;
                try
                {
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Shrink database-Log File>>Processed.");
                }
                catch
                {

                }
            }
            btnClearLogFile.Content = "SHRINK";
        }
        /// <summary>
        /// Set by LoadDBDetail from file row 0 and read by the log rebuild as the file to reattach.
        /// </summary>
        public string DB_MDF_FilePath { get; set; }
        /// <summary>
        /// Set by LoadDBDetail from file row 1 and used in the MODIFY FILE step after the rebuild.
        /// </summary>
        public string LogFileName_Logical { get; set; }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket, so a]b becomes [a]]b].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        #endregion
        /// <summary>
        /// Accepts input only when it is all digits and the current text with the new characters
        /// appended stays at or below 1000: "99" plus "9" gives 999 and is allowed, while "100"
        /// plus "1" gives 1001 and is blocked.
        /// </summary>
        private void txtTempDBLogFileSize_PreviewTextInput_1(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // IsMatch is true when any run of non-digits appears, so a single letter is enough to
            // block the input.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text
         
                if (!regex.IsMatch(e.Text))
                {
                    if (!string.IsNullOrEmpty(e.Text.Trim()))
                    {
                        // The number is formed by appending at the end, whatever the caret
                        // position; with MaxLength 4 it stays well within Int32.
                        int TempOTLimit = Convert.ToInt32(txtTempDBLogFileSize.Text.Trim() + e.Text.Trim());
                        // With a selection the typed text replaces it, so the limit is not checked
                        // and the input is allowed.
                        if (((TextBox)sender).SelectedText.Length > 0) { e.Handled = false; return; }
                        e.Handled = (TempOTLimit > 1000) ? true : false;
                    }
                    else e.Handled = true;
                }
                else e.Handled = true;
            
        }
        /// <summary>
        /// Attached to both size boxes in the XAML, but it only ever rewrites the max-size box.
        /// Space key presses do not raise PreviewTextInput in a WPF TextBox, so spaces that get
        /// past the digit filter are removed here.
        /// </summary>
        private void txtTempDBLogFileSize_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            txtTempDBLogFileSize.Text = txtTempDBLogFileSize.Text.Replace(" ", "");
        }
        /// <summary>
        /// Starts the helper process if none with that name is running. When the mode is active it
        /// validates both sizes and the service status, returning on the first failure without
        /// saving. It then stores all three settings, writes an audit entry and logs the result.
        /// </summary>
        private void btnClearLogFile_AutoMOde_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                #region

                // Used only to start the helper executable; any failure in that step is ignored.
                Process[] procStarted;

                Process proc;

                try
                {
                    procStarted = null; proc = null;
                    // Matches by process name without extension, so any running process of that
                    // name counts as already started.
                    procStarted = Process.GetProcessesByName("DatabaseAdministrator");
                    if (procStarted.Length == 0)
                    {
                        proc = new Process();
                        // The executable is taken from the same directory as this assembly.
                        proc.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        proc.StartInfo.FileName = "DatabaseAdministrator.exe";
                        proc.StartInfo.CreateNoWindow = true;
                        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        proc.Start();

                    }
                }
                catch
                {
                }
                string TempMsgStr = "";
                // Validation applies only when activating; deactivating stores the current texts
                // unchecked, including empty ones.
                if (chkActive.IsChecked == true && chkActive.IsChecked != null)
                {
                    #region"Events Chk & Validations"
                    if (string.IsNullOrEmpty(txtTempDBLogFileSize.Text))
                    {
                        MessageBox.Show("Please Enter File Size", "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // Sizes are whole GB, so "5" is refused and "6" passes.
                    if(Convert.ToInt32(txtTempDBLogFileSize.Text)<6)
                    {
                        MessageBox.Show("Minimum 6GB file size is required to activate auto shrink mode.", "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // Compared with the free space shown in GB: 60 against 50.25 is refused.
                    // Substring(0, 3) names the drive, such as "D:\".
                    if (Convert.ToDouble(txtTempDBLogFileSize.Text.Trim()) > Convert.ToDouble(lblAvailPhysicalStor.Content.ToString().Trim()))
                    {
                        MessageBox.Show(txtDBLogPhyPath.Text.Trim().Substring(0, 3) + " Drive having less size than File size you entered.", "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (string.IsNullOrEmpty(txtDBLogAutoShrink_ReqSize.Text.Trim()))
                    {
                        MessageBox.Show("Please enter Required File Size.", "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    if (Convert.ToDouble(txtDBLogAutoShrink_ReqSize.Text.Trim()) > Convert.ToDouble(lblAvailPhysicalStor.Content.ToString().Trim()))
                    {
                        MessageBox.Show(txtDBLogPhyPath.Text.Trim().Substring(0, 3) + " Drive having less size than File size you entered.", "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // Only the exact status "Stopped" blocks saving; any other returned status
                    // lets it continue.
                    if (Common.SiteConfig.EXE_CheckServiceStatus(Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["DatabaseCleanUpTool"])) == "Stopped")
                    {
                        MessageBox.Show("'DatabaseAdministrator' Service has been Stopped,Please first Start this service from 'Service Status' Menu.", "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    TempMsgStr = "Shrink Log file auto mode Activated successfully.";
                    #endregion
                }
                else
                {
                    TempMsgStr = "Shrink Log file auto mode De-activated successfully.";
                }
                // The three values are saved one after another with no rollback, so a failure
                // partway leaves the earlier ones stored.
                DataAccessLayer.CommAccess.SetGlobal_Configuration_Details(txtTempDBLogFileSize.Text, "DB_TEMP_DB_LOG_FILE_MAX_SIZE");
                // Writes "0" only when IsChecked is false; true, or null on a three-state box,
                // writes "1".
                DataAccessLayer.CommAccess.SetGlobal_Configuration_Details((chkActive.IsChecked != true && chkActive.IsChecked != null) ? "0" : "1", "DB_CLEAR_LOG_FILE_ACTIVE");
                DataAccessLayer.CommAccess.SetGlobal_Configuration_Details(txtDBLogAutoShrink_ReqSize.Text, "DB_LOG_FILE_AUTO_SHRINK_REQ_FILE_SIZE");

                try
                {
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Shrink database-Log File>>Database Log File Shrink Auto Mode." + ((chkActive.IsChecked != true && chkActive.IsChecked != null) ? "Deactivated" : "Activated"));
                }
                catch
                {

                }
                MessageBox.Show(TempMsgStr, "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Common.Log.WriteLog(((chkActive.IsChecked != true && chkActive.IsChecked != null) ? "Deactivated" : "Activated") + ":Database Log File, Shrink mode with max file size:" + txtTempDBLogFileSize.Text, "Database Log File Shrink Auto Mode");
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Database Log File Shrink Auto Mode", MessageBoxButton.OK, MessageBoxImage.Hand);
                Common.Log.WriteLog(ex.ToString(), "Database Log File Shrink Auto Mode");
            }
            finally
            {
                try
                {
                    LORVEBEX.DataLibrary.AuditLogging.InsertLog("Shrink Database", SetupTool.AppSettings.LoginUserId, "Shrink database-Log File>>Processed.");
                }
                catch
                {

                }

            }
        }
        private void chkActive_Checked_1(object sender, RoutedEventArgs e)
        {

        }
        #region IIS Re-Staring
        /// <summary>
        /// Opens an ADSI directory entry for the given path, such as the IIS metabase path used
        /// below.
        /// </summary>
        static DirectoryEntry getDirectoryEntry(string path)
        {
            DirectoryEntry dirEntry = new DirectoryEntry(path);
            return dirEntry;
        }
        /// <summary>
        /// Looks through the W3SVC children for a web server entry whose ServerComment matches the
        /// name, ignoring case, and returns that entry's Name, or null if none matches.
        /// </summary>
        static String getSiteIdByName(string siteName)
        {
            DirectoryEntry W3SVC = getDirectoryEntry("IIS://localhost/W3SVC");

            foreach (DirectoryEntry site in W3SVC.Children)
            {
                // An entry with no ServerComment value throws NullReferenceException, which is not
                // caught in this method or in siteInvoke and ends up in StartSite's catch.
                if (site.SchemaClassName == "IIsWebServer"
                    && site.Properties["ServerComment"].Value.ToString().Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    return site.Name;
                }
            }
            return null;
        }
        /// <summary>
        /// Only the member names matter in the shown code, because siteInvoke passes
        /// state.ToString() as the WMI method name.
        /// </summary>
        private enum eStates
        {
            Start = 2, Stop = 4, Pause = 6
        };
        /// <summary>
        /// Looks up the site's id, connects to the IIS WMI namespace on this machine, and calls the
        /// Start, Stop or Pause method on each matching IIsWebServer object. Exceptions inside the
        /// WMI part are logged and end in the final return false.
        /// </summary>
        private static bool siteInvoke(eStates state, string SiteName)
        {
            var siteId = getSiteIdByName(SiteName.Trim());

            // A site that is not found is only logged; the query then looks for 'W3SVC/' and
            // matches no object, so no method is invoked.
            if (siteId == null)
            {
                Common.Log.WriteLog("Website '" + siteId + "' not foundCan't " + state + " website", "IIS");

            }

            try
            {
                var connOptions = new System.Management.ConnectionOptions();

                // root\MicrosoftIISv2 is the IIS 6-compatible WMI provider; Connect throws if the
                // namespace is absent, which the catch below detects.
                var scope = new System.Management.ManagementScope("\\\\localhost\\root\\microsoftiisv2", connOptions);
                scope.Connect();

                if (!scope.IsConnected)
                {
                    Common.Log.WriteLog("Could not connect to WMI namespace " + scope.Path +
                        " Connect Failed", "IIS");

                }
                else
                {
                    // The id comes from the metabase lookup, not from user text.
                    var oQuery = new System.Management.SelectQuery(
                            "Select * From IIsWebServer Where Name = 'W3SVC/" + siteId + "'");

                    using (var searcher = new System.Management.ManagementObjectSearcher(scope, oQuery))
                    {
                        foreach (System.Management.ManagementObject service in searcher.Get())
                        {
                            // The enum member name becomes the method name, so eStates.Start calls
                            // "Start" with no arguments.
                            service.InvokeMethod(state.ToString(), null);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Picks the log text by matching the exception text, so a missing IIS WMI provider
                // gets its own message.
                if (ex.ToString().Contains("Invalid namespace"))
                {
                    Common.Log.WriteLog("Invalid Namespace Exception"
                           + Environment.NewLine
                           + Environment.NewLine
                           + "This program only works with IIS 6 and laterCan't " + state + " website", "IIS");

                }
                else
                {
                    Common.Log.WriteLog(ex.Message + "Can't " + state + " website", "IIS");

                }

            }
            return false;
        }
        /// <summary>
        /// Public entry used by the database shrink handler to start the web site again after the
        /// shrink.
        /// </summary>
        public static bool StartSite(string StoppedSiteName)
        {
            try
            {
                return siteInvoke(eStates.Start, StoppedSiteName);

            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "IIS");
            }
            return false;
        }

        #endregion


        /// <summary>
        /// Same digit-only filter and 1000 limit as the max-size box, applied to the required-size
        /// box's own text.
        /// </summary>
        private void txtDBLogAutoShrink_ReqSize_PreviewTextInput_1(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+"); //regex that matches disallowed text

            if (!regex.IsMatch(e.Text))
            {
                if (!string.IsNullOrEmpty(e.Text.Trim()))
                {
                    // For example "50" plus "0" gives 500 and is allowed, while "100" plus "0"
                    // gives 1000, which is not above the limit and is also allowed.
                    int TempOTLimit = Convert.ToInt32(txtDBLogAutoShrink_ReqSize.Text.Trim() + e.Text.Trim());
                    if (((TextBox)sender).SelectedText.Length > 0) { e.Handled = false; return; }
                    e.Handled = (TempOTLimit > 1000) ? true : false;
                }
                else e.Handled = true;
            }
            else e.Handled = true;
        }
    }
}
