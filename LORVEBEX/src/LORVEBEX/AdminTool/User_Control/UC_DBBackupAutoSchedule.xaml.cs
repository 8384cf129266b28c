/*
 * Code-behind for a user control with no logic: the constructor only loads its XAML, which holds
 * an empty grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVEBEX.AdminTool.User_Control
{
    /// <summary>
    /// Interaction logic for UC_DBBackupAutoSchedule.xaml
    /// </summary>
    public partial class UC_DBBackupAutoSchedule : UserControl
    {
        public UC_DBBackupAutoSchedule()
        {
            InitializeComponent();
        }
    }
}
