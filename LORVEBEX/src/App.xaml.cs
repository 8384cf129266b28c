/*
 * The WPF application. It starts at SetupTool.Login (StartupUri in App.xaml). It sits in the
 * global namespace so that App.Current resolves both from SetupTool and from LORVEBEX.Application.*.
 */
using System.Windows;

public partial class App : Application
{
}
