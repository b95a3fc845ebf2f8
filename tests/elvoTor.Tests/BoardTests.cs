/*
 * Checks what BoardInfoVM, HardwareMonitorVM and the BiosAPI classes make of a simulated board.
 * Each test class derives from TestEnvironment, whose constructor resets GlobalVars and clears the
 * board variable, and xUnit builds a new instance for every test, so no test sees another test's
 * tables or subscribers. UseBoard writes the sample board file with any override lines placed
 * ahead of it, and RunTimers pumps the dispatcher so the monitor's timer can tick. Results are
 * read back from the DataTables the view models expose and from events published on
 * GlobalVars.EventAggregator.
 */
namespace elvoTor.Tests;

using System;
using System.Data;
using System.Linq;
using elvoTor.Constants;
using elvoTor.Models;
using elvoTor.ViewModels;
using Xunit;
using static elvoTor.Events.Events;

public class BoardInfoTests : TestEnvironment
{
    [Fact]
    public void BoardInformationShowsWhatTheRegistersSay()
    {
        // No overrides are given, so the sample board file is used as it stands, and every
        // expected value below comes from it.
        UseBoard();

        var board = new BoardInfoVM();

        // The table has a single row, and every column, numbers included, holds text, so each
        // value is compared as a string.
        DataRow row = board.DtBoardInfo.Rows[0];
        Assert.Equal("12345678", row["Serial"]);
        Assert.Equal("PIC24EP256GP204", row["PowerControllerID"]);
        Assert.Equal("300", row["BootCycles"]);
        Assert.Equal("5", row["NoOfTests"]);
        Assert.Equal("1234min", row["OperatingTime"]);
        Assert.Equal("07/21", row["ProductionDate"]);
        Assert.Equal("100630", row["TestNumber"]);
        Assert.Equal("1.0A", row["Bios"]);
        Assert.Equal("2.1.0", row["HardwareRevision"]);
        Assert.Equal("CB0063-1001", row["BoardType"]);
        Assert.Equal("CB0063", row["Platform"]);
        Assert.Equal("12", row["InputMinVoltage"]);
        Assert.Equal("24.5", row["InputMaxVoltage"]);
        Assert.Equal("-10", row["BoardMinTemperature"]);
        Assert.Equal("85", row["BoardMaxTemperature"]);
        Assert.Equal("2.3.200 (64bit)", row["BiosAPIRevision"]);
        Assert.Equal("2.1.5", row["PWRCTRLBootloaderRevision"]);
        Assert.Equal("1.2.30", row["PWRCTRLFirmawareRevision"]);
        Assert.Equal("Firmware", row["PWRCTRLPosition"]);
        // This is Same, not Equal, because the constructor adds its own table instance to the
        // shared DataSet under the name BoardInfo.
        Assert.Same(board.DtBoardInfo, GlobalVars.DsDataForRecord.Tables["BoardInfo"]);
        Assert.Equal(GlobalVars.NoNameBoardImage, board.BoardImage);
    }

    [Fact]
    public void InTheBootloaderOnlyTheBoardAndRevisionsAreRead()
    {
        // Both override lines come ahead of the sample's own lines and win over them. Judging by
        // the assertions, they leave the power controller in its bootloader.
        UseBoard("0x004000 0x009 FF", "0x000000 0x003 00");

        DataRow row = new BoardInfoVM().DtBoardInfo.Rows[0];

        Assert.Equal("Bootloader", row["PWRCTRLPosition"]);
        foreach (string column in new[] { "Serial", "PowerControllerID", "BootCycles", "NoOfTests", "OperatingTime", "ProductionDate", "TestNumber", "HardwareRevision", "InputMinVoltage", "BoardMaxTemperature" })
        {
            // Fields that are not read are empty strings, not DBNull.
            Assert.Equal("", row[column]);
        }
        Assert.Equal("CB0063", row["BoardType"]);
        Assert.Equal("2.3.200 (32bit)", row["BiosAPIRevision"]);
        Assert.Equal("1.2.30", row["PWRCTRLFirmawareRevision"]);
    }

    [Fact]
    public void BoardTypeIsRemappedByTestNumberOnlyOnCx00AndCb00Boards()
    {
        // Three boards are built in turn, and only the first is expected to be remapped to a full
        // board type.
        UseBoard("0x000000 0x002 4358303032300000 01 01 00 00", "0x004000 0x00C 31303036333100");
        Assert.Equal("CB0063-1001", new BoardInfoVM().DtBoardInfo.Rows[0]["BoardType"]);

        // A fresh DataSet is needed before each further BoardInfoVM. Each one adds a table named
        // BoardInfo, and DataTableCollection.Add throws DuplicateNameException for a second table
        // with that name.
        GlobalVars.DsDataForRecord = new();
        UseBoard("0x000000 0x002 4336303330000000 01 01 00 00");
        // A board outside the two families keeps its own type.
        Assert.Equal("C6030", new BoardInfoVM().DtBoardInfo.Rows[0]["BoardType"]);

        GlobalVars.DsDataForRecord = new();
        UseBoard("0x004000 0x00C 39393939393900");
        // With only this override, the platform keeps its bare name, so this test number has no
        // mapping.
        Assert.Equal("CB0063", new BoardInfoVM().DtBoardInfo.Rows[0]["BoardType"]);
    }

    [Fact]
    public void BootloaderZeroNamesTheControllerByItsDeviceId()
    {
        UseBoard("0x004000 0x000 00 01 05", "0x004000 0x002 80");

        Assert.Equal("PIC18F44K20", new BoardInfoVM().DtBoardInfo.Rows[0]["PowerControllerID"]);
    }

