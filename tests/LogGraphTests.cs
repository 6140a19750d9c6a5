/*
 * Drives the LG tab inside FormHarness.Run: each test sets controls, runs their handlers by name
 * through f.Call, and reads the stored fields back through f.Get. PickCh and Radio wrap the two
 * steps used most: picking a channel row, and checking a radio button before running its handler.
 * One test uses GrView_Cls on its own, with no form, to clip a diagonal segment.
 */
using System;
using System.Windows.Forms;
using VeltaRia;
using Xunit;

// LG tab options: channel pick, wave choices, vertical and horizontal scale, mouse.
public class LogGraphTests
{
    /// <summary>
    /// Setting CurrentCell raises no Click event, so the handler is called afterwards. That handler
    /// loads the picked channel's own settings into the controls, as the switching test shows.
    /// </summary>
    static void PickCh(MainForm f, int row)
    {
        var dgv = f.Get<DataGridView>("LG_DispCh_dgv");
        dgv.CurrentCell = dgv[0, row];
        f.Call("LG_DispCh_dgv_Click", dgv, EventArgs.Empty);
    }

    static void Radio(MainForm f, string name, string handler)
    {
        var rd = f.Get<RadioButton>(name);
        rd.Checked = true;
        f.Call(handler, rd, EventArgs.Empty);
    }

    [Fact]
    public void ChannelWaveScaleAndMouseOptionsChangeWithoutError()
    {
        FormHarness.Run(f =>
        {
            PickCh(f, 2);
            f.Get<ComboBox>("LG_Wave_Cycle_cmb").SelectedIndex = 2;
            f.Get<ComboBox>("LG_Wave_C_cmb").SelectedIndex = 4;
            Radio(f, "LG_Vscl_C_rd", "LG_Vscl_ABC_rb_Click");
            Radio(f, "LG_Vscl_Fix_rb", "LG_Vscl_rb_Click");
            var lo = f.Get<TextBox>("LG_Vscl_Fix_Lo_txt");
            // Enter is called before the edit and Leave after it, as focus would order them. When
            // the input is refused, Leave falls back to the text held at Enter.
            f.Call("LG_InpLim_txt_Enter", lo, EventArgs.Empty);
            lo.Text = "-0.5";
            f.Call("LG_InpLim_txt_Leave", lo, EventArgs.Empty);
            Radio(f, "LG_Hscl_Sel_rd", "LG_Hscl_Sel_rd_Click");
            f.Call("LG_Hscl_Mini_bt_Click", null, EventArgs.Empty);
            Radio(f, "LG_Hscl_Unit_D_rd", "LG_Hscl_rd_Click");
            f.Get<NumericUpDown>("LG_Mouse_Move_nud").Value = 3;
            f.Call("Gr_Drow_WaveData");

            LdDat_cls ld = f.Get<LdDat_cls[]>("s_LdDat")[2];
            int[] wave = f.Get<int[]>("s_LG_Wave_Index");
            Assert.Equal(new[] { 2, 4 }, new[] { wave[0], wave[3] });
            Assert.True(ld.g_LG_WaveChk[0] && ld.g_LG_WaveChk[3]);
            Assert.Equal("操作 ： PF", f.Get<GroupBox>("LG_Vscl_Ope_grp").Text);
            Assert.Equal(1, ld.g_LG_Vscl_Rng[3]);
            Assert.Equal(-0.5, f.Get<double[,]>("s_LG_InpLim_dat")[3, 0]);
            Assert.Equal("2:00", f.Get<TextBox>("LG_Hscl_Sel_txt").Text);
            Assert.True(f.Get<Button>("LG_Hscl_Mini_bt").Enabled);
            // The expected values are 2 from the Sel button, 2 from the D unit button and 3 from
            // the mouse-move box.
            Assert.Equal(new[] { 2, 2, 3 }, new[] { f.Get<int>("s_LG_rd_Hscl"), f.Get<int>("s_LG_rd_Unit"), f.Get<int>("s_LG_MouseMove") });
        });
    }

