/*
 * The popup AppSettings.LoadAlerts raises for alerts: a small topmost window, placed by the caller
 * through Top and Left, listing each notification added; it shows itself with the first one.
 */
using System.Windows;

namespace LORVEBEX.AdminTool.Notification
{
    public partial class GrowlNotifiactions : Window
    {
        public GrowlNotifiactions()
        {
            InitializeComponent();
        }

        public void AddNotification(SetupToolNotification.Notification notification)
        {
            lstNotifications.Items.Add(notification);
            Show();
        }
    }
}
