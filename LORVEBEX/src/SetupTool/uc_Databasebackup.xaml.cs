/*
 * Drives a WPF screen that takes on-demand SQL Server backups, lists them, and restores, deletes
 * or exports a chosen one; it also loads and saves an automatic backup schedule. All database work
 * goes through new DBA instances, and every action writes audit entries. The grid's Loaded event
 * and the Refresh and Backup buttons fill the list through LoadDatabaseBackupFiles, which also
 * refreshes the shared static DatabaseName that later backups and restores use. Progress goes
 * through UpdateProgress, which runs a worker thread behind an invisible modal dialog before
 * queueing the label and bar update. A restore stops the configured site and service processes,
 * restores, runs an optional upgrade script, restarts the site and parent service, then relaunches
 * the tool.
 */
using DataAccessLayer;
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Configuration;
using System.Windows.Threading;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using LORVEBEX.DataLibrary;
namespace SetupTool
{
    /// <summary>
    /// Interaction logic for uc_Databasebackup.xaml
    /// </summary>
    public partial class UC_DatabaseBackup : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so every instance shares it. The constructor sets it from the connection string,
        /// LoadDatabaseBackupFiles refreshes it, and it is used to build backup file names and to
        /// label the database being restored.
        /// </summary>
        public static string DatabaseName;
        /// <summary>
        /// The folder two levels above the running assembly. The restore appends \bin\ and a
        /// configured file name to it to find the upgrade script.
        /// </summary>
        string SoftwareRootPath=string.Empty;
        /// <summary>
        /// Text that UpdateProgress stores for UpdateMyDelegateLabel, which reads it only when the
        /// queued update runs. A newer UpdateProgress call can overwrite it before then.
        /// </summary>
        public string Msg;
        /// <summary>
        /// The modal progress window. OnWorkerMethodStart replaces it on every call, and
        /// OnWorkerMethodComplete closes whichever instance is current at that moment.
        /// </summary>
        LORVEBEX.Application.ShowProgress pbw = new LORVEBEX.Application.ShowProgress();
        /// <summary>
        /// Signature of UpdateMyDelegateLabel, held in UpdateMyDelegate so that BeginInvoke can
        /// pass the progress value as its single argument.
        /// </summary>
        delegate void UpdateMyDelegatedelegate(int i);
        UpdateMyDelegatedelegate UpdateMyDelegate;

        public static object sdr;
        RoutedEventArgs evt;

