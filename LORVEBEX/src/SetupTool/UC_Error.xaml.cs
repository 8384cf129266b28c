/*
 * Hosts an error view that the constructor loads from its markup with no further logic.
 */
using System.Windows.Controls;

namespace SetupTool
{
    /// <summary>
    /// Interaction logic for UC_Error.xaml
    /// </summary>
    public partial class UC_Error : System.Windows.Controls.UserControl
    {
        public UC_Error()
        {
            InitializeComponent();
        }
    }
}
