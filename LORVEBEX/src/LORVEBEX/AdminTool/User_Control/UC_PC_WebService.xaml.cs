/*
 * Declares an empty control; its constructor only loads the XAML, which holds a blank grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_PC_WebService.xaml
    /// </summary>
    public partial class UC_PC_WebService : UserControl
    {
        public UC_PC_WebService()
        {
            InitializeComponent();
        }
    }
}
