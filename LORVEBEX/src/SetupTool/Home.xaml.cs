/*
 * The home view AppSettings.SwitchNextMenu shows after the last panel: the tool's name.
 */
using System;
using System.Configuration;
using System.Windows.Controls;

namespace SetupTool
{
    public partial class Home : UserControl
    {
        public Home()
        {
            InitializeComponent();
            lblToolName.Content = Convert.ToString(ConfigurationManager.AppSettings["TooName"]);
        }
    }
}
