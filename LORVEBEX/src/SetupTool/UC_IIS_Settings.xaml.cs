/*
 * Lists the machine's optional Windows features whose names contain "IIS" in a grid, and turns
 * them on or off through DISM run under cmd.exe. Loading reads DISM's table output line by line
 * and turns each feature row into an IISServicePort with a display name from an XML lookup. It
 * then sorts the rows by name through reflection and tints grid cells, finding their containers
 * through the visual tree. A checkbox click reads the feature name from the row's tag, asks for
 * confirmation on listed dependencies, runs the enable or disable command, waits and reloads the
 * grid. Progress is shown by a modal dialog that stays open until a background worker reports
 * completion, and audit-trail failures never stop the work.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Microsoft.Win32;
using LORVEBEX.Application;
using LORVEBEX.DataLibrary;
using LORVEBEX.CommonLibrary;

namespace SetupTool
{
    public partial class UC_IIS_Settings : UserControl
    {
        /// <summary>
        /// Text for the status label. UpdateProgress sets it before queueing the label update,
        /// which reads it later, so a newer call can overwrite it first.
        /// </summary>
        public string Msg;
        /// <summary>
        /// Current progress dialog. OnWorkerMethodStart replaces it on every call, and
        /// cls_OnWorkerComplete closes whichever instance is current at that moment.
        /// </summary>
        ShowProgress pbw = new ShowProgress();
        /// <summary>
        /// Writes an audit entry when the page is created; a failing audit write goes to the text
        /// log, so construction still completes.
        /// </summary>
        public UC_IIS_Settings()
        {
            InitializeComponent();
            try
            {
                AuditLogging.InsertLog("IIS Components", AppSettings.LoginUserId, "IIS Components Page Loaded");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "IIS Components");

            }

        }
        /// <summary>
        /// Signature used to hand a progress value to the dispatcher as a typed delegate.
        /// </summary>
        delegate void UpdateMyDelegatedelegate(int i);
        private UpdateMyDelegatedelegate UpdateMyDelegate;
        /// <summary>
        /// Runs on the UI thread through the dispatcher: shows the value as a percentage, e.g. 40
        /// gives "40%", and copies Msg into the status label.
        /// </summary>
        private void UpdateMyDelegateLabel(int i)
        {
            lblss.Content = i.ToString() + "%";
            PbStatus.Value = i;
            lblsts.Content = Msg;
        }
        /// <summary>
        ///  Update the Status
        /// </summary>
        /// <param name="message"></param>
        /// <param name="progress"></param>
        private void UpdateProgress(string message, int progress)
        {
            // Caps values above 100, e.g. 150 becomes 100; negative values pass through unchanged.
            progress = (progress > 100) ? 100 : progress;
            Msg = message;
            // Blocks here until the modal progress dialog is closed, so the label update below is
            // queued only after the dialog is gone.
            OnWorkerMethodStart(progress);
            UpdateMyDelegate = new UpdateMyDelegatedelegate(UpdateMyDelegateLabel);
            // BeginInvoke queues the label change instead of running it, so it takes effect once
            // the current UI work yields.
            lblsts.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, UpdateMyDelegate, progress);
        }
        /// <summary>
        /// Starts the worker thread first and then opens the progress dialog modally. ShowDialog
        /// returns only after cls_OnWorkerComplete closes it, so every caller of UpdateProgress
        /// waits for one worker run; the value reaches the dialog as text.
        /// </summary>
        private void OnWorkerMethodStart(int val)
        {
            MyClass cls = new MyClass();
            // Subscribing before the thread starts means the completion event cannot be raised
            // before a handler is attached.
            cls.OnWorkerComplete += cls_OnWorkerComplete;

            ThreadStart starter = new ThreadStart(cls.WorkerMethod);
            Thread thread = new Thread(starter);
            thread.Start();
            pbw = new ShowProgress();

            pbw.StatusShow(val.ToString());

            // The cast requires the hosting window to be AppSettings; under any other window it
            // throws InvalidCastException.
            AppSettings main = (AppSettings)Window.GetWindow(this);
            pbw.Owner = main;
            // With zero opacity the dialog blocks input to its owner while not being visible
            // itself.
            pbw.Opacity = .0;
            pbw.AllowsTransparency = true;
            pbw.ShowDialog();
            // Afterwards only the text label stays visible; the percentage, bar and caption are
            // hidden.
            lblsts.Visibility = Visibility.Visible;
            lblss.Visibility = Visibility.Hidden;
            PbStatus.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Closing goes through the dialog's dispatcher, so the handler also works when the event
        /// is raised off the UI thread; Invoke waits until the close has run.
        /// </summary>
        private void cls_OnWorkerComplete(string message)
        {
            pbw.Dispatcher.Invoke(
          System.Windows.Threading.DispatcherPriority.Normal, new Action(
           delegate()
           {
               pbw.Close();
           }));
        }
        /// <summary>
        /// Hides all four status controls, including the text label that OnWorkerMethodStart leaves
        /// visible.
        /// </summary>
        private void HideProgress()
        {
            PbStatus.Visibility = Visibility.Hidden;
            lblsts.Visibility = Visibility.Hidden;
            lblss.Visibility = Visibility.Hidden;
            Status.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Loads the grid the same way the refresh handler does.
        /// </summary>
        private void btnLoad_Click_1(object sender, RoutedEventArgs e)
        {
            LoadIISFeatureStatus();
        }

        /// <summary>
        /// Reads the feature table from DISM, builds one row per qualifying feature, binds the
        /// sorted rows to the grid, tints the Component cells and writes an audit entry. Any
        /// exception is logged and shown in a message box; an exception before the binding leaves
        /// the previous rows in place.
        /// </summary>
        private void LoadIISFeatureStatus()
        {
            try
            {

                List<IISServicePort> lstPort = new List<IISServicePort>();

                int i = 1;
                // Each UpdateProgress call opens the modal dialog and waits for a worker run, so
                // the three calls here pause the load three times.
                UpdateProgress("Loading...Please wait", i);

                using (Process Proc = new Process())
                {
                    // Post-increment passes 1 again and leaves i at 2.
                    UpdateProgress("Loading...Please wait", i++);

                    Proc.StartInfo.CreateNoWindow = true;
                    Proc.StartInfo.RedirectStandardOutput = true;
                    Proc.StartInfo.UseShellExecute = false;//sysnative means virtually simple 64bit app
                    // /c makes cmd exit once DISM finishes. The table format puts each feature on
                    // one line, with the name and state separated by '|'.
                    Proc.StartInfo.Arguments = "/c DISM /online /get-features /format:table";
                    Proc.StartInfo.FileName = @"C:\WINDOWS\sysnative\CMD.EXE";


                    Proc.Start();
                    // Called after Start, so DISM is already producing output while the dialog
                    // waits.
                    UpdateProgress("Loading...Please wait", 0);

                    string output;


                    // Reads until end of stream, that is until DISM closes its output; the using
                    // block disposes the process afterwards.
                    while ((output = Proc.StandardOutput.ReadLine()) != null)
                    {
                        // Filters on the literal "IIS" anywhere in the line, case-sensitively.
                        if (output.Contains("IIS"))
                        {
                            // Example: "IIS-WebServer | Enabled" splits into "IIS-WebServer " and
                            // " Enabled". Empty pieces are removed, so a line without '|' yields
                            // one element and the length check skips it.
                            string[] _comp1 = output.Trim().Split('|');
                            string[] _comp = _comp1.Select(n => n).Where(n => !string.IsNullOrEmpty(n)).ToArray();
                            if (_comp.Length > 1)
                            {
                                // These three feature names are never listed.
                                if (_comp[0].Trim() != "IIS-LegacySnapIn" && _comp[0].Trim() != "IIS-WebServerRole" && _comp[0].Trim() != "IIS-WebServerManagementTools")
                                {
                                    // _comp[0] keeps its trailing space in TagCode, which is why
                                    // the click handler trims it. "Disabled" and "Enable Pending"
                                    // give an unchecked box; any other state, such as "Enabled" or
                                    // "Disable Pending", gives a checked one, and any state
                                    // containing "pending" shows " (Restart Required)". Only names
                                    // containing httpcompressiondynamic, httpcompressionstatic or
                                    // websockets get a clickable box.
                                    lstPort.Add(new IISServicePort
                                    {
                                        ServiceName = GetServiceName(_comp[0]).Trim(),
                                        ServiceStatus = (_comp[1].ToLower().Contains("pending")) ? " (Restart Required)" : "",
                                        check = (_comp[1].Trim() == "Disabled" ? false : (_comp[1].Trim() == "Enable Pending" ? false : true)),
                                        TagCode = _comp[0] + "|" + GetServiceName(_comp[0]),
                                        CompIsEnabled = (_comp[0].Trim().ToLower().Contains("httpcompressiondynamic") || _comp[0].Trim().ToLower().Contains("httpcompressionstatic") || _comp[0].Trim().ToLower().Contains("websockets")) ? true : false
                                    });
                                }
                            }

                        }
                    }
                    // Each load rebinds a new list, replacing earlier rows; rows are ordered by
                    // display name.
                    gridServiceStatus.ItemsSource = Sort_List<IISServicePort>("Ascending", "ServiceName", lstPort);

                    // Alter Color if the Status is Disabled.
                    BrushConverter bc = new BrushConverter();
                    // rowIndex tracks the row index alongside the items because GetCell works by index;
                    // column 1 is the Component column.
                    int rowIndex = 0;
                    foreach (var item in gridServiceStatus.Items)
                    {
                        // GetCell may scroll rows into view to obtain their containers.
                        DataGridCell cell1 = GetCell(rowIndex, 1);
                        if (cell1 != null)
                        {
                            if (!((IISServicePort)item).check)
                            {
                                cell1.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Red");
                            }
                            else
                            {
                                cell1.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Green");
                            }
                            if (((IISServicePort)item).ServiceStatus.Trim().Contains("Restart Required"))
                            {
                                cell1.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Blue");
                            }
                        }
                        rowIndex = rowIndex + 1;
                    }
                    // Hides the status labels that the progress calls left showing.
                    HideProgress();
                    // Audit failures are swallowed, so a grid that loaded is not reported as an
                    // error.
                    try
                    {
                        AuditLogging.InsertLog("IIS Components Loaded.", AppSettings.LoginUserId, "Loaded.");
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load IIS Feature Status");
                MessageBox.Show("Error:" + ex.Message, "IIS Settings", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        /// <summary>
        /// Does the same DISM load, row mapping, sorting and tinting as LoadIISFeatureStatus, but
        /// opens no progress dialog and leaves the status labels as they are. The click handler
        /// uses it to reload after a change.
        /// </summary>
        private void ReloadIISFeatureStatus()
        {
            try
            {
                List<IISServicePort> lstPort = new List<IISServicePort>();

                using (Process Proc = new Process())
                {
                    Proc.StartInfo.CreateNoWindow = true;
                    Proc.StartInfo.RedirectStandardOutput = true;
                    Proc.StartInfo.UseShellExecute = false;//sysnative means virtually simple 64bit app
                    Proc.StartInfo.Arguments = "/c DISM /online /get-features /format:table";
                    Proc.StartInfo.FileName = @"C:\WINDOWS\sysnative\CMD.EXE";


                    Proc.Start();
                    string output;
                    while ((output = Proc.StandardOutput.ReadLine()) != null)
                    {
                        if (output.Contains("IIS"))
                        {
                            string[] _comp1 = output.Trim().Split('|');
                            string[] _comp = _comp1.Select(n => n).Where(n => !string.IsNullOrEmpty(n)).ToArray();
                            if (_comp.Length > 1)
                            {
                                // Same exclusions and row mapping as LoadIISFeatureStatus, so both
                                // build identical rows from identical DISM output.
                                if (_comp[0].Trim() != "IIS-LegacySnapIn" && _comp[0].Trim() != "IIS-WebServerRole" && _comp[0].Trim() != "IIS-WebServerManagementTools")
                                {
                                    lstPort.Add(new IISServicePort
                                    {
                                        ServiceName = GetServiceName(_comp[0]).Trim(),
                                        ServiceStatus = (_comp[1].ToLower().Contains("pending")) ? " (Restart Required)" : "",
                                        check = (_comp[1].Trim() == "Disabled" ? false : (_comp[1].Trim() == "Enable Pending" ? false : true)),
                                        TagCode = _comp[0] + "|" + GetServiceName(_comp[0]),
                                        CompIsEnabled = (_comp[0].Trim().ToLower().Contains("httpcompressiondynamic") || _comp[0].Trim().ToLower().Contains("httpcompressionstatic") || _comp[0].Trim().ToLower().Contains("websockets")) ? true : false
                                    });
                                }
                            }
                        }
                    }
                    gridServiceStatus.ItemsSource = Sort_List<IISServicePort>("Ascending", "ServiceName", lstPort);

                    // Alter Color if the Status is Disabled.
                    BrushConverter bc = new BrushConverter();
                    int rowIndex = 0;
                    foreach (var item in gridServiceStatus.Items)
                    {
                        DataGridCell cell1 = GetCell(rowIndex, 1);
                        if (cell1 != null)
                        {
                            if (!((IISServicePort)item).check)
                            {
                                cell1.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Red");
                            }
                            else
                            {
                                cell1.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Green");
                            }
                            if (((IISServicePort)item).ServiceStatus.Trim().Contains("Restart Required"))
                            {
                                cell1.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Blue");
                            }
                        }
                        rowIndex = rowIndex + 1;
                    }
                    try
                    {
                        AuditLogging.InsertLog("IIS Components Loaded.", AppSettings.LoginUserId, "Loaded.");
                    }
                    catch
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load IIS Feature Status");
                MessageBox.Show("Error:" + ex.Message, "IIS Settings", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        /// <summary>
        /// This function is required to get the complete name of the windows component from the XML file
        /// Eg: Internet Information Services Hostable Web Core
        /// </summary>
        /// <param name="Key"></param>
        /// <returns></returns>
        protected string GetServiceName(string Key)
        {
            // Strips the "IIS-" prefix and reads the element of that name under the root IIS, e.g.
            // "IIS-WebServer" reads IIS/WebServer and returns its text. When no such node exists,
            // the key comes back unchanged, prefix included.
            try
            {
                string _key = Key.Replace("IIS-", "").Trim();
                XmlDocument _xmldoc = new XmlDocument();
                // A null resolver keeps the load from fetching external DTDs or entities.
                _xmldoc.XmlResolver = null;
                // The configured path is joined to the assembly's folder by plain concatenation,
                // so the setting needs its own leading separator. A missing setting throws and
                // ends in the catch, and the file is read again on every call.
                _xmldoc.Load(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + System.Configuration.ConfigurationManager.AppSettings["IISComponentNamesPath"].ToString());
                return _xmldoc.SelectSingleNode("IIS/" + _key) == null ? Key : _xmldoc.SelectSingleNode("IIS/" + _key).InnerText;
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, a missing setting or a key that is not a
                // valid XPath step, returns the raw key, so loading never stops over a name.
                return Key;
            }
        }
        /// <summary>
        /// Used for the IIS Window Component name Scrolling
        /// </summary>

        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            // Depth-first search that returns the first descendant of type T, exploring each
            // child's subtree before the next sibling; null when there is none.
            T child = default(T);
            int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                System.Windows.Media.Visual v = (System.Windows.Media.Visual)System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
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
        /// Used for the IIS Window Component name Scrolling
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            // Returns null only when the row container cannot be obtained. If the cells presenter
            // is still missing after scrolling, the result is a new DataGridCell that is not part
            // of the grid; ContainerFromIndex can also give null for a cell that was never
            // generated.
            DataGridRow rowContainer = GetRow(row);

            if (rowContainer != null)
            {

                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    // Scrolling the row and column into view makes the grid generate the cells, so
                    // the second search can find the presenter.
                    gridServiceStatus.ScrollIntoView(rowContainer, gridServiceStatus.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                }

                // now try to get the cell again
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
        /// Perform Sorting
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sortDirection"></param>
        /// <param name="sortExpression"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<T> Sort_List<T>(string sortDirection, string sortExpression, List<T> data)
        {
            // Only "Ascending" and "Descending", in exact case, match; any other direction returns
            // an empty list.
            List<T> resultList = new List<T>();

            switch (sortDirection)
            {

                case "Ascending":

                    // Sorts by the property named in sortExpression, read through reflection and
                    // compared by the default comparer, so strings compare by current culture. The
                    // sort is stable, so equal names keep DISM's order.
                    resultList = (from n in data
                                  orderby GetDynamicSortProperty(n, sortExpression) ascending
                                  select n).ToList();

                    break;

                case "Descending":

                    resultList = (from n in data
                                  orderby GetDynamicSortProperty(n, sortExpression) descending
                                  select n).ToList();

                    break;
            }

            return resultList;

        }

        /// <summary>
        /// GetDynamicSortProperty
        /// </summary>
        /// <param name="item"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public object GetDynamicSortProperty(object item, string propName)
        {
            // GetProperty returns null when the name matches no public instance property, and the
            // call then throws NullReferenceException.
            return item.GetType().GetProperty(propName).GetValue(item, null);
        }




        /// <summary>
        /// Used for the IIS Window Component name Scrolling
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            // ContainerFromIndex gives null for rows the virtualizing panel has not generated.
            DataGridRow row = (DataGridRow)gridServiceStatus.ItemContainerGenerator.ContainerFromIndex(index);

            if (row == null)
            {
                // may be virtualized, bring into view and try again
                gridServiceStatus.UpdateLayout();
                // Items[index] throws for an index outside the items, and the row can still be
                // null after this retry.
                gridServiceStatus.ScrollIntoView(gridServiceStatus.Items[index]);
                row = (DataGridRow)gridServiceStatus.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        /// <summary>
        /// Both the Load and Refresh buttons run this handler.
        /// </summary>
        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            LoadIISFeatureStatus();
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            // Navigation goes through the hosting AppSettings window.
            AppSettings main = (AppSettings)Window.GetWindow(this);
            main.SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            AppSettings main = (AppSettings)Window.GetWindow(this);
            main.SwitchPreviousMenu();
        }

        private void gridServiceStatus_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops header clicks from re-sorting, so the rows keep the
            // name order set on load.
            e.Handled = true;
        }

        private void gridServiceStatus_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again whenever the grid re-enters the visual tree, and each time it
            // reruns the full load with its progress dialog.
            LoadIISFeatureStatus();
        }
        /// <summary>
        /// Runs the command through cmd /c in the given folder, reads and drops its output and waits
        /// until it exits. Returns true whenever the process started, whatever its exit code;
        /// returns false, after logging, only when starting threw.
        /// </summary>
        private bool ExecuteCommand(string command, string WorkingDirectory)
        {
            try
            {
                Process Proc = new Process();
                Proc.StartInfo.WorkingDirectory = WorkingDirectory;
                // Builds the shell path from the system drive root, e.g. "C:\" plus
                // "WINDOWS\sysnative\CMD.EXE", rather than a fixed drive letter.
                Proc.StartInfo.FileName = Path.GetPathRoot(Environment.SystemDirectory) + @"WINDOWS\sysnative\CMD.EXE"; 
                Proc.StartInfo.CreateNoWindow = true;
                Proc.StartInfo.UseShellExecute = false;//sysnative means virtually simple 64bit app
                Proc.StartInfo.RedirectStandardOutput = true;
                Proc.StartInfo.RedirectStandardError = true;
                Proc.StartInfo.Arguments = "/c " + command;
                Proc.Start();
                Proc.BeginOutputReadLine();
                Proc.BeginErrorReadLine();
                Proc.WaitForExit();
                return true;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "CMD: " + command);
                return false;
            }
        }
        /// <summary>
        /// Click fires after the checkbox has toggled, so IsChecked already holds the state the
        /// user asked for.
        /// </summary>
        private void chkIISComponentAlter_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                string _comp = Convert.ToString(((CheckBox)sender).Tag).Split('|')[0]; // Getting the windows component Name. This name is used in the CMD.
                string _compText = Convert.ToString(((CheckBox)sender).Tag).Split('|')[1]; // Getting the windows component Text. This is used mainly in Dependancy scenario.

                // Null, the indeterminate state, counts as unchecked.
                bool _IsChecked = (((CheckBox)sender).IsChecked == true) ? true : false;

                // Only names made of letters, digits, dots, underscores and hyphens reach the
                // command line below; anything else is logged and the click does nothing further.
                if (!Regex.IsMatch(_comp.Trim(), @"^[A-Za-z0-9._-]+$"))
                {
                    Common.Log.WriteLog("Invalid component name: " + _comp, "IIS Components");
                    return;
                }

                // Dependancy Validation
                if (!ValidateDependancy(_compText.Trim(), _comp.Trim()) && !_IsChecked)
                {
                    ((CheckBox)sender).IsChecked = !_IsChecked; // Reverse the value in action got cancelled at the time of dependancy validation pop up
                    // Returning here leaves the feature unchanged and the list is not reloaded.
                    return;
                }

                if (_IsChecked)
                {
                    // /all also enables the parent features that the chosen one needs. Example: a
                    // tag starting "IIS-WebSockets " produces "DISM /online /Enable-feature
                    // /featurename:IIS-WebSockets /all", run from the system drive root.
                    ExecuteCommand("DISM /online /Enable-feature /featurename:" + _comp.Trim() + " /all" , System.IO.Path.GetPathRoot(Environment.SystemDirectory));
                    // The log entry is written whatever ExecuteCommand returned.
                    Common.Log.WriteLog(_compText + " - " + _comp.Trim() + " Service has been Enabled.", "IIS Components");
                    try
                    {
                        AuditLogging.InsertLog(_compText + " - " + _comp.Trim() + " Service has been Enabled.", AppSettings.LoginUserId, "IIS Components");
                    }
                    catch
                    {

                    }
                }

                if (!_IsChecked)
                {
                    // Disabling names only the chosen feature, without /all.
                    ExecuteCommand("DISM /online /disable-feature /featurename:" + _comp.Trim(), System.IO.Path.GetPathRoot(Environment.SystemDirectory));
                    Common.Log.WriteLog(_compText + " - " + _comp.Trim() + " Service has been Disabled.", "IIS Components");
                    try
                    {
                        AuditLogging.InsertLog(_compText + " - " + _comp.Trim() + " Service has been Disabled.", AppSettings.LoginUserId, "IIS Components");
                    }
                    catch
                    {

                    }
                }
                // Pauses the UI thread for two seconds before the feature list is read again.
                Thread.Sleep(2000);
                /* Special case to display the ASP.NET option after selecting any of the option. */
                if (_compText.Trim() != "ASP.NET")
                {
                    // Reloads without the progress dialog; when the component's display text is
                    // exactly "ASP.NET", the grid is left as it is.
                    ReloadIISFeatureStatus();
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load IIS Feature Status");
                MessageBox.Show("Error:" + ex.Message, "IIS Settings", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Tag Name CompName is used for getting the component name and CompText is used for getting the original Text
        /// </summary>
        /// <param name="CompText"></param>
        /// <param name="Comp"></param>
        /// <returns>True to proceed further</returns>
        private bool ValidateDependancy(string CompText, string Comp)
        {
            // Any feature not listed returns true with no prompt. For a listed one, the question
            // names the dependent features and the method returns false only when the user picks
            // No. Labels match the trimmed name exactly, e.g. "IIS-StaticContent" appends " WebDAV
            // Publishing" to the question.
            string _msg = "The following windows feature will also turn off because they are dependent " + CompText + ".Do you want to continue?"
                          + "\n\n\n";
            bool isValid = false;

            switch (Comp.Trim())
            {
                case "IIS-NetFxExtensibility":
                    _msg = _msg + @" ASP.NET";
                    isValid = true;
                    break;
                case "IIS-NetFxExtensibility45":
                    _msg = _msg + " IIS-ASPNET45";
                    isValid = true;
                    break;
                case "IIS-ISAPIExtensions":
                    _msg = _msg + " ASP\nASP.NET \nIIS-ASPNET45";
                    isValid = true;
                    break;
                case "IIS-ISAPIFilter":
                case "IIS-DefaultDocument":
                    _msg = _msg + " ASP.NET \nIIS-ASPNET45";
                    isValid = true;
                    break;
                case "IIS-RequestFiltering":
                    _msg = _msg + " ASP\nASP.NET\nIIS-NetFxExtensibility\nIIS-ASPNET45\nIIS-NetFxExtensibility45";
                    isValid = true;
                    break;
                case "IIS-StaticContent":
                    _msg = _msg + @" WebDAV Publishing";
                    isValid = true;
                    break;
                case "WMICompatibility":
                    _msg = _msg + @" IIS 6 Scripting Tools";
                    isValid = true;
                    break;
                case "IIS-Metabase":
                    _msg = _msg + " IIS 6 Scripting Tools \n IIS 6 WMI Compatibility \n IIS 6 Management Console";
                    isValid = true;
                    break;
                default:
                    isValid = false;
                    break;
            }

            if (isValid)
            {
                MessageBoxResult _result = MessageBox.Show(_msg, "IIS Components", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (_result == MessageBoxResult.No)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
        }
    }


    /// <summary>
    /// Row model for the grid: ServiceName and ServiceStatus fill the text columns, check drives
    /// the checkbox and CompIsEnabled decides whether it can be clicked. The properties raise no
    /// change notifications, so the grid shows new values only when rows are rebuilt.
    /// </summary>
    public class IISServicePort
    {
        public string ServiceName { get; set; }
        public string ServiceStatus { get; set; }
        public bool check { get; set; }
        /// <summary>
        /// Holds "feature name|display name"; the click handler takes piece 0 as the DISM name and
        /// piece 1 as the display text.
        /// </summary>
        public string TagCode { get; set; }
        public bool CompIsEnabled { get; set; }
    }
}
