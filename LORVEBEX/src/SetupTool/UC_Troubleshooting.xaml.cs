/*
 * Panel 17, "Troubleshooting": AppSettings puts the text LoadAlerts built into txtDescription.
 */
using System.Windows.Controls;

namespace SetupTool
{
    public partial class UC_Troubleshooting : UserControl
    {
        public UC_Troubleshooting()
        {
            InitializeComponent();
        }
    }
}
