/*
 * Shows the MIME mappings of the IIS site named in the Site app setting and lets an administrator
 * add or remove them. LoadMimeStatus merges the required extension list from the MimeList
 * setting with the site's effective staticContent entries, and it records every configured
 * extension in siteMimes. LoadMIMEDetail binds that list to the grid, then walks each row's
 * cells to set the status text, the colors and which of the Add or Remove buttons is enabled.
 * Adding goes through ServerManager, while removing edits the site's web.config file directly.
 * Both reload the grid afterwards and write an audit entry, and a failure of that audit entry is
 * ignored.
 */
using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Configuration;
using System.Reflection;
using System.Windows.Media.TextFormatting;
using System.Data;
using System.Management;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Configuration = Microsoft.Web.Administration.Configuration;
using ConfigurationSection = Microsoft.Web.Administration.ConfigurationSection;
using ConfigurationElement = Microsoft.Web.Administration.ConfigurationElement;
using ConfigurationElementCollection = Microsoft.Web.Administration.ConfigurationElementCollection;
using Path = System.IO.Path;
namespace SetupTool
{
    public partial class UC_MimeType : UserControl
    {
        /// <summary>
        /// Site name, read once at construction; every ServerManager lookup and the label at the
        /// top use it.
        /// </summary>
        string site;
        /// <summary>
        /// Number of required entries missing from the site after the last load; it is static, so
        /// it holds the result of whichever instance loaded last.
        /// </summary>
        public static int mimeMismatchCount = 0;
        /// <summary>
        /// Parses color names and hex strings such as "#D8D8D8" into brushes for the status and
        /// button cells.
        /// </summary>
        System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();
        /// <summary>
        /// The Site app setting must be present, because ToString is called on it directly; the
        /// border is sized to the grid height plus 10 so that it frames the grid.
        /// </summary>
        public UC_MimeType()
        {
            site = ConfigurationManager.AppSettings["Site"].ToString();
            InitializeComponent();
            lblWebSite.Content = site;
            brdGrid.Height = gridServiceStatus.Height + 10;
        }

        private void btnRefresh_Click_1(object sender, RoutedEventArgs e)
        {
            btnRefresh.Content = "Loading...";
            // An empty action queued at Render priority returns only after pending rendering has
            // run, so "Loading..." is drawn before LoadMIMEDetail blocks the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() => { }, System.Windows.Threading.DispatcherPriority.Render);
            LoadMIMEDetail();
            btnRefresh.Content = "REFRESH";
            // The audit call has its own try, so a failure of the audit store is only written to
            // the local log after the grid has already reloaded.
            try
            {
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("MIME Settings", AppSettings.LoginUserId, "MIME Settings Page Loaded");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "MIME Settings");
            }
        }

        private void btnNext_Click_1(object sender, RoutedEventArgs e)
        {
            // The host window must be an AppSettings instance, or the cast throws; moving to the
            // next page is left to that window.
            AppSettings objSettings = (AppSettings)Window.GetWindow(this);
            objSettings.SwitchNextMenu();
        }

        private void btnBack_Click_1(object sender, RoutedEventArgs e)
        {
            // Uses the same cast as NEXT; the window moves to the previous page.
            AppSettings objSettings = (AppSettings)Window.GetWindow(this);
            objSettings.SwitchPreviousMenu();
        }

