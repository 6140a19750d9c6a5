/*
 * Edits the PE step table through its button handlers and checks each step as the string
 * PE_Get_StpTbl returns for it. Select and Press stand in for clicking a row and a button, and
 * NewTable builds the starting steps with them. The tests cover single-step and range editing, the
 * step limit, and the key and leave checks on the judge, CF and PF fields.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VeltaRia;
using Xunit;

// Pattern editor (PE tab): step table editing by step and by range, and the checks on the
// condition and judge fields.
public class PatternEditTests
{
    static DataGridView Grid(MainForm f) { return f.Get<DataGridView>("PE_StpDat_dgv"); }

    static string[] Rows(MainForm f)
    {
        // RowCount - 1 leaves out the last row, END, so only steps are returned. Each string holds
        // the step number, time, value, a ramp mark that is blank when off, and ON.
        return Enumerable.Range(0, Grid(f).RowCount - 1).Select(i => (string)f.Call("PE_Get_StpTbl", i)).ToArray();
    }

    static void Select(MainForm f, int row)
    {
        Grid(f).CurrentCell = Grid(f)[0, row];
        f.Call("PE_StpDat_dgv_Click", Grid(f), EventArgs.Empty);
    }

    static void Press(MainForm f, string button)
    {
        f.Call(button + "_Click", null, EventArgs.Empty);
    }

    // A new table, then steps inserted before END from the work area.
    static void NewTable(MainForm f, params string[] steps)
    {
        Press(f, "PE_NewTbl_bt");
        // Row 0 of a new table is END. Keeping it current puts each insert before END, so the
        // steps come out in argument order.
        Select(f, 0);
        foreach (string s in steps)
        {
            // Each step string holds time, value and ramp. Only the exact text ON ticks the ramp
            // box, so "5,2," leaves it clear.
            string[] v = s.Split(',');
            f.Get<TextBox>("PE_Stp_Time_txt").Text = v[0];
            f.Get<TextBox>("PE_Stp_Val_txt").Text = v[1];
            f.Get<CheckBox>("PE_Stp_Ramp_chk").Checked = v[2] == "ON";
            Press(f, "PE_Edit_Ins_bt");
        }
    }

    [Fact]
    public void NewTableThenStepInsertReadOverwriteDelete()
    {
        FormHarness.Run(f =>
        {
            NewTable(f, "5,2,", "7,3,ON");
            Assert.Equal(new[] { "1,5,2,,ON", "2,7,3,ON,ON" }, Rows(f));
            Assert.False(f.Get<Button>("PE_Edit_Read_bt").Enabled);
            Select(f, 0);
            Press(f, "PE_Edit_Read_bt");
            Assert.Equal(new[] { "5", "2" }, new[] { f.Get<TextBox>("PE_Stp_Time_txt").Text, f.Get<TextBox>("PE_Stp_Val_txt").Text });
            Assert.False(f.Get<CheckBox>("PE_Stp_Ramp_chk").Checked);
            f.Get<TextBox>("PE_Stp_Val_txt").Text = "4";
            Press(f, "PE_Edit_Over_bt");
            Assert.Equal("1,5,4,,ON", Rows(f)[0]);
            Press(f, "PE_Edit_Del_bt");
            Assert.Equal(new[] { "1,7,3,ON,ON" }, Rows(f));
            Press(f, "PE_NewTbl_bt");
            Assert.Empty(Rows(f));
            Assert.Equal("END", Grid(f)[0, 0].Value);
        });
    }

    [Fact]
    public void MinuteTimeEditReadsAndWritesBackAStepTimeBelowOne()
    {
        FormHarness.Run(f =>
        {
            f.Get<ComboBox>("PE_Set_Time_cmb").SelectedIndex = 1;  // m
            NewTable(f, "0.5,2,");
            f.Get<CheckBox>("PE_Stp_EdTime_chk").Checked = true;
            Select(f, 0);
            Press(f, "PE_Edit_Read_bt");
            // The minute edit shows the stored 0.5 as 0:00.5. Overwriting without a change must
            // write back exactly 0.5.
            Assert.Equal("0:00.5", f.Get<TextBox>("PE_Stp_Time_txt").Text);
            Press(f, "PE_Edit_Over_bt");
            Assert.Equal("1,0.5,2,,ON", Rows(f)[0]);
        });
    }

    [Fact]
    public void RangeCopyPastesAboveTheSelectionInTableOrderAndRangeDeleteRemovesRows()
    {
        FormHarness.Run(f =>
        {
            NewTable(f, "1,1,", "2,2,", "3,3,");
            f.Get<CheckBox>("PE_Range_Ope_chk").Checked = true;
            Assert.False(f.Get<GroupBox>("PE_EditArea_grp").Enabled || f.Get<Button>("PE_Range_Paste_bt").Enabled);
            Grid(f).ClearSelection();
            Grid(f).Rows[1].Selected = true;
            Grid(f).Rows[0].Selected = true;
            Press(f, "PE_Range_Copy_bt");
            Assert.True(f.Get<Button>("PE_Range_Paste_bt").Enabled);
            Select(f, 3);
            // Rows 1 and 0 were picked in that order, yet the paste keeps table order. Row 3 is
            // END, so the copies become steps 4 and 5 above it.
            Press(f, "PE_Range_Paste_bt");
            Assert.Equal(new[] { "1,1,1,,ON", "2,2,2,,ON", "3,3,3,,ON", "4,1,1,,ON", "5,2,2,,ON" }, Rows(f));
            Grid(f).ClearSelection();
            Grid(f).Rows[2].Selected = true;
            Grid(f).Rows[1].Selected = true;
            Grid(f).Rows[5].Selected = true;
            // Row 5 is END here and survives. Rows 1 and 2 go, and the old steps 4 and 5 move up
            // as 2 and 3.
            Press(f, "PE_Range_Del_bt");
            Assert.Equal(new[] { "1,1,1,,ON", "2,1,1,,ON", "3,2,2,,ON", }, Rows(f));
            f.Get<CheckBox>("PE_Range_Ope_chk").Checked = false;
            Assert.True(f.Get<GroupBox>("PE_EditArea_grp").Enabled);
        });
    }

    [Fact]
    public void InsertStopsAtTheStepLimit()
    {
        FormHarness.Run(f =>
        {
            NewTable(f, Enumerable.Repeat("1,1,", 99).ToArray());
            Assert.True(f.Get<Button>("PE_Edit_Ins_bt").Enabled);
            Press(f, "PE_Edit_Ins_bt");
            // 99 inserts leave the button on. The 100th insert reaches the limit and turns it off.
            Assert.Equal(100, Rows(f).Length);
            Assert.False(f.Get<Button>("PE_Edit_Ins_bt").Enabled);
        });
    }

    [Fact]
    public void JudgeFieldsTakeOneNumberAndFallBackToZero()
    {
        FormHarness.Run(f =>
        {
            var txt = f.Get<TextBox>("PE_Jdg_P_Hi_txt");
            txt.Text = "1.5";
            foreach (char c in "x.-")
            {
                var e = new KeyPressEventArgs(c);
                f.Call("PE_Jdg_HiLo_txt_KeyPress", txt, e);
                // With 1.5 in the box, the letter, a second dot and the minus sign are all
                // refused.
                Assert.True(e.Handled, c.ToString());
            }
            txt.Text = "1.5.";
            f.Call("PE_Jdg_HiLo_txt_Leave", txt, EventArgs.Empty);
            Assert.Equal("0", txt.Text);
        });
    }

    [Fact]
    public void CfAndPfAreClampedToTheirRangesWhenLeft()
    {
        FormHarness.Run(f =>
        {
            var cf = f.Get<TextBox>("PE_Set_CcCF_txt");
            var pf = f.Get<TextBox>("PE_Set_CcPF_txt");
            var seen = new[] { "7", "1", "x" }.Select(v => { cf.Text = v; f.Call("PE_Set_CcCF_txt_Leave", cf, EventArgs.Empty); return cf.Text; })
                .Concat(new[] { "-0.005", "-3", "0", "0.5" }.Select(v => { pf.Text = v; f.Call("PE_Set_CcPF_txt_Leave", pf, EventArgs.Empty); return pf.Text; }));
            // CF stays within 1.4 and 5.0 with one decimal: 7 gives 5.0, and both 1 and x give
            // 1.4. PF keeps its sign, with a size from 0.01 to 1.00 and two decimals: -0.005 gives
            // -0.01, -3 gives -1.00, and 0 gives 0.01.
            Assert.Equal(new[] { "5.0", "1.4", "1.4", "-0.01", "-1.00", "0.01", "0.50" }, seen.ToArray());
            var e = new KeyPressEventArgs('-');
            f.Call("PE_Set_CcPF_txt_KeyPress", pf, e);
            // The box holds 0.50 here, so a minus is accepted. Once the text already has one,
            // another is refused.
            Assert.False(e.Handled);
            pf.Text = "-0.5";
            f.Call("PE_Set_CcPF_txt_KeyPress", pf, e = new KeyPressEventArgs('-'));
            Assert.True(e.Handled);
        });
    }
}
