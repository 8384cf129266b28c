/*
 * Fixed-size, centred window that only hosts a progress bar named progressBar1, with no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORVEBEX.Application
{
    /// <summary>
    /// Interaction logic for Show.xaml
    /// </summary>
    public partial class Show : Window
    {
        public Show()
        {
             InitializeComponent();
           
        }


    }
}