    [Fact]
    public void NoBoardLeavesTheRowEmpty()
    {
        // UseBoard is not called, so the board variable stays cleared and there is no board file.
        // The view model must still expose its one row.
        var board = new BoardInfoVM();

        DataRow row = board.DtBoardInfo.Rows[0];
        // Nr and the NIC columns are left out, so only the board columns have to be empty.
        foreach (DataColumn column in board.DtBoardInfo.Columns.Cast<DataColumn>().Where(c => !c.ColumnName.StartsWith("NIC") && c.ColumnName != "Nr"))
        {
            Assert.Equal("", row[column]);
        }
        Assert.Equal(GlobalVars.NoNameBoardImage, board.BoardImage);
    }
}

/// <summary>
/// Every test here starts with a subscriber to HardwareSensorsMonitoringOnOff, made in the
/// constructor before the view model exists.
/// </summary>
public class HardwareMonitorTests : TestEnvironment
{
    /// <summary>
    /// Holds each published Msg1, in order of arrival.
    /// </summary>
    private readonly System.Collections.Generic.List<bool> published = new();

    public HardwareMonitorTests()
    {
        // The lambda's target is this test object, which the stub holds only weakly. It stays
        // reachable while its test runs.
        GlobalVars.EventAggregator.GetEvent<CsvExportEvents.HardwareSensorsMonitoringOnOff>().Subscribe(m => published.Add(m.Msg1), Prism.Events.ThreadOption.UIThread);
    }

    private static string[] Row(DataTable table, int index)
    {
        return new[] { table.Rows[index]["Sensor"].ToString(), table.Rows[index]["Location"].ToString(), table.Rows[index]["Value"].ToString() };
    }

    [Fact]
    public void MonitoringShowsTheSensorsAndTheCpu()
    {
        UseBoard();
        var monitor = new HardwareMonitorVM();
        // The toggle is set first, as a bound toggle would be before its command runs.
        monitor.IsSliderChecked = true;

        monitor.MonitoringOnOff.Execute(true);
        // Pumps the dispatcher for 1300 ms so the monitor's timer can fill the table.
        RunTimers(1300);

        DataTable table = monitor.DtHWSensors;
        Assert.Equal(new[] { true }, published);
        // There are three groups of four rows: rows 0 to 3 hold processor values, rows 4 to 7 the
        // memory banks and rows 8 to 11 the board sensors. The Location line of the recording test
        // shows the same layout.
        Assert.Equal(4 + 4 + 4, table.Rows.Count);
        Assert.Same(table, GlobalVars.DsDataForRecord.Tables["HardwareMonitor"]);
        Assert.Equal(new[] { "CPU Ratio max", "PROCESSOR", "32" }, Row(table, 1));
        Assert.Equal(new[] { "CPU Ratio now", "PROCESSOR", "26" }, Row(table, 2));
        Assert.Equal(new[] { "CPU Throttling", "PROCESSOR", "False" }, Row(table, 3));
        Assert.Equal("Ram Type", table.Rows[4]["Sensor"]);
        Assert.Equal(new[] { "CPU", "PROCESSOR", "45 °C" }, Row(table, 8));
        Assert.Equal(new[] { "12V", "MOTHERBOARD", "12.05" }, Row(table, 9));
        Assert.Equal(new[] { "Input", "POWER_SUPPLY", "1.50 A" }, Row(table, 10));
        Assert.Equal(new[] { "Fan 1", "CHASSIS", "2400 RPM" }, Row(table, 11));

        monitor.MonitoringOnOff.Execute(false);
        // Switching off publishes false after the earlier true.
        Assert.Equal(new[] { true, false }, published);
    }

    [Fact]
    public void FahrenheitUnitConvertsTemperatures()
    {
        UseBoard();
        // The unit is set before the view model is made. The CPU reading of 45 °C becomes 45 × 9 /
        // 5 + 32 = 113 °F.
        GlobalVars.TemperatureUnit = "°F";
        var monitor = new HardwareMonitorVM();

        monitor.MonitoringOnOff.Execute(true);
        RunTimers(700);
        monitor.MonitoringOnOff.Execute(false);

        Assert.Equal("113 °F", monitor.DtHWSensors.Rows[8]["Value"]);
    }

    [Fact]
    public void WithoutSensorsTheSwitchGoesBackOff()
    {
        // By the assertions below, this override leaves the board without sensors.
        UseBoard("0x002000 0x000 00000000");
        var monitor = new HardwareMonitorVM();
        monitor.IsSliderChecked = true;

        monitor.MonitoringOnOff.Execute(true);

        // The toggle is pushed back off, nothing is published and the table stays empty.
        Assert.False(monitor.IsSliderChecked);
        Assert.Empty(published);
        Assert.Equal(0, monitor.DtHWSensors.Rows.Count);
    }
}

public class BiosApiTests : TestEnvironment
{
    [Fact]
    public void SensorStatusIsTheWordAfterTheValue()
    {
        UseBoard("0x002000 0x001 01000000 02000000 2D000100 00000000 0000000000000000 0000000000000000 0000000000000000 00000000 435055000000000000000000");

        BiosAPI.HardwareSensors.SensorInfo sensor = new BiosAPI.HardwareSensors().getSensor(1);

        Assert.Equal(45, sensor.readVal.value);
        Assert.Equal(1, sensor.readVal.status);
    }

    [Fact]
    public void SmBusReadTakesARequestMadeWithDataOfItsLength()
    {
        UseBoard("0x00F000 0x000 1234");

        byte[] reply = new BiosAPI.SMBusGroup().Read(new BiosAPI.SMBusGroup.RequestHeader(0x10, 0x01, true, 2));

        // Only the first two bytes are compared, because the reply can be longer than the
        // requested data.
        Assert.Equal(new byte[] { 0x12, 0x34 }, reply.Take(2));
    }
}
