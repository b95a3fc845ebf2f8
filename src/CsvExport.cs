/*
 * Collects sensor data from the shared record DataSet into semicolon-separated lines and writes
 * them to a CSV file. Init takes the DataSet, Start builds the header lines from it and arms
 * recording, each RecordOneRow appends one timestamped data row per active section, and Stop
 * writes everything to a new file. FlushOnTime can write the same content to a separate backup
 * file at any point without ending the recording. Two flags, set through aggregator events, decide
 * whether the mainboard and temperature sensor sections take part, both when the header is built
 * and when rows are recorded.
 */
namespace elvoTor;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;

public class CsvExport
{
    /// <summary>
    /// Set by Init from the global record DataSet. MakeHeader skips all table sections while it is
    /// null, but MakeBody reads it without a check, so Init has to run before rows are recorded.
    /// </summary>
    private DataSet dsData;

    /// <summary>
    /// True between a successful Start and the next Stop; RecordOneRow does nothing while it is
    /// false.
    /// </summary>
    public bool running;

    /// <summary>
    /// Both flags start false, so their sections are left out until an event turns them on. They
    /// are read when the header is built and again on every row.
    /// </summary>
    private bool temperatureSensoresMonitoringIsEnable;

    private bool hardwareSensoresMonitoringIsEnable;

    /// <summary>
    /// Lines written first in each file: the recording settings, then the board information.
    /// </summary>
    private List<string> Header = new();

    /// <summary>
    /// Assembled from the section lists only in Flush. It is cleared only by MakeHeader, so it
    /// starts empty for each recording that begins with Start.
    /// </summary>
    private readonly List<string> Body = new();

    /// <summary>
    /// Cleared and rebuilt on every FlushOnTime call, so repeated backups do not pile up copies of
    /// the sections.
    /// </summary>
    private readonly List<string> BodyOnTime = new();

    private List<string> boardinfo = new();

    /// <summary>
    /// Each section list holds its own heading lines followed by the data rows that MakeBody
    /// appends, so a section's rows sit directly under its labels in the file.
    /// </summary>
    private List<string> hwsensors = new();

    private List<string> sups = new();

    private List<string> ehm053 = new();

    private List<string> ca19000060 = new();

    private List<string> powerSupply = new();

    /// <summary>
    /// Subscribes right away, so GlobalVars.EventAggregator must already be set; the bootstrapper
    /// sets it while configuring the container.
    /// </summary>
    public CsvExport()
    {
        initEvents();
    }

    public void Init()
    {
        dsData = Constants.GlobalVars.DsDataForRecord;
    }

    private void initEvents()
    {
        Constants.GlobalVars.EventAggregator.GetEvent<Events.Events.CsvExportEvents.TemperatureSensorsMonitoringOnOff>().Subscribe(OnTemperatureSensoresMonitoringOnOff, Prism.Events.ThreadOption.UIThread);

        Constants.GlobalVars.EventAggregator.GetEvent<Events.Events.CsvExportEvents.HardwareSensorsMonitoringOnOff>().Subscribe(OnHardwareSensoresMonitoringOnOff, Prism.Events.ThreadOption.UIThread);
    }

    /// <summary>
    /// Copies the event's value into the flag. The header picks it up at the next Start, while rows
    /// pick it up immediately.
    /// </summary>
    private void OnTemperatureSensoresMonitoringOnOff(Events.EventMessage<bool> Msg)
    {
        if (Msg.Msg1)
        {
            temperatureSensoresMonitoringIsEnable = true;
        }
        else
        {
            temperatureSensoresMonitoringIsEnable = false;
        }
    }

    private void OnHardwareSensoresMonitoringOnOff(Events.EventMessage<bool> Msg)
    {
        if (Msg.Msg1)
        {
            hardwareSensoresMonitoringIsEnable = true;
        }
        else
        {
            hardwareSensoresMonitoringIsEnable = false;
        }
    }

