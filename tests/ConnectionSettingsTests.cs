/*
 * Fills the CS tab's grids and options as a user would and presses the Top 接続 button through its
 * handler. It then checks unit state, log lines, warnings and grid contents against LoadSim units
 * on 127.4.0.x. The first test also reopens the form to check the saved settings file. Sim, Wait,
 * Run, Unit and Logged come from CommTaskTests through using static.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using VeltaRia;
using Xunit;
using static CommTaskTests;

// The CS tab as a user fills it (connection grid, interface, three-phase options), opened with the
// Top 接続 button. That path always uses port 4001, so the stand-in listens there on addresses of
// its own (the last --port given to LoadSim wins).
public class ConnectionSettingsTests
{
    /// <summary>
    /// Sim appends these arguments after its own --port, so LoadSim sees e.g. --port 40123 --port
    /// 4001 127.4.0.1. Since the last one wins, it listens on 4001, and Sim.Port still names the
    /// unused first port.
    /// </summary>
    static Sim Load(params string[] units) { return new Sim(new[] { "--port", "4001" }.Concat(units).ToArray()); }

    static T Ctl<T>(MainForm f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

    // A user's edit of one grid row: master item, IP, COM number, use.
    static void Row(MainForm f, int ch, string mast, string ip, string com, bool use)
    {
        // Grid rows are zero-based channels, so row 2 is logged as CH 3. Column 1 is the master
        // item, 2 the IP, 3 the COM number and 4 the use tick.
        DataGridView g = Ctl<DataGridView>(f, "CS_Connect_dgv");
        g[1, ch].Value = mast;
        g[2, ch].Value = ip;
        g[3, ch].Value = com;
        g[4, ch].Value = use;
    }

    static void Connect(MainForm f) { f.Call("Top_UnitOpen_bt_Click", Ctl<Button>(f, "Top_UnitOpen_bt"), EventArgs.Empty); }

    [Fact]
    public void TickedRows_Connect_ShowModelAndSerial_SettingsSurviveRestart()
    {
        using (Sim sim = Load("127.4.0.1", "127.4.0.2"))
        {
            string stg = null;
            try
            {
                Run(f =>
                {
                    stg = (string)f.Call("Get_SystemFileName", 0);
                    Row(f, 0, "開放", "127.4.0.1", "", true);
                    Row(f, 2, "開放", "127.4.0.2", "", true);
                    // Trend value 5 in the function grid and a cleared CSV column are saved at
                    // closing. After the restart they are checked as s_CS_Fcs_Trend[2] and the
                    // cleared cell, next to an unchanged column 7.
                    Ctl<DataGridView>(f, "CS_Func_dgv")[5, 2].Value = "5";
                    Ctl<DataGridView>(f, "CS_CsvDat_dgv")[6, 2].Value = false;
                    Connect(f);
                    Assert.True(Wait(() => Unit(f, 0).b_IF_Open && Unit(f, 2).b_IF_Open, 5000));
                    Assert.Equal(2, sim.Count("connected from"));
                    // OnTimer is the screen refresh. Calling it copies the opened units' model and
                    // serial into the grid at once.
                    f.Call("OnTimer", f, EventArgs.Empty);
                    DataGridView g = Ctl<DataGridView>(f, "CS_Connect_dgv");
                    Assert.Equal("DRAVEVIK182-351", g[7, 2].Value);
                    Assert.Equal("GJ0110114", g[8, 2].Value);
                    f.Call("MainForm_FormClosing", f, new FormClosingEventArgs(CloseReason.UserClosing, false));
                    f.Call("OnTimer", f, EventArgs.Empty);
                    Assert.Equal("", g[8, 2].Value);
                });
                // The second session reloads the settings saved by the first.
                FormHarness.Run(f =>
                {
                    f.Call("OnTimer", f, EventArgs.Empty);
                    DataGridView g = Ctl<DataGridView>(f, "CS_Connect_dgv");
                    Assert.Equal("127.4.0.2", g[2, 2].Value);
                    Assert.Equal(true, g[4, 2].Value);
                    Assert.Equal(false, g[4, 1].Value);
                    Assert.Equal(5, f.Get<int[]>("s_CS_Fcs_Trend")[2]);
                    // check boxes show their state under Mono only as bool values
                    Assert.Equal(false, Ctl<DataGridView>(f, "CS_CsvDat_dgv")[6, 2].Value);
                    Assert.Equal(true, Ctl<DataGridView>(f, "CS_CsvDat_dgv")[7, 2].Value);
                }, true);
            }
            finally { if (stg != null) { File.Delete(stg); } }
        }
    }

    [Fact]
    public void UntickedAndEmptyRows_StayClosed_DeadAddressFailsWithoutHang()
    {
        using (Sim sim = Load("127.4.0.3"))
        {
            Run(f =>
            {
                // Only row 2 is both ticked and addressed. Row 0 is unticked and row 1 has no IP,
                // so neither may open or log, while row 2's dead address must end in a timeout.
                Row(f, 0, "開放", "127.4.0.3", "", false);
                Row(f, 1, "開放", "", "", true);
                Row(f, 2, "開放", "127.4.0.9", "", true);
                Stopwatch sw = Stopwatch.StartNew();
                Connect(f);
                // The connect handler must return within 200 ms, leaving the slow open to the
                // task.
                Assert.InRange(sw.ElapsedMilliseconds, 0, 200);
                Assert.True(Wait(() => Logged(f, "CH 3 : ★ 受信：タイムアウト -> 切断"), 3000));
                Assert.True(Wait(() => Unit(f, 2).b_ProcState == 0x001, 1000));
                Assert.Equal(0, sim.Count("connected from"));
                Assert.False(Logged(f, "CH 1 :") || Logged(f, "CH 2 :"));
            });
        }
    }

    [Fact]
    public void ThreePhaseMaster_OpensThreePhaseUnitWithPhaseColumns_RefusesSinglePhaseUnit()
    {
        using (Sim sim = Load("127.4.0.4:3p", "127.4.0.5"))
        {
            Run(f =>
            {
                Row(f, 0, "三相", "127.4.0.4", "", true);
                Row(f, 1, "三相", "127.4.0.5", "", true);
                int col = f.Get<int[]>("s_MO_Moni_Col")[0];
                Assert.True(Ctl<DataGridView>(f, "MO_Moni_dgv").Columns[col + 2].Visible);
                Connect(f);
                Assert.True(Wait(() => f.Get<string[,]>("s_MO_Moni_dat")[col + 2, 1] == "100.00", 5000));
                Assert.True(Unit(f, 0).g_ThreePhase);
                Assert.True(Wait(() => Logged(f, "CH 2 : マスター制御の設定異常(単相/三相が異なる）"), 3000));
                Assert.False(Unit(f, 1).b_IF_Open);
                // A connection failure (level 5) is a Top warning, not an entry in the error history.
                f.Call("OnTimer", f, EventArgs.Empty);
                Assert.Contains(Ctl<ComboBox>(f, "Top_Warning_cmb").Items.Cast<string>(), s => s.Contains("CH 2 : マスター制御の設定異常"));
                Assert.DoesNotContain(f.Get<List<string>>("s_SL_ErrLog"), s => s.Contains("マスター制御"));
            });
        }
    }

    // Needs socat and LD_PRELOAD=<abs>/stubs/ptyshim/ptyshim.so, as CommTaskTests' COM test.
    [Fact]
    public void UsbInterface_OpensTheRowsComNumber()
    {
        // A plain Sim is used because the bridge dials sim.Port, not 4001. With USB chosen, the
        // open goes through the row's COM number 92, and the unit ends with b_IF_Lan false.
        using (Sim sim = new Sim("127.4.0.6"))
        using (new ComBridge(92, "127.4.0.6", sim))
        {
            Run(f =>
            {
                Ctl<RadioButton>(f, "CS_UsbIf_rd").Checked = true;
                Row(f, 0, "開放", "127.4.0.6", "92", true);
                Connect(f);
                Assert.True(Wait(() => Unit(f, 0).b_IF_Open, 5000), "COM unit did not open");
                Assert.False(Unit(f, 0).b_IF_Lan);
            });
        }
    }

    [Fact]
    public void UsbInterface_ListsThisMachinesSerialPorts()
    {
        Run(f =>
        {
            // The list must equal this machine's ports in sorted order, which also holds when
            // there are none.
            string[] ports = SerialPort.GetPortNames();
            Array.Sort(ports);
            Ctl<RadioButton>(f, "CS_UsbIf_rd").Checked = true;
            Assert.Equal(ports, Ctl<ListBox>(f, "CS_ComNo_lst").Items.Cast<string>());
            Ctl<RadioButton>(f, "CS_LanIf_rd").Checked = true;
            Assert.True(f.Get<bool>("s_IF_LanMode"));
        });
    }

    [Fact]
    public void CpCorrection_SendsCpValueDividedByRoot3()
    {
        using (Sim sim = Load("127.4.0.7:3p"))
        {
            Run(f =>
            {
                Ctl<CheckBox>(f, "CS_3P_CpCoff_chk").Checked = true;
                Row(f, 0, "三相", "127.4.0.7", "", true);
                Connect(f);
                Assert.True(Wait(() => Unit(f, 0).b_IF_Open, 5000));
                Ctl<ComboBox>(f, "CP_Set_Mode_1_cmb").SelectedItem = "CP";
                Ctl<TextBox>(f, "CP_Set_Mval_1_txt").Text = "300";
                f.Call("CP_Set_InpOn_bt_Click", Ctl<Button>(f, "CP_Set_InpOn_1_bt"), EventArgs.Empty);
                // With CP correction on, 300 is divided by √3 before sending: 300 / 1.7320508 ≈
                // 173.205.
                Assert.True(Wait(() => sim.Count("127.4.0.7 <- CP:A 173.205") == 1, 3000));
            });
        }
    }
}
