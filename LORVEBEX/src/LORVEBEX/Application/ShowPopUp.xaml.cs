/*
 * Defines a WPF window whose constructor loads its XAML content and then sets it Collapsed, so it
 * starts out hidden.
 */
using System.Windows;

namespace LORVEBEX.Application
{
    /// <summary>
    /// Interaction logic for ShowProgress.xaml
    /// </summary>
    public partial class ShowProgress : Window
    {
        public static int shq;
        public ShowProgress()
        {
            InitializeComponent();
            this.Visibility = System.Windows.Visibility.Collapsed;  
        }
        internal void StatusShow(string status)
        {
        }
    }
}
