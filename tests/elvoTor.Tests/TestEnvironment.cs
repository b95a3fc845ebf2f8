namespace elvoTor.Tests;

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using elvoTor.Constants;
using Prism.Events;

/// <summary>
/// Sets GlobalVars the way Bootstrapper.initEnvironment does, with a ConsoleLogger, since the
/// program's FileLoggerAndList shows message boxes; no board is named.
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
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        Environment.SetEnvironmentVariable("TCBADEV_BOARD", null);
    }

    /// <summary>
    /// Writes a board file of the sample board.txt with these lines before it, which win over the
    /// sample's own, and points the BIOS API stand-in at it.
    /// </summary>
    protected static void UseBoard(params string[] overrides)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, overrides.Concat(File.ReadAllLines("board.txt")));
        Environment.SetEnvironmentVariable("TCBADEV_BOARD", path);
    }

    /// <summary>
    /// Lets the dispatcher run the program's timers for a while.
    /// </summary>
    protected static void RunTimers(int milliseconds)
    {
        var frame = new DispatcherFrame();
        var stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
        stop.Tick += (s, e) => { stop.Stop(); frame.Continue = false; };
        stop.Start();
        Dispatcher.PushFrame(frame);
    }
}