    [Fact]
    public void DiagonalLineFromASampleLeftOfTheXRangeStartsOnTheBoundary()
    {
        var g = new GrView_Cls();
        g.Init_XyPos(0, 0, 100, 100);
        // The expected numbers fit an x range of 10 to 20 and a y range of 0 to 10 on a 100 by 100
        // area. The segment from (0,0) to (20,10) crosses x = 10 at y = 5, which is half the y
        // range, so it starts at (0,50). It ends on the far corner (100,100).
        g.Init_XyData(10, 0, 20, 10);
        int xp = 0, yp = 0, pat = 0, xs = 0, ys = 0, yl = 0, yh = 0;
        g.Set_StartDot(0, 0, ref xp, ref yp);
        Assert.True(g.ChkLineLR_Diagonal(20, 10));
        g.GetPatLR_Diagonal(ref pat, ref xs, ref xp, ref ys, ref yp, ref yl, ref yh);
        Assert.Equal(new[] { 0, 50, 100, 100 }, new[] { xs, ys, xp, yp });
    }

    [Fact]
    public void EachChannelKeepsItsOwnWaveAndScaleWhenSwitching()
    {
        FormHarness.Run(f =>
        {
            var a = f.Get<ComboBox>("LG_Wave_A_cmb");
            a.SelectedIndex = 4;
            Radio(f, "LG_Vscl_Fix_rb", "LG_Vscl_rb_Click");
            // Channel 1 was never changed, so it shows the defaults. Going back to channel 0 must
            // bring back index 4 and the fixed scale.
            PickCh(f, 1);
            Assert.Equal(1, a.SelectedIndex);
            Assert.True(f.Get<RadioButton>("LG_Vscl_Auto_rb").Checked);
            PickCh(f, 0);
            Assert.Equal(4, a.SelectedIndex);
            Assert.True(f.Get<RadioButton>("LG_Vscl_Fix_rb").Checked);
        });
    }

    [Fact]
    public void ScaleTextLeftBlankAtCloseKeepsTheStoredValueForTheNextStart()
    {
        FormHarness.Run(f =>
        {
            // The text is emptied without Enter or Leave, so no handler corrects it before the
            // closing handler saves. The next start must still show 0.
            f.Get<TextBox>("LG_Vscl_Fix_Lo_txt").Text = "";
            f.Call("MainForm_FormClosing", f, new FormClosingEventArgs(CloseReason.UserClosing, false));
        });
        FormHarness.Run(f => Assert.Equal("0", f.Get<TextBox>("LG_Vscl_Fix_Lo_txt").Text), true);
    }

    [Fact]
    public void ScaleTextsRevertOnBadInputAndTimeTextsAreNormalised()
    {
        FormHarness.Run(f =>
        {
            var hi = f.Get<TextBox>("LG_Vscl_Sel_Hi_txt");
            string before = hi.Text;
            f.Call("LG_InpLim_txt_Enter", hi, EventArgs.Empty);
            hi.Text = "-";
            f.Call("LG_InpLim_txt_Leave", hi, EventArgs.Empty);
            Assert.Equal(before, hi.Text);

            var tm = f.Get<TextBox>("LG_Hscl_New_txt");
            // Times are h:mm. 90 becomes 1:30. 0:00 is refused, so the previous 1:30 returns. 2:5
            // is padded to 2:05.
            foreach (var io in new[] { new[] { "90", "1:30" }, new[] { "0:00", "1:30" }, new[] { "2:5", "2:05" } })
            {
                f.Call("LG_Hscl_txt_Enter", tm, EventArgs.Empty);
                tm.Text = io[0];
                f.Call("LG_Hscl_txt_Leave", tm, EventArgs.Empty);
                Assert.Equal(io[1], tm.Text);
            }
            // The last time, 2:05, is 125 minutes, stored as 7500 seconds.
            Assert.Equal(125 * 60, f.Get<int[]>("s_LG_Hscl_dat")[1]);
        });
    }
}
