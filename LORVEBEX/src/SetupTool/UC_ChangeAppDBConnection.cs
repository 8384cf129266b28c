/*
 * Panel 1, "Database Connection Settings". The SqlTunner window does this job (it changes the SQL
 * login of the whole installation), so the panel shows that window's content. The window itself is
 * never shown; its close hook, which relaunches the tool, is taken off so it cannot fire on shutdown.
 */
using System.Windows.Controls;
using LORVEBEX.AdminTool;

namespace SetupTool
{
    public class UC_ChangeAppDBConnection : ContentControl
    {
        public UC_ChangeAppDBConnection()
        {
            SqlTunner tunner = new SqlTunner();
            tunner.Closing -= tunner.OnWindowClosing;
            object content = tunner.Content;
            tunner.Content = null;
            Content = content;
        }
    }
}
