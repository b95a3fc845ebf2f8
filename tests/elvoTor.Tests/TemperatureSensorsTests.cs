/*
 * Tests how CA1900_0060 turns adapter replies into readings and errors with no serial port
 * present, by handing it reply byte arrays directly. Also tests how Dallas18B25 and
 * TemperatureSensorsVM behave when no adapter is found. The firmware number learned from an info
 * reply decides the layout of temperature records. Most tests therefore build their adapter
 * through the Adapter helper, which first feeds an info reply and one temperature reply. Errors
 * are read back from Error and ErrorText rather than caught as exceptions.
 */
namespace elvoTor.Tests;

using System;
using System.Collections.Generic;
using System.Reflection;
using elvoTor.Constants;
using elvoTor.Models.TemperatureSensors;
using elvoTor.ViewModels;
using Xunit;
using static elvoTor.Events.Events;

public class TemperatureSensorsTests : TestEnvironment
{
    /// <summary>
    /// Every reply below carries this value at index 1. The one info reply with another value there
    /// is rejected as a broken message.
    /// </summary>
    private const byte Master = 234;
    /// <summary>
    /// Each reading record ends with the platform's newline, so the expected strings are built with
    /// it.
    /// </summary>
    private static readonly string NL = Environment.NewLine;

    /// <summary>
    /// An adapter on a port that doesn't exist, told its firmware by an info reply and given the
    /// first temperature reply that the constructor takes on a real port.
    /// </summary>
    private static CA1900_0060 Adapter(byte firmware)
    {
        // The port path does not exist, so the constructor records an error instead of throwing.
        var adapter = new CA1900_0060("/dev/elvoTor-no-such-port");
        adapter.ExtractInfo(new byte[] { 9, Master, 73, 73, 0, firmware, 0x0A, 0x1B, 0x2C, 0 });
        adapter.ExtractTemperature(new byte[] { 9, Master, 84, 84, 0, 1, 0, 0x10, 0x91, 0x01 });
        return adapter;
    }

    [Fact]
    public void MissingPortReportsTheErrorWithoutThrowing()
    {
        var adapter = new CA1900_0060("/dev/elvoTor-no-such-port");

        Assert.True(adapter.Error);
        Assert.NotEqual("", adapter.ErrorText);
    }

    [Fact]
    public void InfoReplyGivesFirmwareAndSerial()
    {
        var adapter = new CA1900_0060("/dev/elvoTor-no-such-port");

        string info = adapter.ExtractInfo(new byte[] { 9, Master, 73, 73, 0, 30, 0x0A, 0x1B, 0x2C, 0 });

        // The serial is each byte written as two hex digits followed by a space, trailing space
        // included.
        Assert.Equal("firmware=30;serial=0A 1B 2C ", info);
        Assert.Equal(30, adapter.FirmwareVersion);
        Assert.Equal("0A 1B 2C ", adapter.Serial);
        Assert.False(adapter.Error);
    }

    [Fact]
    public void InfoReplyWithStatusOrFromElsewhereIsAnError()
    {
        var adapter = new CA1900_0060("/dev/elvoTor-no-such-port");

        // A nonzero status gives an empty result, sets Error and puts the status number into
        // ErrorText.
        Assert.Equal("", adapter.ExtractInfo(new byte[] { 9, Master, 73, 73, 5, 30, 0x0A, 0x1B, 0x2C, 0 }));
        Assert.True(adapter.Error);
        Assert.Equal("Sensor has an error 5", adapter.ErrorText);

        Assert.Equal("", adapter.ExtractInfo(new byte[] { 9, 173, 73, 73, 0, 30, 0x0A, 0x1B, 0x2C, 0 }));
        Assert.Equal("broken message", adapter.ErrorText);
    }

    [Fact]
    public void UpToFirmware28RecordsAreNumberAndValue()
    {
        var adapter = Adapter(28);

        string reading = adapter.ExtractTemperature(new byte[] { 11, Master, 84, 84, 0, 2, 0, 0x91, 0x01, 0, 0x5E, 0xFF });

        // Firmware 28 gives records of number and value only, each ended by a newline.
        Assert.Equal($"1;25{NL}2;-10{NL}", reading);
        Assert.Equal("-10", adapter.SensorValues[1]);
    }

