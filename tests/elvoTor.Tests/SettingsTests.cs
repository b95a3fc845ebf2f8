namespace elvoTor.Tests;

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

        Assert.Equal(6, settings.TxbTimeValue);
        Assert.Equal(6, GlobalVars.TimeValue);
        Assert.Equal("Seconds", GlobalVars.TimeUnit);
        Assert.Equal("elvoTor", GlobalVars.RecordFileName);
    }

    [Fact]
    public void IntervalsStayWithinOneToFiftyNine()
    {
        var settings = new SettingsVM();

        for (int i = 0; i < 10; i++)
        {
            settings.TimeChangeClick.Execute("minus");
            settings.TimeChangeClick.Execute("backupminus");
        }
        Assert.Equal(1, settings.TxbTimeValue);
        Assert.Equal(1, settings.TxbBackupTimeValue);

        for (int i = 0; i < 70; i++)
        {
            settings.TimeChangeClick.Execute("plus");
            settings.TimeChangeClick.Execute("backupplus");
        }
        Assert.Equal(59, settings.TxbTimeValue);
        Assert.Equal(59, settings.TxbBackupTimeValue);
        Assert.Equal(59, GlobalVars.TimeValue);

        settings.TimeChangeClick.Execute("sideways");
        Assert.Equal(59, settings.TxbTimeValue);
    }

    [Fact]
    public void OnlyTheTwoListedUnitIndexesChangeTheUnit()
    {
        var settings = new SettingsVM();
        Assert.Equal("Minutes", GlobalVars.TimeUnit);

        settings.CmbTimeUnitSelectedIndex = 0;
        settings.CmbTimeUnitSelectedIndex = 2;
        Assert.Equal("Seconds", GlobalVars.TimeUnit);

        settings.CmbTimeUnitSelectedIndex = 1;
        Assert.Equal("Minutes", GlobalVars.TimeUnit);
    }
}