        /// <summary>
        /// Reads the database name and server from the connection string without opening a
        /// connection, fills both backup path boxes with the server's default backup folder, and
        /// logs the page load. A missing default path is logged and shown, but construction
        /// continues with the path boxes empty.
        /// </summary>
        public UC_DatabaseBackup()
        {
            DataAccessLayer.DBA dba = new DataAccessLayer.DBA();
            InitializeComponent();
            // Clones the current culture but forces day-first short dates on this thread, so
            // DatePicker text and date conversions use dd/MM/yyyy. The schedule is saved and read
            // back in that form.
            CultureInfo ci = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name);
            ci.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy"; // row formatting 
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            SqlConnection SQLCon = new SqlConnection(Common.SQLConnection.GetConnectionString());
            DatabaseName = SQLCon.Database;
            // Example: an assembly at C:\App\bin\Tool.exe gives C:\App.
            SoftwareRootPath = Path.GetDirectoryName(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            try
            {
                // Takes column Data from the first row of the first table. An empty result throws
                // here and lands in the catch below, leaving the labels after it unset.
                txtDBBkpPath.Text = dba.GetSQLBackupDefaultPath().Tables[0].Rows[0]["Data"].ToString();
                txtSchDBBKPath.Text = txtDBBkpPath.Text;

                lblDBServerName.Content = SQLCon.DataSource;
                lblDBName.Content = SQLCon.Database;
                lblCust.Content = SQLCon.Database;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Database Backup");
                System.Windows.MessageBox.Show("Database Default path not available,Please contact with administrator" + ex.Message, "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // The check box text mirrors its state. txtChkActive_Click_1 and the schedule tab keep
            // the two in step.
            chkActive.Content = chkActive.IsChecked == true ? "Active" : "Inactive";
            try
            {
                // Audit failures are only logged, so they never stop the screen from loading.
                AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Page Loaded");
            }
            catch(Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Database Backup");
            }
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It shows the bar at value i and copies the
        /// current Msg into the status label.
        /// </summary>
        private void UpdateMyDelegateLabel(int i)
        {
            PbStatus.Value = i;
            PbStatus.Visibility = Visibility.Visible;
            lblsts.Content = Msg;
        }

        /// <summary>
        /// Blocks until the worker signals completion and the progress dialog closes. Only then
        /// does it queue the label update with BeginInvoke, so the bar and text change when the
        /// dispatcher next processes its queue, not at the moment this returns. Each call therefore
        /// holds up the caller's next step until the worker finishes.
        /// </summary>
        void UpdateProgress(string message, int progress)
        {
            Msg = message;
            OnWorkerMethodStart(progress);
            UpdateMyDelegate = UpdateMyDelegateLabel;
            lblsts.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, UpdateMyDelegate, progress);
        }

        /// <summary>
        /// Starts WorkerMethod on a new thread, subscribed so that its completion closes the
        /// dialog, then shows a fresh ShowProgress as a modal child of the host window. ShowDialog
        /// blocks this UI-thread call in a nested message loop until OnWorkerMethodComplete closes
        /// the dialog. Queued dispatcher work, such as earlier label updates, can run inside that
        /// loop.
        /// </summary>
        private void OnWorkerMethodStart(int val)
        {
            LORVEBEX.Application.MyClass worker = new LORVEBEX.Application.MyClass();
            worker.OnWorkerComplete += new LORVEBEX.Application.MyClass.OnWorkerMethodCompleteDelegate(OnWorkerMethodComplete);

            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(worker.WorkerMethod);
            System.Threading.Thread thread = new System.Threading.Thread(ts);
            thread.Start();

            // The host window must be an AppSettings; otherwise this cast throws and the caller's
            // catch handles the exception.
            AppSettings mw = (AppSettings)System.Windows.Window.GetWindow(this);
            pbw = new LORVEBEX.Application.ShowProgress();
            pbw.StatusShow(val.ToString());
            pbw.Owner = mw;
            // Zero opacity with transparency allowed keeps the modal dialog invisible while it
            // still disables the other windows of this thread.
            pbw.Opacity = 0;
            pbw.AllowsTransparency = true;
            pbw.ShowDialog();

            // After the dialog closes, the inline label and bar become visible, ahead of the
            // queued value update.
            lblsts.Visibility = Visibility.Visible;
            PbStatus.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Raised on whatever thread the worker completes on. The close is therefore marshalled to
        /// the dialog's dispatcher with a synchronous Invoke.
        /// </summary>
        private void OnWorkerMethodComplete(string message)
        {
            pbw.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate()
                    {
                        pbw.Close();
                    }
                )
            );
        }

        /// <summary>
        /// Hides only the inline status label and bar. The modal dialog has already closed on its
        /// own by the time this runs.
        /// </summary>
        void HideProgress()
        {
            lblsts.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
        }
        void exest()
        {

        }
        public void DispatcherTimerSample()
            {
                InitializeComponent();

                // Creating a DispatcherTimer
                DispatcherTimer dispatcherTimer = new DispatcherTimer();

                // Assigning handler to the timer
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
                dispatcherTimer.Tick += new EventHandler(timer_Tick);

                dispatcherTimer.Start();

            }

            private void timer_Tick(Object sender, EventArgs e)
            { }

            /// <summary>
            /// Both navigation buttons rely on the host AppSettings window to move between setup
            /// steps. The cast throws if the control sits in any other window.
            /// </summary>
            private void btnBack_Click_1(object sender, RoutedEventArgs e)
            {
                AppSettings mw = (AppSettings)System.Windows.Window.GetWindow(this);
                mw.SwitchPreviousMenu();
            }

            private void btnNext_Click_1(object sender, RoutedEventArgs e)
            {
                AppSettings mw = (AppSettings)System.Windows.Window.GetWindow(this);
                mw.SwitchNextMenu();
            }

            /// <summary>
            /// Reloads the list first, then resets the backup path box to the server default,
            /// replacing any path the user typed.
            /// </summary>
            private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
            {
                LoadDatabaseBackupFiles(sender, e);
                DBA objDBA = new DBA();
                txtDBBkpPath.Text = objDBA.GetSQLBackupDefaultPath().Tables[0].Rows[0]["Data"].ToString();

            }

            /// <summary>
            /// Builds a file name from the database name, the registry Version value and the
            /// current time, and writes the backup into the folder shown in txtDBBkpPath. The list
            /// reloads whatever the result, and the finally block always writes a Processed audit
            /// entry, even after an error.
            /// </summary>
            private void btnSave_Click_1(object sender, RoutedEventArgs e)
            {
                try
                {
                    DBA objDBA = new DBA();
                    string DBversion = LORVEBEX.CommonLibrary.Regedit.GetValue("Version");
                    lblDBName.Content = DatabaseName;
                    string VMSBakLoc = txtDBBkpPath.Text;
                    // In the custom format the dash and .bak are literals, and hh is a 12-hour
                    // clock. For database AppDb, version 5.1, at 2:05:09 PM the name is AppDb-5.1_
                    // followed by the two-digit day, the two-digit month and the four-digit year,
                    // then 020509-.bak. Morning and afternoon runs at the same clock time
                    // therefore produce the same time part.
                    string bakname = DatabaseName + "-" + DBversion + "_" + DateTime.Now.ToString("ddMMyyyyhhmmss-.bak");
                    string backupFilePath = VMSBakLoc + "\\" + bakname;
                    // Each UpdateProgress waits for its worker, and the Sleep calls add fixed
                    // delays on the UI thread, so the backup call starts only after both steps
                    // have finished.
                    UpdateProgress("Processing...20%", 20);
                    Thread.Sleep(2000);
                    UpdateProgress("Processing...50%", 50);
                    Thread.Sleep(500);
                    // A positive return counts as success. Zero or a negative value shows the
                    // interrupted message and leaves the progress bar as it is.
                    int res = objDBA.GenerateDatabaseBackUp(DatabaseName, bakname, backupFilePath, DBversion);
                    if (res > 0)
                    {
                        Thread.Sleep(3000);
                        UpdateProgress("Completed.", 100);
                        try
                        {
                            AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup>>Database Backup Generated.");
                        }
                        catch { }
                        System.Windows.MessageBox.Show("Database backup done suceesfully", "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        HideProgress();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Database backup Interupted, Kindly contact with administrator", "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    // Runs after both outcomes, so the grid reflects whatever files the server now
                    // reports.
                    LoadDatabaseBackupFiles(sender, e);
                }
                catch (Exception ex) 
                {
                    Common.Log.WriteLog(ex.ToString(), "Database backup");
                    System.Windows.MessageBox.Show(ex.Message, "Database Backup", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup>>Database Backup Processed.");
                    }
                    catch { }
                }
            }
            private void GenerateDatabaseBackup()
            {
                try
                {
                    string DBversion = LORVEBEX.CommonLibrary.Regedit.GetValue("Version");
                    Common.Log.WriteLog("Auto Schedule Backup run for Database:" + DatabaseName, "Auto Schedule Backup");
                    DataAccessLayer.DBA objDBA = new DataAccessLayer.DBA();
                    lblDBName.Content = DatabaseName;
                    string VMSBakLoc = txtDBBkpPath.Text;
                    string bakname = DatabaseName + "-" + DBversion + "_" + DateTime.Now.ToString("dd_MM_yyyy hhmmss-.bak");
                    string backupFilePath = VMSBakLoc + "\\" + bakname;


                    int res = objDBA.GenerateDatabaseBackUp(DatabaseName, bakname, backupFilePath, DBversion);
                    if (res > 0)
                    {
                        Common.Log.WriteLog("Auto Schedule Backup.Database:" + DatabaseName + " Backup Path:" + backupFilePath, "Auto Schedule Backup");
                    }
                    else
                    {
                        Common.Log.WriteLog("Auto Schedule Backup run un-successful for Database:" + DatabaseName, "Auto Schedule Backup");
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Generate Database Backup");
                    System.Windows.MessageBox.Show(ex.Message, "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            /// <summary>
            /// Refreshes the shared DatabaseName, asks the server for its backup history, and maps
            /// each row to a DBInfo for the grid. The grid is cleared before the checks, so a null
            /// DataSet, a null table or zero rows leaves it empty rather than showing stale rows. A
            /// DataSet with no tables throws, and the catch reports it.
            /// </summary>
            private void LoadDatabaseBackupFiles(object sender, RoutedEventArgs e)
            {
                try
                {
                    DBA objDBA = new DBA();
                    
                    // Later backup and restore calls read DatabaseName and lblDBName, so this
                    // keeps both in step with the connection each time the list loads.
                    DatabaseName = Common.SQLConnection.GetDatabaseName();
                    lblDBName.Content = DatabaseName;

                    DataSet dsDB = objDBA.GetSQLBackupDetail();

                    gridServiceStatus.ItemsSource = null;

                    if (dsDB == null)
                    {
                        return;
                    }
                    DataTable dt = dsDB.Tables[0];
                    if (dt == null)
                    {
                        return;
                    }
                    if (dt.Rows.Count <= 0)
                    {
                        return;
                    }
                    List<DBInfo> ODBInfoList = new List<DBInfo>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Every column becomes a string. FileExists keeps the text form of the
                        // source value: a bit column gives "True" or "False", and an integer gives
                        // "1" or "0". The restore and export handlers therefore check both
                        // spellings.
                        ODBInfoList.Add(new DBInfo
                        {
                            DatabaseName = System.Convert.ToString(dt.Rows[i]["DatabaseName"]),
                            BackupDate = System.Convert.ToString(dt.Rows[i]["BackupDate"]),
                            BackupPath = System.Convert.ToString(dt.Rows[i]["BackupPath"]),
                            Version = System.Convert.ToString(dt.Rows[i]["f_version"]),
                            FileExists = System.Convert.ToString(dt.Rows[i]["isExists"])
                        });
                    }
                    gridServiceStatus.ItemsSource = ODBInfoList;
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Database Backup Files detail Loading");
                    System.Windows.MessageBox.Show(ex.Message, "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

            }
            /// <summary>
            /// Restores the row's backup over the current database. After confirmation it stops the
            /// configured site and service processes, restores, runs an optional upgrade script,
            /// restarts the site and the parent service, and on success relaunches the tool. The
            /// steps are collected in LogText, which is logged and shown through ResultShow when
            /// the method reaches its end.
            /// </summary>
            private void btnRestoreDB_Click_1(object sender, RoutedEventArgs e)
            {
                try
                {
                    // The clicked button sits in the row template, so its DataContext is that
                    // row's DBInfo.
                    DBInfo selectedDetail = ((FrameworkElement)sender).DataContext as DBInfo;

                    // Refuses rows the server reports as missing, matching both the integer and
                    // the boolean spelling produced by LoadDatabaseBackupFiles.
                    if (selectedDetail.FileExists == "0" || selectedDetail.FileExists == "False")
                    {
                        System.Windows.MessageBox.Show("Backup file physically not vailable."+selectedDetail.BackupPath, "Database Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    
                    // ConfigurationManager returns null for a missing key, so a missing key throws
                    // on ToString. The catch then reports it before any confirmation is asked.
                    string Windows_Service = ConfigurationManager.AppSettings["ParentWindowsServiceName"].ToString();

                    StringBuilder LogText = new StringBuilder();
                    MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure to Restore selected Database backup of the date '" + selectedDetail.BackupDate + "'", "Database Backup Restore", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.Yes)
                    {
                        // Progress starts at 1% and climbs through the stop steps to 70 before the
                        // restore call. It then shows 80 after the restore, 85 and 90 for the
                        // restarts, and 100 on success.
                        UpdateProgress("Please Wait. 1%", 1);
                        MessageBox.Show("Please do not Close Application or Shut down your machine, It will take few Minutes's.", "Database Backup", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        string[] TableForScritp = ConfigurationManager.AppSettings["TableForScritp"].ToString().Split(',');

                        LogText.AppendLine("Database restore Process started.Restoration source path:" + selectedDetail.BackupPath);

                        DataAccessLayer.DBA objDBA = new DataAccessLayer.DBA();
                        // Name of the web site. It is used both to stop the site here and to start
                        // it again after the restore.
                        string VMSSite = ConfigurationManager.AppSettings["Site"].ToString();
                        if (!Common.SiteConfig.StopSite(VMSSite))
                        {
                            UpdateProgress("Restoring in process. 29%", 29);
                            LogText.AppendLine("IIS Stopped successfully");
                            // Exe_StopProcess must report true for the parent before any child is
                            // stopped. A false result ends the method after a message and hides
                            // the progress controls.
                            if (Common.SiteConfig.Exe_StopProcess(Windows_Service))
                            {
                                UpdateProgress("Restoring in process. 30%", 30);
                                LogText.AppendLine(Windows_Service + " Stopped successfully");
                                // Children come from a comma-separated setting; one that does
                                // not stop ends the method as the parent does. The .exe.config
                                // suffix only goes into the log text; the process that gets
                                // stopped is the bare name.
                                var ChildWindowsServiceNames = ConfigurationManager.AppSettings["ChildWindowsServiceName"].ToString().Split(',');
                                for (int i = 0; i < ChildWindowsServiceNames.Length; i++)
                                {
                                    var ChildWindowsServiceName = ChildWindowsServiceNames[i] + ".exe.config";
                                    if (!Common.SiteConfig.Exe_StopProcess(ChildWindowsServiceNames[i]))
                                    {
                                        System.Windows.MessageBox.Show("Restoration process interrupted,Unable to stop servicess.Please contact with administrator.", "Database Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                                        lblsts.Visibility = Visibility.Hidden;
                                        PbStatus.Visibility = Visibility.Hidden;
                                        return;
                                    }
                                    LogText.AppendLine(ChildWindowsServiceName + " Stopped successfully");
                                    // Progress rises by 5 per child starting at 35. Three children
                                    // give 35, 40 and 45 before the fixed 70 below.
                                    UpdateProgress("Restoring in process. " + Convert.ToString(35 + (i * 5)) + "%", 35 + (i * 5));
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Restoration process interrupted,Unable to stop servicess.Please contact with administrator.", "Database Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                                lblsts.Visibility = Visibility.Hidden;
                                PbStatus.Visibility = Visibility.Hidden;
                                return;
                            }

                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Restoration process interrupted,Unable to stop Site.Please contact with administrator.", "Database Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                            lblsts.Visibility = Visibility.Hidden;
                            PbStatus.Visibility = Visibility.Hidden;
                            return;
                        }

                        UpdateProgress("Restoring in process. 70%", 70);
                        DataAccessLayer.DBA objDBA1 = new DataAccessLayer.DBA();
                        // Restores into the database named on lblDBName. The result is checked
                        // only after the site and services are started again, so they restart
                        // whether or not the restore worked.
                        int success = objDBA1.RestoreDatabaseBackup(selectedDetail.BackupPath, lblDBName.Content.ToString().Trim());
                        UpdateProgress("Restoring in process. 80%", 80);

                        // Example: SoftwareRootPath C:\App and a setting value of Upgrade.sql give
                        // C:\App\bin\Upgrade.sql. When no such file exists, the script step is
                        // skipped without any message.
                        string srciptfile = SoftwareRootPath + "\\bin\\" + ConfigurationManager.AppSettings["UpgradeScriptFilePath"].ToString();
                        if (File.Exists(srciptfile))
                        {
                            DataAccessLayer.DBA objDBA2 = new DataAccessLayer.DBA();
                            // Runs the script against the server and database shown in the labels.
                            // A false result is neither logged nor reported.
                            bool DBScriptStatus = objDBA2.ExecuteScriptFile(lblDBServerName.Content.ToString().Trim(), lblDBName.Content.ToString().Trim(), srciptfile);
                            if (DBScriptStatus)
                            {
                                LogText.AppendLine("Update script has been run successfully.");
                                Thread.Sleep(2000);
                            }
                        }

                        // Only an exception from StartSite falls back to Start_IISSite. A false
                        // return from StartSite just skips the 85% step and its log line.
                        try
                        {
                            if (Common.SiteConfig.StartSite(VMSSite))
                            {
                                UpdateProgress("Restoring in process. 85%", 85);
                                LogText.AppendLine("IIS Started successfully");
                            }

                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                // Start_IISSite works directly against IIS through ServerManager.
                                // It only starts the site if the site is stopped, stopping or in
                                // an unknown state.
                                if (Start_IISSite(VMSSite))
                                {
                                    System.Windows.MessageBox.Show("Web site started successfully.", "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("#Error:Starting service " + Windows_Service + ":" + ex.ToString());
                                    LogText.AppendLine("#Error:Starting Site " + VMSSite + ":" + ex.ToString());
                                }
                            }
                            catch
                            {
                                System.Windows.MessageBox.Show("#Error:Starting service " + Windows_Service + ":" + ex.ToString());
                                LogText.AppendLine("#Error:Starting Site " + VMSSite + ":" + ex.ToString());
                            }
                        }
                        try
                        {
                            // Only the parent service is started here. An exception is shown and
                            // logged but does not stop the success check below.
                            if (Common.SiteConfig.Exe_StartProcess(Windows_Service))
                            {
                                UpdateProgress("Restoring in process. 90%", 90);
                                LogText.AppendLine("Windows Service Started successfully");
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("#Error:Starting service " + Windows_Service + ":" + ex.ToString());
                            LogText.AppendLine("#Error:Starting service " + Windows_Service + ":" + ex.ToString());
                        }


                        // A positive count or -1 counts as a completed restore. Zero or any other
                        // negative value shows the interrupted message, and the tool keeps
                        // running.
                        if (success >= 1 || success == -1)
                        {
                            UpdateProgress("Completed. 100%", 100);
                            LogText.AppendLine(lblDBName.Content + " Database Restored Succefully on Server " + lblDBServerName.Content);
                            System.Windows.MessageBox.Show(selectedDetail.BackupDate + " dated Database backup has been 'Restored' successfully.", "Database backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            lblsts.Visibility = Visibility.Hidden;
                            PbStatus.Visibility = Visibility.Hidden;
                            System.Windows.MessageBox.Show("Application trying to restart.", "Server Configuration Manager", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // On success this relaunches the tool and ends the current process.
                            // The statements after it therefore run only if CloseApplication fails
                            // before the process ends.
                            CloseApplication();
                            try { AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Restore>>" + lblDBName.Content + "Database Restored Successfully."); }
                            catch { }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(selectedDetail.BackupDate + " dated Database backup has been 'Restored' interupt occured,Please contact with administrator.", "Database backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        // Reached after a failed restore, or after a successful one when the
                        // relaunch did not end the process.
                        Common.Log.WriteLog(LogText.ToString(), lblDBName.Content + " Database Restore");
                        AppSettings mw = (AppSettings)System.Windows.Window.GetWindow(this);
                        mw.ResultShow(LogText, "Database Restoration");
                    }
                }
                catch (Exception ex) 
                {
                    Common.Log.WriteLog(ex.ToString(), "Delete Database Backup");
                    System.Windows.MessageBox.Show(ex.Message, "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
                }
                finally
                {
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Restore>>Database Restore Processed.");
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Starts ServerConfigurationManager.exe from this assembly's folder, then kills the
            /// current process outright, which skips any finally blocks and remaining work in the
            /// callers. If either step throws, the error message is logged and the method returns
            /// normally.
            /// </summary>
            private void CloseApplication()
            {
                try
                {
                    Common.Log.WriteLog("Restart application:" + Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ServerConfigurationManager.exe", "Restart application");
                    System.Diagnostics.Process.Start(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ServerConfigurationManager.exe");
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.Message, "Log-out application");
                }
            }

            /// <summary>
            /// Looks for a site whose trimmed name matches VMS_SITE, ignoring case, and whose state
            /// is stopped, stopping or unknown. It marks that site to start with the server, starts
            /// it and returns true. A site that is already running, a missing site or any exception
            /// yields false, and exceptions are logged.
            /// </summary>
            private bool Start_IISSite(string VMS_SITE)
            {
                try
                {
                    using (ServerManager server = new ServerManager())
                    {
                        SiteCollection coll = server.Sites;
                        if (coll != null)
                        {
                            foreach (Microsoft.Web.Administration.Site s in coll)
                            {
                                if (s.State == ObjectState.Stopped || s.State == ObjectState.Stopping || s.State == ObjectState.Unknown)
                                {
                                    if (s.Name.Trim().ToUpper() == VMS_SITE.Trim().ToUpper())
                                    {
                                        s.ServerAutoStart = true;
                                        s.Start();
                                        server.CommitChanges();
                                        return true;
                                    }
                                }
                            }

                        }
                        server.CommitChanges();
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Start IIS Site");
                    return false;
                }
            }
            /// <summary>
            /// Deletes the row's backup file through DBA after confirmation, then reloads the list
            /// on success. SP_Configure_DB runs first; its failure is only logged, so the delete is
            /// still attempted.
            /// </summary>
            private void btnDeleteDB_Click_1(object sender, RoutedEventArgs e)
            {
                try
                {
                    DBInfo selectedDetail = ((FrameworkElement)sender).DataContext as DBInfo;
                    MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure to Delete selected Database backup for the date '" + selectedDetail.BackupDate + "'", "Database Backup Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                    if (result == MessageBoxResult.Yes)
                    {
                        try
                        {
                            DataAccessLayer.DBA objDBAC = new DBA();
                            objDBAC.SP_Configure_DB();
                        }
                        catch (Exception ex) { Common.Log.WriteLog(ex.ToString(), "Delete Database Backup-sp_configure"); }

                        DataAccessLayer.DBA objDB = new DBA();
                        lblDBName.Content = DatabaseName;
                        // A positive return means the file was deleted. Zero or a negative value
                        // leaves the list unchanged and shows the interrupted message.
                        int success = objDB.DeleteDatabaseBackUp(selectedDetail.BackupPath);
                        if (success > 0)
                        {
                            try
                            {
                                AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Delete>>Database Backup Deleted.Path:" + selectedDetail.BackupPath);
                            }
                            catch { }
                            System.Windows.MessageBox.Show(selectedDetail.BackupDate + " dated Database backup has been 'Deleted' successfully.", "Database backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            LoadDatabaseBackupFiles(sender, e);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(selectedDetail.BackupDate + " dated Database 'Deletion' interupted,Please contact with administrator.", "Database backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
                catch (Exception ex) 
                {
                    Common.Log.WriteLog(ex.ToString(), "Delete Database Backup");
                    System.Windows.MessageBox.Show(ex.Message, "Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                finally
                {
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Delete>>Database Backup Delete Processed.");
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Item indexes follow the XAML: 0 is --Select--, 1 Daily, 2 Weekly, 3 Monthly. Monthly
            /// enables only the date box, Weekly only the day list, and anything else disables
            /// both.
            /// </summary>
            private void ddlOccure_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
            {
                LoadTabs();
                // SelectionChanged already fires while InitializeComponent applies
                // SelectedIndex="0", before ddlDay and the footer buttons exist; the null checks
                // cover that pass.
                if (ddlDay != null)
                {
                    if (ddlOccure.SelectedIndex == 3)
                    {
                        txtDate.IsEnabled = true;
                        ddlDay.IsEnabled = false;
                    }
                    else if (ddlOccure.SelectedIndex == 2)
                    {
                        txtDate.IsEnabled = false;
                        ddlDay.IsEnabled = true;
                    }
                    else
                    {
                        txtDate.IsEnabled = false;
                        ddlDay.IsEnabled = false;
                    }
                }
                // The occurrence list lives on the schedule tab, so this matches LoadTabs, which
                // also hides the Backup button there.
                if (btnSave != null)
                {
                    btnSave.Visibility = System.Windows.Visibility.Hidden;
                }
            }

            private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
            {
                Regex regex = new Regex("[^0-9]+");
                if (!regex.IsMatch(e.Text))
                {
                    if (!string.IsNullOrEmpty(e.Text.Trim()))
                    {
                        int typedValue = Convert.ToInt32(ddlMI.Text + e.Text.Trim());
                        e.Handled = typedValue > 59;
                    }
                    else
                    {
                        e.Handled = true;
                    }

                }
                else
                    e.Handled = true;
            }
            /// <summary>
            /// Accepts a keystroke only if it is all digits and the text it would form stays at or
            /// below 31. The candidate number is the current text with the new characters appended
            /// at the end, whatever the caret position. With "3" already typed, "1" gives 31 and is
            /// allowed, while "5" gives 35 and is blocked. A 0 or 00 still passes here;
            /// ValidateInput rejects it.
            /// </summary>
            private void NumberValidationTextBox_year(object sender, System.Windows.Input.TextCompositionEventArgs e)
            {
                Regex regex = new Regex("[^0-9]+");
                if (!regex.IsMatch(e.Text))
                {
                    if (!string.IsNullOrEmpty(e.Text.Trim()))
                    {
                        int typedValue = Convert.ToInt32(txtDate.Text + e.Text.Trim());
                        e.Handled = typedValue > 31;
                    }
                    else
                    {
                        e.Handled = true;
                    }

                }
                else
                    e.Handled = true;
            }

            private void btnClear_Click_1(object sender, RoutedEventArgs e)
            {
            }

            /// <summary>
            /// Validates the form, asks for confirmation, then saves the schedule as text values.
            /// The active flag goes as "1" or "0", the occurrence and week day as their displayed
            /// words, the dates as the DatePicker text in the thread's dd/MM/yyyy form, and the
            /// backup path trimmed. A Processed audit entry is always written in finally.
            /// </summary>
            private void btnSchedule_Click_1(object sender, RoutedEventArgs e)
            {
                try
                {
                    if (ValidateInput())
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure to save the changes?", "Database Backup Schedule", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                        if (result == MessageBoxResult.Yes)
                        {
                            string ChkActive = chkActive.IsChecked == true ? "1" : "0";
                            string Occure = ddlOccure.Text;
                            string StartDate = dtStartDate.Text;
                            string MonthlyDate = txtDate.Text;
                            // For Daily or Monthly the day list is disabled, but its text is still
                            // sent, whatever it shows, such as --Select--.
                            string WeekDay = ddlDay.Text;
                            // Hour and minute join as HH:MI; for example, 07 and 30 give 07:30.
                            // ddlMI is editable, so typed minute text passes through as entered,
                            // and LoadScheduleDetail splits the value back on the colon.
                            string Time = ddlTime.Text + ":" + ddlMI.Text.Trim();
                            string EndDate = dtEndDate.Text;
                            string backuploc = txtSchDBBKPath.Text.Trim();

                            DataAccessLayer.DBA objDBA = new DataAccessLayer.DBA();
                            bool success = objDBA.UpdateDatabaseScheduleInfo(ChkActive, Occure, StartDate, MonthlyDate, WeekDay, Time, EndDate, backuploc);
                            if (success)
                            {
                                try { AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Schedule>>Database Backup Scheduled Successfully.Active Status:" + (chkActive.IsChecked == true ? "1" : "0")); }
                                catch { }
                                System.Windows.MessageBox.Show("Database Backup has been scheduled successfully", "Schedule Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Database Backup scheduled Error.", "Schedule Database Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Update Database Backup Schedule Detail");
                    System.Windows.MessageBox.Show(ex.Message, "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                finally
                {
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Schedule>>Database Backup Schedule Processed.");
                    }
                    catch { }
                }
            }
            /// <summary>
            /// Checks the schedule form and shows a focused message for the first problem found: no
            /// occurrence, a Monthly date that is empty or zero, or a Weekly day left on
            /// --Select--. On success it also makes sure DatabaseAdministrator is running before
            /// returning true.
            /// </summary>
            private bool ValidateInput()
            {
                if (ddlOccure.SelectedIndex == 0)
                {
                    ddlOccure.Focus();
                    System.Windows.MessageBox.Show("Please Select Occurence", "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                else if (ddlOccure.SelectedIndex == 3)
                {
                    if (string.IsNullOrEmpty(txtDate.Text))
                    {
                        txtDate.Focus();
                        System.Windows.MessageBox.Show("Please Enter Date.", "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                    else
                    {
                        // When typed, txtDate only admits digits up to 31 through
                        // NumberValidationTextBox_year, so this conversion sees values from 0 to
                        // 31.
                        if (Convert.ToInt32(txtDate.Text) == 0)
                        {
                            txtDate.Focus();
                            System.Windows.MessageBox.Show("Please Enter Date.", "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
                else if (ddlOccure.SelectedIndex == 2)
                {
                    if (ddlDay.SelectedIndex == 0)
                    {
                        ddlDay.Focus();
                        System.Windows.MessageBox.Show("Please select Day.", "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }

                }
                // Comparing nullable dates yields false when either picker is empty, so a missing
                // start or end date passes this check.
                if (dtEndDate.SelectedDate < dtStartDate.SelectedDate)
                {
                    dtEndDate.Focus();
                    System.Windows.MessageBox.Show("End Date can not be less than Start date.", "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                try
                {
                    // Launches DatabaseAdministrator.exe hidden, from this assembly's folder, when
                    // no process of that name is running. Any failure is swallowed, and validation
                    // still succeeds.
                    Process[] DatabaseAdministrator = null; Process DatabaseAdministrator1 = null;
                    DatabaseAdministrator = Process.GetProcessesByName("DatabaseAdministrator");
                    if (DatabaseAdministrator.Length == 0)
                    {
                        DatabaseAdministrator1 = new Process();
                        DatabaseAdministrator1.StartInfo.WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                        DatabaseAdministrator1.StartInfo.FileName = "DatabaseAdministrator.exe";
                        DatabaseAdministrator1.StartInfo.CreateNoWindow = true;
                        DatabaseAdministrator1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        DatabaseAdministrator1.Start();
                    }
                }
                catch { }
                string DBAStatus = Common.SiteConfig.EXE_CheckServiceStatus(Convert.ToString(ConfigurationManager.AppSettings["DatabaseCleanUpTool"]));
                return true;
            }
            /// <summary>
            /// Sets the control height and footer buttons for the selected tab, and loads the
            /// schedule when its tab opens. SelectionChanged bubbles up from the ComboBoxes and the
            /// DataGrid inside the tabs, so the e.Source check limits the tab-specific work to real
            /// tab switches.
            /// </summary>
            private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
            {
                // Still null while InitializeComponent is building the tabs.
                if (tbCustomeRestoreDB == null)
                    return;
                if (tbManualBakRes.IsSelected && e.Source is TabControl)
                {
                    this.Height = 700;
                }
                if (tbAutoSchedule.IsSelected && e.Source is TabControl)
                {
                    this.Height = 820;
                    btnSchedule.Visibility = Visibility.Visible;
                    LoadScheduleDetail();
                    chkActive.Content = chkActive.IsChecked == true ? "Active" : "Inactive";

                    btnSave.Visibility = Visibility.Hidden;
                    btnRefresh.Visibility = Visibility.Hidden;
                    return;
                }
                else if (tbCustomeRestoreDB.IsSelected && e.Source is TabControl)
                {
                    this.Height = 820;
                    btnSchedule.Visibility = Visibility.Hidden;
                    btnSave.Visibility = Visibility.Hidden;
                    btnRefresh.Visibility = Visibility.Hidden;
                    return;
                }
                // Reached for the manual tab and for events bubbled up from inner controls. Backup
                // and Refresh are shown unless the schedule tab is selected.
                if (btnSchedule != null)
                {
                    if (!tbAutoSchedule.IsSelected)
                    {
                        btnSchedule.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                if (btnSave != null)
                {
                    btnSave.Visibility = tbAutoSchedule.IsSelected ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                }

                if (btnRefresh != null)
                {
                    btnRefresh.Visibility = tbAutoSchedule.IsSelected ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                }

            }
            /// <summary>
            /// Applies the same button rules as TabControl_SelectionChanged_1, without the height
            /// changes or the source check; ddlOccure_SelectionChanged_1 calls it. The schedule tab
            /// branch leaves the form as the user set it; the stored schedule is loaded when the tab
            /// opens.
            /// </summary>
            void LoadTabs()
            {
                if (tbCustomeRestoreDB == null)
                    return;
                if (tbAutoSchedule.IsSelected)
                {
                    btnSchedule.Visibility = Visibility.Visible; 
                    btnSave.Visibility = System.Windows.Visibility.Hidden;
                    btnRefresh.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                else if (tbCustomeRestoreDB.IsSelected)
                {
                    btnSchedule.Visibility = System.Windows.Visibility.Hidden;
                    btnSave.Visibility = System.Windows.Visibility.Hidden;
                    btnRefresh.Visibility = System.Windows.Visibility.Hidden;
                    return;
                }
                if (btnSchedule != null)
                {
                    if (!tbAutoSchedule.IsSelected)
                    {
                        btnSchedule.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                if (btnSave != null)
                {
                    btnSave.Visibility = System.Windows.Visibility.Visible;
                }

                if (btnRefresh != null)
                {
                    btnRefresh.Visibility = System.Windows.Visibility.Visible;
                }
            }
            /// <summary>
            /// Copies the first schedule row into the form, then enables the day or date field to
            /// match the occurrence. A null, missing or empty result returns without touching the
            /// form, and conversion or split errors are logged and shown.
            /// </summary>
            void LoadScheduleDetail()
            {
                try
                {
                    DBA DBA = new DBA();
                    DataSet ds = DBA.GetDBScheduleDetail();
                    if (ds == null)
                    {
                        return;
                    }
                    if (ds.Tables[0] == null)
                    {
                        return;
                    }
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        return;
                    }
                    // Setting Text selects the matching item, so the stored word must equal Daily,
                    // Weekly or Monthly for SelectedIndex to follow.
                    ddlOccure.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE"].ToString().Trim();
                    dtStartDate.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE_START_DATE"].ToString().Trim();
                    dtEndDate.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE_END_DATE"].ToString().Trim();
                    ddlDay.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE_WEEK_DAY"].ToString().Trim();
                    // The stored time is split on the colon: 07:30 gives 07 for the hour and 30
                    // for the minute. A value without a colon throws on index 1, and the catch
                    // reports it.
                    ddlTime.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE_TIME"].ToString().Trim().Split(':')[0].Trim();
                    ddlMI.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE_TIME"].ToString().Trim().Split(':')[1];
                    // The flag text is read as an integer, and any nonzero value checks the box.
                    chkActive.IsChecked = Convert.ToBoolean(Convert.ToInt32(ds.Tables[0].Rows[0]["DB_BACKUP_SCH"].ToString().Trim()));
                    txtDate.Text = ds.Tables[0].Rows[0]["DB_BACKUP_SCH_OCCURE_MONTHLY_DATE"].ToString().Trim();
                    DBA objDBA = new DBA();
                    // The path box is refilled from the server's default backup folder.
                    txtSchDBBKPath.Text = objDBA.GetSQLBackupDefaultPath().Tables[0].Rows[0]["Data"].ToString();
                    if (ddlOccure.SelectedIndex == 3)
                    {
                        txtDate.IsEnabled = true;
                        ddlDay.IsEnabled = false;
                    }
                    else if (ddlOccure.SelectedIndex == 2)
                    {
                        txtDate.IsEnabled = false;
                        ddlDay.IsEnabled = true;
                    }
                    else
                    {
                        txtDate.IsEnabled = false;
                        ddlDay.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Load Database Backup Schedule Detail");
                    System.Windows.MessageBox.Show(ex.Message, "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            private void btnFileToBeRestore_Click_1(object sender, RoutedEventArgs e)
            {
            }

            /// <summary>
            /// A DataGrid inside a TabItem is unloaded and loaded again as its tab is left and
            /// reopened, so the list and default path reload each time the manual tab comes back.
            /// </summary>
            private void gridServiceStatus_Loaded(object sender, RoutedEventArgs e)
            {
                try
                {
                    LoadDatabaseBackupFiles(sender, e);
                    DBA objDBA = new DBA();
                    txtDBBkpPath.Text = objDBA.GetSQLBackupDefaultPath().Tables[0].Rows[0]["Data"].ToString();
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Load Database Backup Schedule Detail");
                    System.Windows.MessageBox.Show(ex.Message, "Schedule Backup", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            /// <summary>
            /// Copies the row's backup file into a folder the user picks, keeping its file name. A
            /// row reported present must also exist on this machine's file system; otherwise it is
            /// treated as a remote file and refused. Rows reported missing are refused as well.
            /// </summary>
            private void btnCopy_Click_1(object sender, RoutedEventArgs e)
            {
                try
                {
                    DBInfo selectedDetail = ((FrameworkElement)sender).DataContext as DBInfo;

                    if (selectedDetail.FileExists == "1" || selectedDetail.FileExists == "True")
                    {
                        if (!File.Exists(selectedDetail.BackupPath))
                        {
                            System.Windows.MessageBox.Show("Backup file cannot export from remote location.", "Database Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    if (selectedDetail.FileExists == "0" || selectedDetail.FileExists == "False")
                    {
                        System.Windows.MessageBox.Show("Backup file physically not vailable." + selectedDetail.BackupPath, "Database Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    System.Windows.Forms.FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();
                    if (FBD.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        FileInfo backupFile = new FileInfo(selectedDetail.BackupPath);
                        // File.Copy without overwrite throws when the target folder already holds
                        // a file of that name, and the catch shows the message.
                        File.Copy(selectedDetail.BackupPath, (FBD.SelectedPath + "\\" + backupFile.Name));
                        try { AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Export>>Database Backup Exported.Backup File:" + selectedDetail.BackupPath); }
                        catch { }
                        System.Windows.MessageBox.Show("Database backup file exported sucecessfully", "Backup/Restore", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    }
                }
                catch (Exception ex)
                {
                    Common.Log.WriteLog(ex.ToString(), "Import Database backup");
                    System.Windows.MessageBox.Show(ex.Message, "Backup/Restore", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("Manage Database", AppSettings.LoginUserId, "Database Backup Export>>Database Backup Export Processed.");
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Marking the event handled stops the DataGrid from sorting, so rows stay in the order
            /// the server returned them.
            /// </summary>
            private void gridServiceStatus_Sorting_1(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
            {
                e.Handled = true;
            }

            /// <summary>
            /// Keeps the check box text in step with its state after each click.
            /// </summary>
            private void txtChkActive_Click_1(object sender, RoutedEventArgs e)
            {
                chkActive.Content = chkActive.IsChecked == true ? "Active" : "Inactive";
            }

    }
}
