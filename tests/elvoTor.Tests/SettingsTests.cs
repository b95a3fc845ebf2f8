/*
 * Drives SettingsVM through its TimeChangeClick command and its unit index, and drives CsvExport
 * through one short recording. Each test checks both the view model's own values and what reaches
 * GlobalVars, where the recording reads its interval, unit, path and file name. RecordingTests
 * builds the board and monitor view models first, so their tables are in
 * GlobalVars.DsDataForRecord when the backup is written. It then reads that file back to check its
 * sections.
 */
namespace elvoTor.Tests;

using System;
using System.IO;
using System.Linq;
using System.Text;
using elvoTor.Constants;
using elvoTor.ViewModels;
using Xunit;

public class SettingsTests : TestEnvironment
{
    [Fact]
    public void IntervalButtonsAndUnitReachTheRecording()
    {
        var settings = new SettingsVM();

        settings.TimeChangeClick.Execute("plus");
        settings.TimeChangeClick.Execute("PLUS");
        settings.TimeChangeClick.Execute("minus");
        settings.CmbTimeUnitSelectedIndex = 0;

        // The three clicks must leave the interval at 6, in the view model and in
        // GlobalVars.TimeValue alike.
        Assert.Equal(6, settings.TxbTimeValue);
        Assert.Equal(6, GlobalVars.TimeValue);
        Assert.Equal("Seconds", GlobalVars.TimeUnit);
        Assert.Equal("elvoTor", GlobalVars.RecordFileName);
    }

    [Fact]
    public void IntervalsStayWithinOneToFiftyNine()
    {
        var settings = new SettingsVM();

        // Ten steps down from the starting value stop at the lower bound of 1 for both intervals.
        for (int i = 0; i < 10; i++)
        {
            settings.TimeChangeClick.Execute("minus");
            settings.TimeChangeClick.Execute("backupminus");
        }
        Assert.Equal(1, settings.TxbTimeValue);
        Assert.Equal(1, settings.TxbBackupTimeValue);

        // Seventy steps up stop at the upper bound of 59.
        for (int i = 0; i < 70; i++)
        {
            settings.TimeChangeClick.Execute("plus");
            settings.TimeChangeClick.Execute("backupplus");
        }
        Assert.Equal(59, settings.TxbTimeValue);
        Assert.Equal(59, settings.TxbBackupTimeValue);
        Assert.Equal(59, GlobalVars.TimeValue);

        // An unknown command name leaves the value as it was.
        settings.TimeChangeClick.Execute("sideways");
        Assert.Equal(59, settings.TxbTimeValue);
    }

    [Fact]
    public void OnlyTheTwoListedUnitIndexesChangeTheUnit()
    {
        var settings = new SettingsVM();
        Assert.Equal("Minutes", GlobalVars.TimeUnit);

        settings.CmbTimeUnitSelectedIndex = 0;
        // Index 2 is not one of the two listed units, so the unit stays Seconds.
        settings.CmbTimeUnitSelectedIndex = 2;
        Assert.Equal("Seconds", GlobalVars.TimeUnit);

        settings.CmbTimeUnitSelectedIndex = 1;
        Assert.Equal("Minutes", GlobalVars.TimeUnit);
    }
}

public class RecordingTests : TestEnvironment
{
    [Fact]
    public void BackupHoldsBoardInformationAndSensorRows()
    {
        UseBoard();
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        string name = Guid.NewGuid().ToString("N");
        // Both view models are created before the export, so the BoardInfo and HardwareMonitor
        // tables are already in the DataSet it writes.
        var board = new BoardInfoVM();
        var monitor = new HardwareMonitorVM();
        var export = new CsvExport();
        // The records folder does not exist yet. The file search below covers all subfolders of
        // the temporary folder.
        GlobalVars.RecordPath = Path.Combine(folder, "records");
        GlobalVars.RecordFileName = name;
        GlobalVars.TimeValue = 5;
        GlobalVars.TimeUnit = "Seconds";

        monitor.MonitoringOnOff.Execute(true);
        // Lets the monitor's timer fill in the sensor values before a row is recorded.
        RunTimers(700);
        export.Init();
        Assert.True(export.Start());
        export.RecordOneRow();
        // Writes the backup file that is read below.
        export.FlushOnTime();
        monitor.MonitoringOnOff.Execute(false);

        // Outside Windows the backslash the program puts before the file name stays in the name.
        string file = Directory.GetFiles(folder, "*" + name + "_elvoTorBackup_*.CSV", SearchOption.AllDirectories).Single();
        // The backup is UTF-16 text, so it is read with Encoding.Unicode.
        string[] lines = File.ReadAllLines(file, Encoding.Unicode);
        Assert.Equal(new[] { "sep=;", "Temperature Unit;°C", "Recording Interval;5;Seconds", "", "Board Information" }, lines.Take(5));
        Assert.StartsWith("BootCycles;NoOfTests;OperatingTime;ProductionDate;TestNumber;Bios;", lines[5]);
        Assert.StartsWith("300;5;1234min;07/21;100630;1.0A;", lines[6]);
        // Sections are found by their title line. One line below the title is the Location header,
        // and three lines below are the recorded values.
        int sensors = Array.IndexOf(lines, "Mainboard Sensors");
        Assert.Equal("Location;;PROCESSOR;PROCESSOR;PROCESSOR;PROCESSOR;BANK 1;BANK 2;BANK 3;BANK 4;PROCESSOR;MOTHERBOARD;POWER_SUPPLY;CHASSIS", lines[sensors + 1]);
        Assert.EndsWith(";32;26;False;unknown;unknown;unknown;unknown;45 °C;12.05;1.50 A;2400 RPM", lines[sensors + 3]);
        // Removes the temporary folder and everything written in it. This line is reached only
        // when every assertion passed.
        Directory.Delete(folder, true);
    }
}
