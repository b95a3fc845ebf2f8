namespace elvoTor.Views;

using System.Windows;

/// <summary>
/// Lists the log entries of this run; opened from the menu File → Log.
/// </summary>
public partial class LogWindow : Window
{
    public LogWindow()
    {
        InitializeComponent();
    }
}
