namespace elvoTor.Tests;

using elvoTor.Constants;
using Prism.Events;

/// <summary>
/// Sets GlobalVars the way Bootstrapper.initEnvironment does, with a ConsoleLogger, since the
/// program's FileLoggerAndList shows message boxes.
/// </summary>
public abstract class TestEnvironment
{
    protected TestEnvironment()
    {
        GlobalVars.DsDataForRecord = new();
        GlobalVars.EventAggregator = new EventAggregator();
        GlobalVars.Log = new();
        GlobalVars.TemperatureUnit = "°C";
        Logger.SetLogger(new ConsoleLogger());
    }
}
