/*
 * Builds the window's XAML content and sets a new MainWindowVM as its data context. Any failure is
 * shown in a message box, so the bootstrapper still receives a window.
 */
namespace elvoTor;

using System;
using System.Windows;
using elvoTor.ViewModels;
using MahApps.Metro.Controls;

public partial class MainWindow : MetroWindow
{
    public MainWindow()
    {

        try
        {
            InitializeComponent();

            var vmMainWindow = new MainWindowVM();
            DataContext = vmMainWindow;
        }
        catch (Exception ex)
        {
            _ = MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString());
        }
    }
}
