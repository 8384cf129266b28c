/*
 * Checks whether each configured port answers on the local machine's address and shows the result
 * in a read-only grid. LodaServiceStatus reads the port list from configuration, asks
 * SiteConfig.IsPortOpen about each port, sorts the list by port and binds it. It then walks the
 * rows by index and colours each status cell, using GetCell, GetRow and GetVisualChild to reach
 * the cells. That walk needs the grid order to match the bound list, so header sorting is
 * cancelled. The page must sit in an AppSettings window for Next and Back to work.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SetupTool
{
    public partial class UC_CheckPortOpen : UserControl
    {
        #region Constructor

        public UC_CheckPortOpen()
        {
            InitializeComponent();
            // The label is also the source of the address for every port check, because
            // LodaServiceStatus reads it back from lblIPAdd.Content.
            lblIPAdd.Content = SiteConfig.GetLocalIPAddress();
            LodaServiceStatus();
            try
            {
                LORVEBEX.DataLibrary.AuditLogging.InsertLog("Change Certificate", AppSettings.LoginUserId, "Change Certificate Page Loaded");
            }
            catch (Exception ex)
            {
                Log.WriteLog(ex.ToString(), "Change Certificate");
            }

        }

        #endregion Constructor
        #region Events
        private void btnRefresh_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            LodaServiceStatus();
        }
        #endregion Events
        #region Functions

        public void LodaServiceStatus()
        {
            try
            {     

                List<ServicePort> lstportDT = new List<ServicePort>(); 

                // Expects a comma-separated list such as "443,80". A missing key makes ToString
                // throw and a non-numeric entry makes Convert.ToInt32 throw; either one sends the
                // whole load to the catch below and nothing is rebound.
                string strPorts = System.Configuration.ConfigurationManager.AppSettings["PORTNumbers"].ToString();
                foreach (string strport in strPorts.Split(','))
                {
                    int getPort = Convert.ToInt32(strport);
                    lstportDT.Add(new ServicePort { PortNumber = getPort, ServiceStatus =Common.SiteConfig.IsPortOpen(lblIPAdd.Content.ToString(),getPort) });
                 
                }

                // With "443,80" the grid shows 80 and then 443, and the colouring loop below
                // relies on Items having this same order.
                lstportDT = lstportDT.OrderBy(o => o.PortNumber).ToList();


                gridServiceStatus.ItemsSource = lstportDT;
                 
                var bc = new BrushConverter();                 
                var rIterator = 0;
                // Cells exist only after their rows are generated, so GetCell may force layout or
                // scrolling. A null cell is skipped and keeps its default colour.
                foreach (ServicePort item in gridServiceStatus.Items)
                {
                    DataGridCell cell = GetCell(rIterator, 1);
                    if (cell != null)
                    {
                        // Only the exact string "Closed" turns red, and any other value IsPortOpen
                        // returns is shown green.
                        if (item.ServiceStatus == "Closed") 
                            cell.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Red");
                        else
                            cell.Foreground = (System.Windows.Media.SolidColorBrush)bc.ConvertFromString("Green");

                    }
                    rIterator++;
                }
            }
            catch (Exception ex)
            {
                Common.Log.WriteLog(ex.ToString(), "Load Port Status");
                System.Windows.MessageBox.Show("Error:" + ex.Message);               
            }
        }

        #endregion Functions
        #region Button Events
        private void btnNext_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // The cast throws if the control is hosted in any window other than AppSettings, and
            // the exception is not caught here.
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



        private void gridServiceStatus_LoadingRow(object sender, System.Windows.Controls.DataGridRowEventArgs e)
        {
            DataGridCell cell = GetCell(e.Row.GetIndex(), 1);
            if (cell != null)
            {
                ServicePort service = (ServicePort)e.Row.Item;
                if (service.ServiceStatus == "Closed")
                {
                    var bc = new BrushConverter();
                    cell.Foreground = (SolidColorBrush)bc.ConvertFromString("Red");
                }
            }
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first descendant of type T, or null
        /// when there is none.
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
        /// Returns null only when no row container can be produced. If the cells presenter is still
        /// missing after scrolling, it returns a new DataGridCell that is not in the grid, and
        /// ContainerFromIndex may also give null.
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
        /// Virtualized or not-yet-laid-out rows have no container, so on a miss this forces layout,
        /// scrolls the item into view and asks again. The result can still be null, and an index
        /// outside Items throws.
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
        /// Runs the load again once the grid is in the visual tree, when row containers can be
        /// generated for colouring.
        /// </summary>
        private void gridServiceStatus_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LodaServiceStatus();
        }

        /// <summary>
        /// Cancels column sorting so that row indexes keep matching the sorted list the colouring
        /// loop walks.
        /// </summary>
        private void gridServiceStatus_Sorting_1(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
        }

        private void btnLoad_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            LodaServiceStatus();
        }

        private void gridServiceStatus_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }
    }

    /// <summary>
    /// One grid row, holding the port and the status string IsPortOpen returned for it.
    /// </summary>
    public class ServicePort
    {
        public int PortNumber { get; set; }
        public string ServiceStatus { get; set; }
    }
}
