/*
 * Exercises the debug tools, which write unit data straight into the form with no connection. The
 * Top debug panel simulates one channel's states and measurement logs, and the SL tab's system
 * simulator fills or clears every screen. After each button, OnTimer is called to redraw, and
 * labels, grid cells, control states and the graph bitmap are checked. CommTaskTests.Run is used
 * where the communication task must be stopped. The last test opens LoadSim in --psw mode to check
 * the power-supply interface.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VeltaRia;
using Xunit;

// The debug tools of the Top debug panel and the SL tab's debug group, run through their handlers
// and the screen refresh (OnTimer) of the program's own MainForm.
public class DebugPanelTests
{
    static void Click(MainForm f, string handler, string button) { CommTaskTests.Click(f, handler, button); }

    static string Lbl(MainForm f, string name) { return f.Controls.Find(name, true)[0].Text; }

    static object Cell(MainForm f, string dgv, int col, int row) { return f.Get<DataGridView>(dgv)[col, row].Value; }

    static void Refresh(MainForm f) { f.Call("OnTimer", f, EventArgs.Empty); }

    [Fact]
    public void ChannelSimulation_OnThreePhaseExecSeqOff_ChangeTopCpAndMonitor()
    {
        FormHarness.Run(f =>
        {
            // The channel selector is 1-based. Value 2 addresses unit index 1, columns
            // s_MO_Moni_Col[1] and s_MO_Info_Col[1], grid row 1 and the CP controls ending in _2.
            f.Get<NumericUpDown>("Deb_Ch_Sel_nud").Value = 2;
            LdDat_cls ld = CommTaskTests.Unit(f, 1);
            int col = f.Get<int[]>("s_MO_Moni_Col")[1];
            int inf = f.Get<int[]>("s_MO_Info_Col")[1];

            // The On button makes the channel look connected but idle: yellow Top status, voltage
            // 100.10 and info OFF.
            Click(f, "Deb_Ch1_On_bt_Click", "Deb_Ch1_On_bt");
            Refresh(f);
            Assert.Equal(Color.Yellow, f.Get<Label>("Top_ChSts_2_lbl").BackColor);
            Assert.Equal("100.10", Lbl(f, "CP_Moni_Volt_2_lbl"));
            Assert.Equal("100.10", Cell(f, "MO_Moni_dgv", col, 1));
            Assert.Equal("OFF", Cell(f, "MO_Info_dgv", inf, 1));

            // The three-phase button fills further phase columns, so col + 1 gets the second
            // phase's 100.20.
            Click(f, "Deb_Ch1_3_bt_Click", "Deb_Ch1_3_bt");
            Refresh(f);
            Assert.True(ld.g_ThreePhase);
            Assert.Equal("100.20", Cell(f, "MO_Moni_dgv", col + 1, 1));

            // Eon puts the channel in state 3 with input ON, so the current reads 5.000 and the
            // OFF button is enabled.
            Click(f, "Deb_Ch1_Eon_bt_Click", "Deb_Ch1_Eon_bt");
            Refresh(f);
            Assert.Equal(3, ld.Get_State_Code());
            Assert.Equal("5.000", Lbl(f, "CP_Moni_Curr_2_lbl"));
            Assert.Equal("ON", Cell(f, "MO_Info_dgv", inf, 1));
            Assert.True(f.Get<Button>("CP_Set_InpOff_2_bt").Enabled);

            // Esq sets g_ExecMode to 2, under which the manual OFF button is disabled.
            Click(f, "Deb_Ch1_Esq_bt_Click", "Deb_Ch1_Esq_bt");
            Refresh(f);
            Assert.Equal(2, ld.g_ExecMode);
            Assert.False(f.Get<Button>("CP_Set_InpOff_2_bt").Enabled);

            Click(f, "Deb_Ch1_Off_bt_Click", "Deb_Ch1_Off_bt");
            Refresh(f);
            Assert.Equal(0, ld.Get_State_Code());
            Assert.Equal("", Lbl(f, "CP_Moni_Volt_2_lbl"));
            // The cleared cell may hold null instead of an empty string, hence the ?? fallback.
            Assert.Equal("", Cell(f, "MO_Moni_dgv", col, 1) ?? "");
        });
    }

    [Fact]
    public void LgWave1_TwoRepeats_FillTheChannelLog_AndTheGraphDrawsIt()
    {
        FormHarness.Run(f =>
        {
            f.Get<NumericUpDown>("Deb_Ch_Sel_nud").Value = 2;
            f.Get<NumericUpDown>("Deb_LgWave_nud").Value = 1;
            Click(f, "Deb_Ch1_LgWave_1_bt_Click", "Deb_Ch1_LgWave_1_bt");
            LdDat_cls ld = CommTaskTests.Unit(f, 1);
            int once = ld.g_MsLog_Max;
            f.Get<NumericUpDown>("Deb_LgWave_nud").Value = 2;
            Click(f, "Deb_Ch1_LgWave_1_bt_Click", "Deb_Ch1_LgWave_1_bt");
            // The second click, with repeats set to 2, gives exactly 2 × once points, not once + 2
            // × once. So each click rebuilds the log instead of appending to it, and the last
            // point carries 2 in g_MsLog_SqCy.
            Assert.True(once > 800);
            Assert.Equal(2 * once, ld.g_MsLog_Max);
            Assert.Equal(2, ld.g_MsLog_SqCy[ld.g_MsLog_Max - 1]);

            var dgv = f.Get<DataGridView>("LG_DispCh_dgv");
            // Selecting row 1 and calling the click handler picks channel 2 for the LG graph.
            dgv.CurrentCell = dgv[0, 1];
            f.Call("LG_DispCh_dgv_Click", dgv, EventArgs.Empty);
            Refresh(f);
            var bmp = (Bitmap)f.Get<PictureBox>("LG_Graph_pbx").Image;
            int red = 0;
            // Every second pixel in both directions is sampled, a quarter of the image. Strongly
            // red pixels, with R over 200 and G and B under 80, count as the drawn wave.
            for (int x = 0; x < bmp.Width; x += 2)
            {
                for (int y = 0; y < bmp.Height; y += 2)
                {
                    Color c = bmp.GetPixel(x, y);
                    if (c.R > 200 && c.G < 80 && c.B < 80) { red++; }
                }
            }
            Assert.True(red > 200, "LG graph has " + red + " wave pixels");
        });
    }

    [Fact]
    public void SystemSimulator_OperFillsAllScreens_InitClearsThem()
    {
        FormHarness.Run(f =>
        {
            // SL_Deb_Manu_bt enables the simulator group before its buttons are used.
            Click(f, "SL_Deb_Manu_bt_Click", "SL_Deb_Manu_bt");
            Assert.True(f.Get<GroupBox>("SL_Deb_Manu_grp").Enabled);
            Click(f, "Manu_Oper_bt_Click", "Manu_Oper_bt");
            Refresh(f);
            var conn = f.Get<string[,]>("s_CS_Conn_dat");
            Assert.Equal(3, CommTaskTests.Unit(f, 0).Get_State_Code());
            Assert.Equal(2, CommTaskTests.Unit(f, 1).Get_State_Code());
            Assert.Equal("0.505", Lbl(f, "CP_Moni_Curr_1_lbl"));
            Assert.Equal("200.51", Cell(f, "MO_Moni_dgv", f.Get<int[]>("s_MO_Moni_Col")[1], 1));
            Assert.Contains("Tes16x CC-CP", f.Get<ListBox>("SE_Pre_Name_lst").Items[5].ToString());
            Assert.Equal("Tes162_CP_3t2s", Cell(f, "SE_Pat_Tbl_1_dgv", 1, 1));
            Assert.True(CommTaskTests.Unit(f, 0).g_MsLog_Max > 0);
            Assert.True(f.Get<DataGridView>("PE_StpDat_dgv").RowCount > 2);
            Assert.True(f.Get<ListBox>("SL_MassLog_lst").Items.Count > 10);
            Assert.Equal("192.168.5.1", conn[2, 0]);

            // Init clears unit states, logs, monitor labels and the connection table, leaving a
            // single entry in the message log.
            Click(f, "Manu_Init_bt_Click", "Manu_Init_bt");
            Refresh(f);
            Assert.Equal(0, CommTaskTests.Unit(f, 0).Get_State_Code());
            Assert.Equal(0, CommTaskTests.Unit(f, 0).g_MsLog_Max);
            Assert.Equal("", Lbl(f, "CP_Moni_Curr_1_lbl"));
            Assert.Equal("", conn[2, 0]);
            Assert.Single(f.Get<ListBox>("SL_MassLog_lst").Items.Cast<object>());
        });
    }

    [Fact]
    public void SystemSimulator_StateButtonsShowTheirState_AndTheTaskConnectsNothing()
    {
        // CommTaskTests.Run is used here because the communication task is live and must leave the
        // simulated table alone.
        CommTaskTests.Run(f =>
        {
            Click(f, "SL_Deb_Manu_bt_Click", "SL_Deb_Manu_bt");
            Click(f, "Manu_MsgLog_bt_Click", "Manu_MsgLog_bt");
            Assert.True(f.Get<ListBox>("SL_MassLog_lst").Items.Count > 10);

            Click(f, "Manu_MonErr_bt_Click", "Manu_MonErr_bt");
            Assert.Contains("タイムアウト", f.Get<ListBox>("SL_ErrLog_lst").Items[0].ToString());
            Assert.Equal("Comm", f.Get<string[,]>("s_MO_Info_dat")[f.Get<int[]>("s_MO_Info_Col")[0], 5]);
            Click(f, "button1_Click", "button1");
            Assert.Contains("マスター制御", f.Get<ComboBox>("Top_Warning_cmb").Text);

            Click(f, "Manu_Oper_bt_Click", "Manu_Oper_bt");
            Click(f, "Manu_Seq_bt_Click", "Manu_Seq_bt");
            LdDat_cls ld = CommTaskTests.Unit(f, 0);
            int inf = f.Get<int[]>("s_MO_Info_Col")[0];
            Assert.Equal("RUN", f.Get<string[,]>("s_MO_Info_dat")[inf, 5]);
            Click(f, "Manu_WaveEnd_bt_Click", "Manu_WaveEnd_bt");
            Assert.Equal("End", f.Get<string[,]>("s_MO_Info_dat")[inf, 5]);
            Assert.Equal(2, ld.Get_State_Code());

            // IfUsb switches the CS tab to USB and fills the COM list with two ports.
            Click(f, "Manu_IfUsb_bt_Click", "Manu_IfUsb_bt");
            Assert.True(f.Get<RadioButton>("CS_UsbIf_rd").Checked);
            Assert.Equal(2, f.Get<ListBox>("CS_ComNo_lst").Items.Count);

            // The table now names 192.168.5.x and COM4/5 for units marked in use: open, wait and
            // the connect button must leave them to the simulator.
            Click(f, "Manu_ConOpne_bt_Click", "Manu_ConOpne_bt");
            // The connect handler is called with a null sender. Unit 0 then stays in the
            // simulator's state 1 with process state 0x200 instead of opening, and no CH log line
            // appears.
            f.Call("Top_UnitOpen_bt_Click", null, EventArgs.Empty);
            System.Threading.Thread.Sleep(500);
            Assert.Equal(1, ld.Get_State_Code());
            Assert.Equal(0x200, ld.b_ProcState);
            Click(f, "Manu_ConWait_bt_Click", "Manu_ConWait_bt");
            System.Threading.Thread.Sleep(300);
            Assert.Equal(2, ld.Get_State_Code());
            Click(f, "Manu_ConClose_bt_Click", "Manu_ConClose_bt");
            Assert.Equal(0, ld.Get_State_Code());
            Assert.False(CommTaskTests.Logged(f, "CH "));
        });
    }

    [Fact]
    public void PswMode_OpensTheSupply_SendsVoltAndOutput_AndShowsItsCurrent()
    {
        using (var sim = new CommTaskTests.Sim("--psw", "127.0.0.1"))
        {
            CommTaskTests.Run(f =>
            {
                // Setting Checked in code does not raise Click, so the handler is called after it.
                // Likewise, each voltage text is applied by calling its Leave handler.
                f.Get<CheckBox>("SL_Deb_PswIF_chk").Checked = true;
                Click(f, "SL_Deb_PswIF_chk_Click", "SL_Deb_PswIF_chk");
                CommTaskTests.Text(f, "SL_Deb_PswVolt_txt", "100");
                Click(f, "SL_Deb_PswVolt_txt_Leave", "SL_Deb_PswVolt_txt");
                CommTaskTests.Text(f, "SL_Deb_PswVolt_txt", "0.05");
                Click(f, "SL_Deb_PswVolt_txt_Leave", "SL_Deb_PswVolt_txt");

                // In this mode, opening identifies the unit with a single *IDN? and takes
                // PSW-360L30 as the model.
                LdDat_cls ld = CommTaskTests.Open(f, 0, "127.0.0.1", sim);
                Assert.Equal("PSW-360L30", ld.g_ModelName);
                Assert.Equal(1, sim.Count("<- *IDN?"));
                f.Get<ComboBox>("CP_Set_Mode_1_cmb").SelectedIndex = 0;
                CommTaskTests.Text(f, "CP_Set_Mval_1_txt", "2");
                Click(f, "CP_Set_InpOn_bt_Click", "CP_Set_InpOn_1_bt");
                Assert.True(CommTaskTests.Wait(() => sim.Count("<- OUTP ON") == 1, 3000));
                Assert.Equal(1, sim.Count("<- VOLT 2"));
                Assert.True(CommTaskTests.Wait(() => ld.g_Str_MsCurr[0] == "2.000", 3000));
                // The readings fit together: 160.00 W is 100.00 V × 2.000 A × 0.80.
                Assert.Equal(new[] { "100.00", "160.00", "0.80" }, new[] { ld.g_Str_MsVolt[0], ld.g_Str_MsWatt[0], ld.g_Str_Ms__PF[0] });
                // None of the load's own commands, such as VOLT:MEAS?, ALM? or MODE, may reach the
                // supply.
                Assert.Equal(0, sim.Count("<- VOLT:MEAS?") + sim.Count("<- ALM?") + sim.Count("<- MODE"));
            });
        }
    }
}
