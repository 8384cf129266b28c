/*
 * Code-behind for the configuration screen, which only builds the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using DataAccessLayer;
using WPFPieChart;
using System.Windows.Threading;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_Configuration.xaml
    /// </summary>
    public partial class UC_Configuration : System.Windows.Controls.UserControl
    {
        public UC_Configuration()
        {
            InitializeComponent();
        }
    }
}
