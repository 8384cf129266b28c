/*
 * Hosts an empty certificate-signing page; the constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVEBEX.Application.User_Control
{
    /// <summary>
    /// Interaction logic for UC_CASign.xaml
    /// </summary>
    public partial class UC_CASign : UserControl
    {
        public UC_CASign()
        {
            InitializeComponent();
          
        }
    }
}
