/*
 * Creates the application, keeps a static reference to it and, at startup, hands control to the
 * bootstrapper, which builds and shows the main window.
 */
namespace elvoTor;

using System;
using System.Diagnostics;
using System.Windows;

public partial class App : Application
{
    public static App Instance;
    public static String Directory;

    public App()
    {
        Instance = this;

        // Unhandled exceptions on the UI thread are written to debug output and marked handled, so
        // the application keeps running instead of closing.
        DispatcherUnhandledException += Application_UnhandledException;

    }

    private void Application_UnhandledException(object msg, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
        // Debug-Nachricht
        Debug.WriteLine($"Unhandled Exception: {e.Exception.Message}");
        Debug.WriteLine($"Stack Trace: {e.Exception.StackTrace}");

        // Markiere als behandelt, um Absturz zu verhindern
        e.Handled = true;
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        var bootstrapper = new Bootstrapper();
        bootstrapper.Run();
    }
}