    [Fact]
    public void AboveFirmware28RecordsCarryTheAddress()
    {
        var adapter = Adapter(30);

        string reading = adapter.ExtractTemperature(new byte[] { 13, Master, 84, 84, 0, 2, 0, 0x13, 0x91, 0x01, 0, 0x24, 0x5E, 0xFF });

        // Above firmware 28, each record also has a two-digit address between the number and the
        // value.
        Assert.Equal($"1;03;25{NL}2;04;-10{NL}", reading);
    }

    [Fact]
    public void LostSensorShowsDashes()
    {
        var adapter = Adapter(30);

        string reading = adapter.ExtractTemperature(new byte[] { 13, Master, 84, 84, 0, 2, 0, 0x13, 0x91, 0x01, 0, 0x24, 0xFF, 0xFF });

        // A lost sensor shows -- with address 00 and sets a warning as the error text, while the
        // other sensor's reading is still given.
        Assert.Equal($"1;03;25{NL}2;00;--{NL}", reading);
        Assert.Equal("--", adapter.SensorValues[1]);
        Assert.Equal("WARNING: sensor lost", adapter.ErrorText);
        Assert.True(adapter.Error);

        var old = Adapter(20);
        // Firmware 20 also marks a lost sensor with --, but without an address.
        Assert.Equal($"1;--{NL}", old.ExtractTemperature(new byte[] { 8, Master, 84, 84, 0, 1, 0, 0xFF, 0xFF }));
    }

    [Fact]
    public void NoSensorOrNonzeroStatusGiveNoReading()
    {
        var adapter = Adapter(30);

        // A reply that counts no sensors gives an empty reading.
        Assert.Equal("", adapter.ExtractTemperature(new byte[] { 5, Master, 84, 84, 0, 0 }));
        Assert.Equal("ERROR: no sensor found", adapter.ErrorText);
        Assert.True(adapter.Error);

        Assert.Equal("", adapter.ExtractTemperature(new byte[] { 5, Master, 84, 84, 0x1F, 0 }));
        // The status is shown as two hex digits.
        Assert.Equal("ERROR: communication error: 1F", adapter.ErrorText);
    }

    [Fact]
    public void RequestsWithoutAReplyAreErrors()
    {
        var adapter = Adapter(30);
        byte[] lastReply = { 9, Master, 84, 84, 0, 1, 0, 0x13, 0x91, 0x01 };
        // Copies a complete earlier reply into the private buffer by reflection, so the requests
        // below find old data there. They must still fail, since the port never opened.
        Array.Copy(lastReply, (byte[])typeof(CA1900_0060).GetField("iBuffer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(adapter), lastReply.Length);

        Assert.Equal("", adapter.CA19xx0060_GetTemperature());
        Assert.True(adapter.Error);

        adapter.CA19xx0060_GetInfo();
        Assert.True(adapter.Error);
    }

    [Fact]
    public void ScanSignalsItsStartAndItsEnd()
    {
        var scanning = new List<bool>();
        var dallas = new Dallas18B25();
        dallas.OnScanning += (sender, on) => scanning.Add(on);

        dallas.Scan();

        // Scan raises OnScanning with true at its start and false at its end, even when no adapter
        // answers.
        Assert.Equal(new[] { true, false }, scanning);
    }

    [Fact]
    public void WithoutAnAdapterTheSwitchStaysOffAndPublishesNothing()
    {
        var published = new List<bool>();
        GlobalVars.EventAggregator.GetEvent<CsvExportEvents.TemperatureSensorsMonitoringOnOff>().Subscribe(m => published.Add(m.Msg1), Prism.Events.ThreadOption.UIThread);
        var sensors = new TemperatureSensorsVM();
        // With no adapter, the port list holds only Not found.
        Assert.Equal(new[] { "Not found" }, sensors.Ports);

        sensors.IsSliderChecked = true;
        sensors.MonitoringOnOff.Execute(true);

        // Switching on is refused: the toggle goes back off and nothing is published.
        Assert.False(sensors.IsSliderChecked);
        Assert.Empty(published);

        sensors.MonitoringOnOff.Execute(false);
        // Switching off still publishes false.
        Assert.Equal(new[] { false }, published);
    }
}