    /// <summary>
    /// Builds the header from the current DataSet and flags, then arms recording. On an exception
    /// it logs the error and returns false, and running keeps its previous value.
    /// </summary>
    public bool Start()
    {
        try
        {
            MakeHeader();
            var message = string.Empty;

            foreach (var item in Header)
            {
                message += item + Environment.NewLine;
            }

            running = true;
            return running;
        }
        catch (Exception ex)
        {
            Logger.Log(LogTyp.Error, "Exception in " + ex.TargetSite?.Name + "() " + ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Clears running before writing, so no more rows are added during Flush. The return value is
    /// running after the change, which is false. File errors inside Flush are handled there and do
    /// not reach this catch.
    /// </summary>
    public bool Stop()
    {
        try
        {
            running = false;
            Flush();
            return running;
        }
        catch (Exception ex)
        {
            Logger.Log(LogTyp.Error, "Exception in " + ex.TargetSite?.Name + "() " + ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Any failure in MakeBody is rethrown with a "MakeBody Method fail:" prefix followed by the
    /// full text of the caught exception.
    /// </summary>
    public void RecordOneRow()
    {
        if (running)
        {
            try
            {
                MakeBody();
            }
            catch (Exception ex)
            {
                throw new Exception("MakeBody Method fail: " + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Clearing Body and every section list first discards the rows of an earlier recording, so
    /// each Start begins with fresh content.
    /// </summary>
    private void MakeHeader()
    {
        Header.Clear();
        Body.Clear();

        boardinfo.Clear();
        hwsensors.Clear();
        sups.Clear();
        ehm053.Clear();
        ca19000060.Clear();
        powerSupply.Clear();

        #region recording info

        // The sep=; line declares the semicolon as the field separator for spreadsheet readers
        // that honor it. It is followed by the unit, and by the interval value and unit, all taken
        // from GlobalVars.
        Header.Add("sep=;");
        Header.Add($"Temperature Unit;{Constants.GlobalVars.TemperatureUnit}");
        Header.Add($"Recording Interval;{Constants.GlobalVars.TimeValue};{Constants.GlobalVars.TimeUnit}");

        Header.Add(string.Empty);

        #endregion



        if (dsData != null)
        {
            string temp = string.Empty;
            #region Boardinfo
            // Board info goes straight into Header as two lines: the column names and the first
            // row's values, both starting at column 3. For a table of 6 columns that means columns
            // 3, 4 and 5. The table needs at least one row, since Rows[0] is read.
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.BoardInfo] != null)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.BoardInfo];
                boardinfo.Add("Board Information");

                temp = $"{TempTable.Columns[3].ColumnName}";
                for (int i = 4; i < TempTable.Columns.Count; i++)
                {
                    temp += $";{TempTable.Columns[i].ColumnName}";
                }
                boardinfo.Add(temp);
                temp = $"{TempTable.Rows[0][3]}";
                for (int i = 4; i < TempTable.Columns.Count; i++)
                {
                    temp += $";{TempTable.Rows[0][i]}";
                }
                boardinfo.Add(temp);

                Header.AddRange(boardinfo);
                Header.Add(string.Empty);
            }
            #endregion
            #region Harwaresensor
            // Label lines start with two cells, the label and an empty one, to match the date and
            // time cells of each data row. So "Location;;A;B" sits above "date;time;vA;vB", and
            // every sensor value falls under its own location and name. The section appears only
            // if the flag was on when Start ran.
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.HardwareMonitor] != null && hardwareSensoresMonitoringIsEnable == true)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.HardwareMonitor];
                hwsensors.Add("Mainboard Sensors");

                temp = $"Location;";
                for (int i = 0; i < TempTable.Rows.Count; i++)
                {
                    temp += $";{TempTable.Rows[i]["Location"].ToString()}";
                }
                hwsensors.Add(temp);

                temp = $"Name;";
                for (int i = 0; i < TempTable.Rows.Count; i++)
                {
                    temp += $";{TempTable.Rows[i]["Sensor"].ToString()}";
                }
                hwsensors.Add(temp);
            }
            #endregion

            #region Sups
            // Sups is added regardless of the flags. It starts at column 2 and uses only the first
            // row, which therefore must exist. MakeBody adds no rows to it.
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.Sups] != null)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.Sups];
                sups.Add(" ");
                sups.Add("SUPS");

                temp = $"{TempTable.Columns[2].ColumnName}";
                for (int i = 3; i < TempTable.Columns.Count; i++)
                {
                    temp += $";{TempTable.Columns[i].ColumnName}";
                }
                sups.Add(temp);
                temp = $"{TempTable.Rows[0][2]}";
                for (int i = 3; i < TempTable.Columns.Count; i++)
                {
                    temp += $";{TempTable.Rows[0][i]}";
                }
                sups.Add(temp);
            }