        private void btnLoad_Click_1(object sender, RoutedEventArgs e)
        {
            // Performs the same load and audit entry as REFRESH, without the "Loading..." caption.
            LoadMIMEDetail();
            try
            {
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("MIME Settings", AppSettings.LoginUserId, "MIME Settings Page Loaded");
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "MIME Settings");
            }
        }

        #region Load Service Status
        /// <summary>
        /// Extensions of every entry in the site's effective staticContent collection, rebuilt on
        /// each load; LoadMIMEDetail uses it to decide each row's status.
        /// </summary>
        List<MimeDetail> siteMimes = new List<MimeDetail>();
        /// <summary>
        /// Builds the grid rows, with required entries first and then entries found on the site,
        /// and sets mimeMismatchCount as a side effect. On any exception it logs the error, shows
        /// the message and returns the rows built so far.
        /// </summary>
        public List<MimeDetail> LoadMimeStatus()
        {
            List<MimeDetail> lstMimeDetails = new List<MimeDetail>();
            siteMimes = new List<MimeDetail>();
            try
            {
                // Each MimeList entry has the form extension*type and is split on '*'; an entry
                // without '*' fails at index 1, which ends the load through the catch with only
                // the earlier rows.
                string[] mimeList = ConfigurationManager.AppSettings["MimeList"].ToString().Split(',');
                for (int i = 0; i < mimeList.Length; i++)
                {
                    lstMimeDetails.Add(new MimeDetail()
                    {
                        fileExtension = mimeList[i].Split('*')[0],
                        mimeType = mimeList[i].Split('*')[1],
                        Status = ""
                    });
                }
                int cnt = 0;
                using (ServerManager ServerManager = new ServerManager())
                {
                    var site1 = ServerManager.Sites[site].Applications["/"].VirtualDirectories["/"];
                    // GetWebConfiguration returns the site's merged configuration, so the
                    // collection below also holds entries inherited from higher-level
                    // configuration, and IsLocallyStored tells the two kinds apart.
                    Configuration config = ServerManager.GetWebConfiguration(site);
                    ConfigurationSection staticContentSection = config.GetSection("system.webServer/staticContent");

                    ConfigurationElementCollection staticContentCollection = staticContentSection.GetCollection();
                    // Attributes[0] and [1] are read as fileExtension and mimeType, following the
                    // attribute order of the mimeMap schema.
                    foreach (ConfigurationElement MimeMap in staticContentCollection)
                    {
                        siteMimes.Add(new MimeDetail()
                        {
                            fileExtension = MimeMap.Attributes[0].Value.ToString()
                        });
                        // An entry, stored at the site's own level or inherited, is added only when
                        // its extension is not already a row.
                        if (MimeMap.IsLocallyStored)
                        {
                            if (!lstMimeDetails.Any(ti => ti.fileExtension == MimeMap.Attributes[0].Value.ToString()))
                            {
                                lstMimeDetails.Add(new MimeDetail()
                                {
                                    fileExtension = MimeMap.Attributes[0].Value.ToString(),
                                    mimeType = MimeMap.Attributes[1].Value.ToString(),
                                    Status = "Exists"
                                });
                            }
                        }
                        else if (!lstMimeDetails.Any(ti => ti.fileExtension == MimeMap.Attributes[0].Value.ToString()))
                        {
                            lstMimeDetails.Add(new MimeDetail()
                            {
                                fileExtension = MimeMap.Attributes[0].Value.ToString(),
                                mimeType = MimeMap.Attributes[1].Value.ToString(),
                                Status = "Exists"
                            });
                        }
                    }
                }

               
                // Counts the required rows (the first mimeList.Length) whose extension is configured
                // on the site. Example: MimeList requires .a, .b and .c, and the site stores only .a
                // locally; the rows are .a, .b and .c, cnt is 1, and mimeMismatchCount becomes 3 - 1 = 2.
                foreach (var mime in lstMimeDetails.Take(mimeList.Length))
                {
                    if (siteMimes.Any(ti => ti.fileExtension == mime.fileExtension))
                    {
                        cnt = cnt + 1;
                    }
                }
                mimeMismatchCount = mimeList.Count() - cnt;
                return lstMimeDetails;
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load MIME Type service status");
                MessageBox.Show("Error:" + ex.Message);
                return lstMimeDetails;
            }
        }
        #endregion

        #region GetVisualChild<T> Helper Method
        /// <summary>
        /// Marking the event handled cancels sorting, so the rows keep the order built by
        /// LoadMimeStatus.
        /// </summary>
        private void gridServiceStatus_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Passes the argument to MimeMapping.GetMimeMapping, which returns the MIME type
        /// registered for a file name or extension, not an extension.
        /// </summary>
        public static string FindMimeType(string fileName)
        {
            return System.Web.MimeMapping.GetMimeMapping(fileName);
        }
        /// <summary>
        /// Searches the visual tree below parent depth first and returns the first descendant of
        /// type T, or null when there is none; a match in an earlier child's subtree wins over
        /// later siblings.
        /// </summary>
        public static T GetVisualChild<T>(System.Windows.Media.Visual parent) where T : System.Windows.Media.Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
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
        /// Returns the cell at the given row and column index, or null when the row container
        /// cannot be produced. Columns follow the XAML order: 0 extension, 1 MIME type, 2 status, 3
        /// Add, 4 Remove.
        /// </summary>
        public DataGridCell GetCell(int row, int column)
        {
            DataGridRow rowContainer = GetRow(row);

            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);

                // try to get the cell but it may possibly be virtualized
                if (presenter == null)
                {
                    // now try to bring into view and retreive the cell
                    gridServiceStatus.ScrollIntoView(rowContainer, gridServiceStatus.Columns[column]);
                    presenter = GetVisualChild<DataGridCellsPresenter>(rowContainer);
                }

                // try to retrieve the cell now that it's in view
                DataGridCell cell = new DataGridCell();
                // If the presenter still cannot be found, the new cell created above is returned;
                // that cell is not part of the grid, so changes made to it are not shown.
                if (presenter != null)
                    cell = (DataGridCell)presenter.ItemContainerGenerator.ContainerFromIndex(column);

                return cell;
            }
            return null;
        }

        /// <summary>
        /// ContainerFromIndex returns null for rows whose containers have not been generated. In
        /// that case the method forces a layout pass, scrolls the item into view and asks again,
        /// and the result can still be null.
        /// </summary>
        public DataGridRow GetRow(int index)
        {
            // may be virtualized, bring into view and try again
            DataGridRow row = (DataGridRow)gridServiceStatus.ItemContainerGenerator.ContainerFromIndex(index);
            if (row == null)
            {
                // The layout pass runs first so that the generator reflects newly bound items;
                // Items[index] throws when index is out of range.
                gridServiceStatus.UpdateLayout();
                gridServiceStatus.ScrollIntoView(gridServiceStatus.Items[index]);
                row = (DataGridRow)gridServiceStatus.ItemContainerGenerator.ContainerFromIndex(index);
            }
            return row;
        }

        #endregion

        /// <summary>
        /// Handles the ADD button inside each grid row; the row's MimeDetail arrives as the
        /// button's DataContext.
        /// </summary>
        private void btnAddMime_Click_1(object sender, RoutedEventArgs e)
        {
            try
            { 
                MimeDetail objMime = (sender as Button).DataContext as MimeDetail;
                // Status is "Exists" for rows marked so by LoadMimeStatus or LoadMIMEDetail, so
                // ADD on a configured row does nothing even while its button is enabled.
                if (objMime.Status == "Exists")
                {
                    return;
                }
                string fileExtension = objMime.fileExtension.Trim();
                string mimeType = objMime.mimeType.Trim();
                
                // The mapping is written only after the user confirms; answering No leaves the
                // configuration unchanged.
                MessageBoxResult ResultBox = MessageBox.Show("Web Site will restart after adding MIME.Are you sure to add?", "MIME", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (ResultBox == MessageBoxResult.Yes)
                {
                    AddMime(fileExtension, mimeType);
                }                
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load Servicess running status: Start Service");
                MessageBox.Show("Error:" + ex.Message);
            }
        }
    

        #region Add Mime Type
        /// <summary>
        /// Appends a mimeMap element to the site's staticContent collection and persists it with
        /// CommitChanges. The grid is reloaded only after the ServerManager has been disposed.
        /// </summary>
        private void AddMime(string fileExt,string mimeType)
        {
            try
            {
                using (ServerManager serverMgr = new ServerManager())
                {
                    var site1 = serverMgr.Sites[site].Applications["/"].VirtualDirectories["/"];
                    Configuration config = serverMgr.GetWebConfiguration(site);

                    ConfigurationSection staticContentSection = config.GetSection("system.webServer/staticContent");

                    ConfigurationElementCollection staticContentCollection = staticContentSection.GetCollection();

                    ConfigurationElement addElement = staticContentCollection.CreateElement("mimeMap");

                    addElement["fileExtension"] = fileExt;
                    addElement["mimeType"] = mimeType;
                    staticContentCollection.Add(addElement);

                    serverMgr.CommitChanges();
                    // Audit failures are swallowed, so they cannot turn a committed change into an
                    // error message.
                    try
                    {
                        LORVEBEX.DataLibrary.AuditLogging.InsertLog("MIME Settings", AppSettings.LoginUserId, fileExt + " MIME added successfully.");
                    }
                    catch
                    {
                    }
                    MessageBox.Show(fileExt + " MIME added successfully.", "MIME", MessageBoxButton.OK, MessageBoxImage.Information);
                    
                }
                LoadMIMEDetail();
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("###Error:" + ex.Message, "ADD MIME");
                // When the exception message contains "duplicate", the entry is taken as already
                // present: the success message is shown, and the method returns without reloading
                // the grid.
                if (ex.Message.Contains("duplicate"))
                {
                    MessageBox.Show(fileExt + " MIME added successfully.", "MIME", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                MessageBox.Show(ex.Message, "Add MIME", MessageBoxButton.OK, MessageBoxImage.Error);
            }
          
        }
        /// <summary>
        /// Checks the free-text fields before calling AddMime. Examples: ".js" with
        /// "text/javascript" passes; "js" fails the leading-dot check, ".a.b" fails the single-dot
        /// check, "." fails the length check, and "text/" fails the check that both parts are
        /// non-empty.
        /// </summary>
        private void btnAddNewMime_Click_1(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(txtFileExt.Text))
            {
                MessageBox.Show("Please enter file extension.", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The empty case has already returned, so Substring(0, 1) always has a character to
            // take.
            if (txtFileExt.Text.Substring(0, 1) != ".")
            {
                MessageBox.Show("Please enter valid extension.", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if(txtFileExt.Text.Where(x => x == '.').Count()>1 )
            {
                MessageBox.Show("The specified extension contains the invalid character'.' .", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Because one leading dot is already required, this rejects a lone "." that has no
            // characters after it.
            if(txtFileExt.Text.Length<2)
            {
                MessageBox.Show("The specified extension contains the invalid character'.' /Invalid file extension.", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (string.IsNullOrEmpty(txtMIMEType.Text))
            {
                MessageBox.Show("Please enter MIME type.", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Exactly one '/' is required: "text/plain" passes, while "text" and "a/b/c" fail.
            if (txtMIMEType.Text.Where(x => x == '/').Count() !=1)
            {
                MessageBox.Show("The specified MIME type is invalid.It must be in the form <content_type>/<content_subtype>.", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // Rejects "/plain" and "text/", where one side of the slash is empty.
            if (txtMIMEType.Text.Split('/')[0].Length==0 || txtMIMEType.Text.Split('/')[1].Length == 0)
            {
                MessageBox.Show("The specified MIME type is invalid.It must be in the form <content_type>/<content_subtype>.", "Add MIME", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
           
            string fileName = txtFileExt.Text;
            if (!fileName.Contains('.'))
            {
                fileName = "." + fileName;
            }
            
            // Both boxes are cleared after AddMime returns, whether or not the add succeeded,
            // because AddMime reports its errors itself instead of throwing.
            AddMime(fileName, txtMIMEType.Text.Trim());
            txtFileExt.Text = string.Empty;
            txtMIMEType.Text = string.Empty;
            
        }

        /// <summary>
        /// Wired to the extension box; setting Handled to true drops the typed text, so only dots,
        /// letters and digits can be typed.
        /// </summary>
        private void txtFileExt_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[.\p{L}\p{N}]+$");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
           
        /// <summary>
        /// Wired to the MIME type box; only slashes, dots, hyphens, plus signs, letters and digits
        /// pass, so "application/vnd.ms-excel" and "image/svg+xml" can be typed there.
        /// </summary>
        private void txtFileExt_PreviewTextInput_2(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[/.+\-\p{L}\p{N}]+$");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void txtMIMEType_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[\p{L}\p{N}/.+\-]+$");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        #endregion

        private void gridServiceStatus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                MessageBox.Show((e.AddedItems[0] as MimeDetail).fileExtension);
            }
            catch
            {

            }
        }
        
        #region Button Events
        /// <summary>
        /// Removes the row's mapping by editing the site's web.config as XML instead of going
        /// through ServerManager, so only entries written in that file can be removed.
        /// </summary>
        private void btnRemoveMime_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxResult ResultBox = MessageBox.Show("Web Site will restart after removing MIME,Are you sure to delete MIME content type?", "MIME", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (ResultBox == MessageBoxResult.Yes)
                {
                    MimeDetail objMime = (sender as Button).DataContext as MimeDetail;
                    string fileExtension = objMime.fileExtension.Trim();
                    string mimeType = objMime.mimeType.Trim();
                    // The path is built from the parent of the folder that contains this assembly,
                    // then the SitePath setting, then "web.config"; SitePath is joined without a
                    // separator, so it must end with one.
                    string deletionPath = Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + "\\" + ConfigurationManager.AppSettings["SitePath"].ToString() + "web.config";
                    XDocument doc = XDocument.Load(deletionPath);
                    XmlDocument xmlDoc = new XmlDocument();
                    // Root.ToString() leaves out the XML declaration, so the file is saved back
                    // without one.
                    xmlDoc.LoadXml(doc.Root.ToString());
                    XmlNodeList staticMandatory = xmlDoc.SelectNodes(@"//configuration/system.webServer/staticContent/mimeMap");
                    bool _isDeleted = false;
                    foreach (var node in staticMandatory)
                    {
                        // A node matches when its markup contains fileExtension="ext" exactly,
                        // with double quotes and the trimmed extension; the MIME type is not
                        // compared. Each match is removed and the file is saved at once.
                        if (((System.Xml.XmlLinkedNode)node).OuterXml.Contains(@"fileExtension=" + '"' + fileExtension + '"'))
                        {
                            XmlNode par = ((System.Xml.XmlLinkedNode)node).ParentNode;
                            par.RemoveChild((System.Xml.XmlLinkedNode)node);
                            xmlDoc.Save(deletionPath);
                            _isDeleted = true;
                        }
                    }

                    // When nothing matched, no message is shown and the grid is not reloaded.
                    if (_isDeleted)
                    {
                        try
                        {
                            LORVEBEX.DataLibrary.AuditLogging.InsertLog("MIME Settings", AppSettings.LoginUserId, fileExtension + " MIME deleted successfully.");
                        }
                        catch (Exception)
                        {
                        }
                        LoadMIMEDetail();
                        MessageBox.Show("MIME deleted successfully.", "MIME", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("###Error:" + ex.Message, "ADD MIME");
                MessageBox.Show(ex.Message, "MIME", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The first load happens once the grid has finished loading, so its rows can be realized
        /// for the cell lookups in LoadMIMEDetail; the border is then resized to frame the grid.
        /// </summary>
        private void gridServiceStatus_Loaded_1(object sender, RoutedEventArgs e)
        {
            LoadMIMEDetail();
            brdGrid.Height = gridServiceStatus.Height + 10;
            brdGrid.Height = gridServiceStatus.Height + 10; 
        }
        /// <summary>
        /// Rebinds the grid, then styles each row through its cells, where Status, Add and Remove
        /// are columns 2, 3 and 4. A row counts as configured when its extension is in
        /// siteMimes. Exceptions are only written to the log, so the user sees no error.
        /// </summary>
        private void LoadMIMEDetail()
        {
            try
            {
                List<MimeDetail> lstMimeDetails = LoadMimeStatus();

                gridServiceStatus.ItemsSource = lstMimeDetails;

                int row = 0;
                // GetCell scrolls rows into view as needed, so walking every row moves the grid's
                // scroll position; rows whose status cell is null are skipped and keep their
                // earlier Status.
                foreach (MimeDetail dr in gridServiceStatus.Items)
                {
                    DataGridCell cell_Status = GetCell(row, 2);
                    DataGridCell cell_Add = GetCell(row, 3);
                    DataGridCell cell_Remove = GetCell(row, 4);
                    if (cell_Status != null)
                    {
                        if (siteMimes.Any(ti => ti.fileExtension == dr.fileExtension))
                        {
                            cell_Status.Content = "Exists";
                            cell_Add.IsEnabled = false;
                            cell_Remove.IsEnabled = true;
                            // Writing Status on the item is what later makes btnAddMime_Click_1
                            // ignore this row.
                            dr.Status = "Exists";
                            cell_Status.Foreground = (SolidColorBrush)brushConverter.ConvertFromString("Green");
                            cell_Add.Background = (SolidColorBrush)brushConverter.ConvertFromString("#D8D8D8");
                        }
                        else
                        {
                            cell_Add.IsEnabled = true;
                            cell_Remove.IsEnabled = false;
                            var converter = new System.Windows.Media.BrushConverter();
                            cell_Remove.Background = (SolidColorBrush)converter.ConvertFromString("#D8D8D8");
                            cell_Status.Content = "Not Exists";
                            dr.Status = "Not Exists";
                            cell_Status.Foreground = (SolidColorBrush)converter.ConvertFromString("Red");
                        }
                    }
                    row++;
                }

                gridServiceStatus.ItemsSource = lstMimeDetails;


            }
            catch (Exception ex)
            {
                Common.Log.WriteLog("###Error:" + ex.Message, "MIME");
                
            }
        }
       
        #endregion


    }
    /// <summary>
    /// One grid row: an extension, its MIME type, and a status that is empty, "Exists" or "Not
    /// Exists".
    /// </summary>
    public class MimeDetail
    {
        public string fileExtension { get; set; }
        public string mimeType { get; set; }
        public string Status { get; set; }
    }
}
