/*
 * Starts the Prism/Unity application, whose Run calls ConfigureContainer, then CreateShell, then
 * InitializeShell. ConfigureContainer fills GlobalVars with the record DataSet, the singleton
 * event aggregator and the log list, and subscribes to the shutdown event. All of this happens
 * before MainWindow is resolved, so the window and its view model can already use these values.
 * InitializeShell applies the theme and shows the window.
 */
namespace elvoTor;

using System;
using System.Windows;
using static elvoTor.Events.Events.BootstrapperEvents;
using MahApps.Metro;
using Unity;
using Prism.Events;
using Prism.Unity;

internal class Bootstrapper : UnityBootstrapper
{
    #region Fields (1)

    private IUnityContainer container;

    #endregion Fields

    #region Constructors (1)

    public Bootstrapper()
    {
    }

    #endregion Constructors

    #region Methods (4)
    protected override void InitializeShell()
    {
        // Theme
        ThemeManager.AddAccent("PrivalixAccent", new Uri("pack://application:,,,/Styles/ProgramStyles/PrivalixRed.xaml"));
        // Registers a custom accent from a resource dictionary and applies it with the light base
        // theme before the window is shown.
        ThemeManager.ChangeAppStyle(Application.Current, ThemeManager.GetAccent("PrivalixAccent"), ThemeManager.GetAppTheme("BaseLight"));

        base.InitializeShell();

        Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;

        // Show the shell window
        Application.Current.MainWindow = (Window)Shell;
        Application.Current.MainWindow.Show();
    }

    protected override void ConfigureContainer()
    {
        base.ConfigureContainer();

        container = Container;


        // The true argument registers the aggregator as a singleton, so every resolve returns the
        // same instance that is stored in GlobalVars.
        RegisterTypeIfMissing(typeof(IEventAggregator), typeof(EventAggregator), true);

        initEnvironment();
        initEvents();
    }


    private void initEnvironment()
    {
        Constants.GlobalVars.DsDataForRecord = new();
        Constants.GlobalVars.EventAggregator = container.Resolve<IEventAggregator>();

        Constants.GlobalVars.Log = new();
    }

    private void initEvents()
    {
        // Exit; kept alive, since nothing else holds the bootstrapper after startup.
        Constants.GlobalVars.EventAggregator.GetEvent<ShutdownApplicationEvent>().Subscribe(shutdownApplication, ThreadOption.UIThread, true);
    }

    protected override DependencyObject CreateShell()
    {
        return Container.Resolve<MainWindow>();
    }





    private void shutdownApplication()
    {
        // Ends the process at once with exit code 0.
        Environment.Exit(0);
    }

    #endregion Methods
}