            #endregion Sups

            #region ca19000060(Temperature sensors)
            // Uses the same two-cell alignment as the mainboard section, with an address line and
            // a location line taken from the sensor rows.
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.TemperatureSensors] != null && temperatureSensoresMonitoringIsEnable == true)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.TemperatureSensors];
                ca19000060.Add("Temperature 1Wire Sensors");

                temp = $"Address;";
                for (int i = 0; i < TempTable.Rows.Count; i++)
                {
                    temp += $";{TempTable.Rows[i]["Address"].ToString()}";
                }
                ca19000060.Add(temp);
                temp = $"Location;";
                for (int i = 0; i < TempTable.Rows.Count; i++)
                {
                    temp += $";{TempTable.Rows[i]["Location"].ToString()}";
                }
                ca19000060.Add(temp);
            }
            #endregion

            #region PowerSupply
            // This header section is looked up by the literal table name "CA2000" and has a single
            // Name line; its data rows are added by MakeBody.
            if (dsData.Tables["CA2000"] != null)
            {
                powerSupply.Add(" ");
                powerSupply.Add("ca2000");

                temp = $"Name;";
                for (int i = 0; i < dsData.Tables["CA2000"].Rows.Count; i++)
                {
                    temp += $";{dsData.Tables["CA2000"].Rows[i]["Name"].ToString()}";
                }
                powerSupply.Add(temp);
            }
            #endregion

        }
    }

    /// <summary>
    /// Each block starts a row with the current date and time, read separately per block. It then
    /// appends one Value cell per table row in table order, which has to match the order of the
    /// labels written by MakeHeader.
    /// </summary>
    private void MakeBody()
    {
        try
        {
            var temp = string.Empty;

            #region HardwareMonitor
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.HardwareMonitor] != null && hardwareSensoresMonitoringIsEnable == true)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.HardwareMonitor];

                temp = $"{DateTime.Now.ToShortDateString()};{DateTime.Now.ToLongTimeString()}";

                // Mainboard and temperature rows are skipped when their table is empty, while the
                // power supply block below still adds a row holding only the date and time.
                if (TempTable.Rows.Count > 0)
                {
                    for (int i = 0; i < TempTable.Rows.Count; i++)
                    {
                        temp += $";{TempTable.Rows[i]["Value"].ToString()}";
                    }
                    hwsensors.Add(temp);
                }
            }
            #endregion
            #region TemperatureSensoren
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.TemperatureSensors] != null && temperatureSensoresMonitoringIsEnable == true)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.TemperatureSensors];

                temp = $"{DateTime.Now.ToShortDateString()};{DateTime.Now.ToLongTimeString()}";

                if (TempTable.Rows.Count > 0)
                {
                    for (int i = 0; i < TempTable.Rows.Count; i++)
                    {
                        // Only the text before the first space is kept, so a value such as "23.5
                        // °C" is written as "23.5". Mainboard values above are written whole.
                        temp += $";{TempTable.Rows[i]["Value"].ToString().Split(' ')[0]}";
                    }
                    ca19000060.Add(temp);
                }
            }
            #endregion

            #region Power supply
            if (dsData.Tables[Constants.GlobalVars.TABLE_NAME.PowerSupply] != null)
            {
                DataTable TempTable = dsData.Tables[Constants.GlobalVars.TABLE_NAME.PowerSupply];

                temp = $"{DateTime.Now.ToShortDateString()};{DateTime.Now.ToLongTimeString()}";


                for (int i = 0; i < TempTable.Rows.Count; i++)
                {
                    temp += $";{TempTable.Rows[i]["Value"].ToString().Split(' ')[0]}";
                }

                powerSupply.Add(temp);

            }
            #endregion
        }
        catch (Exception ex)
        {
            // Rethrows with the same message and the caught exception as inner exception;
            // RecordOneRow wraps it once more.
            throw new Exception(ex.Message, ex);
        }
    }



    /// <summary>
    /// Writes the header lines, then each section after a blank line, in the order mainboard, Sups,
    /// temperature sensors, ehm053, power supply.
    /// </summary>
    private void Flush()
    {
        #region Message erstellen
        string message = string.Empty;

        foreach (string Item in Header)
        {
            message += Item + Environment.NewLine;
        }
        // Body is appended to rather than rebuilt here, so it keeps everything added since the
        // last MakeHeader.
        Body.Add(string.Empty);
        Body.AddRange(hwsensors);
        Body.Add(string.Empty);
        Body.AddRange(sups);
        Body.Add(string.Empty);
        Body.AddRange(ca19000060);
        Body.Add(string.Empty);
        Body.AddRange(ehm053);
        Body.Add(string.Empty);
        Body.AddRange(powerSupply);

        foreach (string Item in Body)
        {
            message += Item + Environment.NewLine;
        }
        #endregion

        // The name is RecordFileName plus the current day, month, year, hour, minute and second,
        // each padded to at least two digits: day 7 gives "07", and a four-digit year stays four
        // digits. Text is written as UTF-16 (Encoding.Unicode), and FileShare.None keeps the file
        // from being opened elsewhere while it is being written.
        try
        {
            using StreamWriter Writer = new StreamWriter(new FileStream(

            $@"{Constants.GlobalVars.RecordPath}\{Constants.GlobalVars.RecordFileName}_{DateTime.Now.Day:00}-{DateTime.Now.Month:00}-{DateTime.Now.Year:00}_{DateTime.Now.Hour:00}-{DateTime.Now.Minute:00}-{DateTime.Now.Second:00}.CSV"

            , FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None), Encoding.Unicode);

            Writer.Write(message);
            Writer.Flush();
            Writer.Close();
        }
        catch (Exception ex)
        {
            // A failure is logged and reported in a message box, so Stop never sees it.
            Logger.Log(LogTyp.Error, "Exception in " + ex.TargetSite?.Name + "() " + ex.ToString());
            _ = MessageBox.Show("Record could not be created " + ex.Message);
        }
    }

    /// <summary>
    /// Writes a snapshot of everything recorded so far without changing Body or the section lists,
    /// so recording goes on and each backup holds all rows since Start. The extra _elvoTorBackup_
    /// part keeps the name apart from the file that Stop writes.
    /// </summary>
    public void FlushOnTime()
    {
        #region Message erstellen
        string message = string.Empty;

        foreach (string Item in Header)
        {
            message += Item + Environment.NewLine;
        }
        BodyOnTime.Clear();
        BodyOnTime.Add(string.Empty);
        BodyOnTime.AddRange(hwsensors);
        BodyOnTime.Add(string.Empty);
        BodyOnTime.AddRange(sups);
        BodyOnTime.Add(string.Empty);
        BodyOnTime.AddRange(ca19000060);
        BodyOnTime.Add(string.Empty);
        BodyOnTime.AddRange(ehm053);
        BodyOnTime.Add(string.Empty);
        BodyOnTime.AddRange(powerSupply);

        foreach (string Item in BodyOnTime)
        {
            message += Item + Environment.NewLine;
        }
        #endregion

        try
        {
            using StreamWriter Writer = new StreamWriter(new FileStream(

            $@"{Constants.GlobalVars.RecordPath}\{Constants.GlobalVars.RecordFileName}_elvoTorBackup_{DateTime.Now.Day:00}-{DateTime.Now.Month:00}-{DateTime.Now.Year:00}_{DateTime.Now.Hour:00}-{DateTime.Now.Minute:00}-{DateTime.Now.Second:00}.CSV"

            , FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None), Encoding.Unicode);

            Writer.Write(message);
            Writer.Flush();
            Writer.Close();
        }
        catch (Exception ex)
        {
            // Unlike Flush, a failure here is only logged, with no message box.
            Logger.Log(LogTyp.Error, "Exception in " + ex.TargetSite?.Name + "() " + ex.ToString());
        }
    }
}
