/*
 * Builds one fixed pattern through the editor's own routines, then checks the file Save_PatFile
 * writes. It also checks that Load_PattFile brings the same steps and conditions back after both
 * are reset. The last checks cover the preview points, the total time, and the refusal of letters
 * in the step fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using VeltaRia;
using Xunit;

// Pattern editor (PE tab): save, read back, wave preview, key check.
public class PatternEditorTests
{
    // A CC pattern, 2 cycles in seconds, with a ramp step and an input-off step.
    static void MakePattern(MainForm f)
    {
        f.Call("PE_NewTbl_bt_Click", null, EventArgs.Empty);
        f.Get<NumericUpDown>("PE_Set_Cycle_nud").Value = 2;
        f.Get<CheckBox>("PE_Jdg_C_Lo_chk").Checked = true;
        f.Get<TextBox>("PE_Jdg_C_Lo_txt").Text = "0.05";
        // Clearing removes the END row of the new table. PE_Add_LastStep puts it back after the
        // four steps and PE_Set_Stp_RowNo numbers them, so both must come last.
        f.Get<DataGridView>("PE_StpDat_dgv").Rows.Clear();
        // The arguments are time, value, ramp and input, in the order the saved step lines show
        // them.
        f.Call("Manu_StpDat_Add", "2", "1.5", false, true);
        f.Call("Manu_StpDat_Add", "3", "2", true, true);
        f.Call("Manu_StpDat_Add", "1", "5", false, false);
        f.Call("Manu_StpDat_Add", "4", "1", false, true);
        f.Call("PE_Add_LastStep");
        f.Call("PE_Set_Stp_RowNo");
    }

    static string[] Steps(MainForm f)
    {
        var dgv = f.Get<DataGridView>("PE_StpDat_dgv");
        return dgv.Rows.Cast<DataGridViewRow>().Select(r =>
            string.Join(",", r.Cells.Cast<DataGridViewCell>().Select(c => "" + c.Value))).ToArray();
    }

    [Fact]
    public void SaveWritesHeaderConditionsCaptionAndSteps()
    {
        string path = Path.Combine(Path.GetTempPath(), "pe_save.csv");
        FormHarness.Run(f =>
        {
            MakePattern(f);
            Assert.True((bool)f.Call("Save_PatFile", path));
        });
        // The cycle count 2 ends the header, and the 0.05 low C judge sits in the fourth line
        // among -1 entries. Each step's ramp and input flags are written as 0 or 1.
        Assert.Equal(new[] {
            "DRAVEVIK_EasyPat,F1,s,2", "CC,-1,1.4,1.00,0", "0,0,-1", "-1,-1,0.05,-1,-1,-1",
            "Time,Value,Ramp,Input", "2,1.5,0,1", "3,2,1,1", "1,5,0,0", "4,1,0,1" },
            File.ReadAllLines(path, Encoding.GetEncoding(932)));
    }

    [Fact]
    public void SavedFileLoadsBackIntoTheEditor()
    {
        string path = Path.Combine(Path.GetTempPath(), "pe_load.csv");
        FormHarness.Run(f =>
        {
            MakePattern(f);
            string[] saved = Steps(f);
            f.Call("Save_PatFile", path);
            f.Call("PE_NewTbl_bt_Click", null, EventArgs.Empty);
            // Both resets run first, so only the load can restore the cycle count and the judge.
            f.Call("PE_Set_Init_bt_Click", null, EventArgs.Empty);
            Assert.True((bool)f.Call("Load_PattFile", path));
            Assert.Equal(saved, Steps(f));
            Assert.Equal(2m, f.Get<NumericUpDown>("PE_Set_Cycle_nud").Value);
            Assert.True(f.Get<CheckBox>("PE_Jdg_C_Lo_chk").Checked);
            Assert.Equal("0.05", f.Get<TextBox>("PE_Jdg_C_Lo_txt").Text);
        });
    }

    [Fact]
    public void WavePreviewDrawsRampAndOffStepsAndNewTableClearsIt()
    {
        FormHarness.Run(f =>
        {
            MakePattern(f);
            f.Call("PE_WaveGraph_bt_Click", null, EventArgs.Empty);
            var pts = f.Get<Chart>("PE_Wave_chart").Series[0].Points;
            // From (0,0) the first step jumps to 1.5 and holds it for 2 s. The ramp then climbs to
            // 2 by 5 s, and the off step drops to 0 until 6 s. The last step holds 1 until 10 s,
            // and two cycles of 10 s give 20 s.
            Assert.Equal(new[] { "0:0", "0:1.5", "2:1.5", "5:2", "5:0", "6:0", "6:1", "10:1" },
                pts.Select(p => p.XValue + ":" + p.YValues[0]).ToArray());
            Assert.Equal("20 s", f.Get<Label>("PE_TestTime_lbl").Text);
            f.Call("PE_NewTbl_bt_Click", null, EventArgs.Empty);
            // pts was taken before the reset, so the new table clears that same point collection.
            Assert.Empty(pts);
            Assert.Equal("", f.Get<Label>("PE_TestTime_lbl").Text);
        });
    }

    [Fact]
    public void LetterIsRefusedInStepTimeAndValue()
    {
        FormHarness.Run(f =>
        {
            foreach (string name in new[] { "PE_Stp_Time_txt_KeyPress", "PE_Stp_Val_txt_KeyPress" })
            {
                var e = new KeyPressEventArgs('a');
                f.Call(name, f.Get<TextBox>("PE_Stp_Time_txt"), e);
                Assert.True(e.Handled);
            }
        });
    }
}
