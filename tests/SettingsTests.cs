/*
 * Tests settings by starting the program, changing values, running the closing handler and
 * starting again. Some tests instead write a settings file by hand before a start. StgPath starts
 * the form only to ask for the file path, and StartWith then writes the lines and runs the body on
 * the next start. The last test checks that the program's folders are made beside its assembly.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VeltaRia;
using Xunit;

// Settings file (Get_SystemFileName(0)): written by Save_StgFile when End closes the program and
// read line by line through Read_StgFile at the next start. Each test removes the file it leaves.
public class SettingsTests
{
    static string StgPath()
    {
        string path = null;
        // This short start is needed only to ask the form for the path.
        FormHarness.Run(f => path = (string)f.Call("Get_SystemFileName", 0));
        return path;
    }

    // Starts the program on a settings file holding the given lines.
    static void StartWith(string[] lines, Action<MainForm> body)
    {
        string stg = StgPath();
        try
        {
            File.WriteAllLines(stg, lines, Encoding.UTF8);
            FormHarness.Run(body, true);
        }
        finally { File.Delete(stg); }
    }

    static string[] Rows(MainForm f)
    {
        var dgv = f.Get<DataGridView>("PE_StpDat_dgv");
        // RowCount - 1 leaves out END, so only the inserted steps are compared.
        var rows = new string[dgv.RowCount - 1];
        for (int i = 0; i < rows.Length; i++) { rows[i] = (string)f.Call("PE_Get_StpTbl", i); }
        return rows;
    }

    [Fact]
    public void ValuesChangedOnCpSePeCsAreBackAfterEndAndNextStart()
    {
        string stg = null;
        try
        {
            FormHarness.Run(f =>
            {
                // The path is taken inside the first run so the finally block can still delete the
                // file if an assert fails.
                stg = (string)f.Call("Get_SystemFileName", 0);
                f.Get<ComboBox[]>("s_CP_S_Mode_cmb")[1].Text = "CR";
                f.Get<TextBox[]>("s_CP_S_Mval_txt")[1].Text = "12.5";
                f.Get<NumericUpDown[]>("s_CP_S_Toff_nud")[3].Value = 7;
                f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud")[2].Value = 30;
                f.Get<Label[]>("s_SE_Pre_No_lbl")[2].Text = "04";
                f.Get<TextBox[]>("s_SE_Pre_Name_txt")[2].Text = "run";
                f.Get<NumericUpDown>("PE_Set_Cycle_nud").Value = 5;
                f.Get<TextBox>("PE_Stp_Time_txt").Text = "3";
                f.Get<TextBox>("PE_Stp_Val_txt").Text = "2.5";
                f.Get<CheckBox>("PE_Stp_Ramp_chk").Checked = true;
                var pe = f.Get<DataGridView>("PE_StpDat_dgv");
                // The new step is inserted before row 0, so after the restart it is the only step,
                // numbered 1.
                pe.CurrentCell = pe[0, 0];
                f.Call("PE_Edit_Ins_bt_Click", null, EventArgs.Empty);
                f.Get<CheckBox>("CS_3P_CsvItem_chk").Checked = true;
                f.Get<DataGridView>("CS_Func_dgv")[5, 3].Value = "10";
                f.Get<DataGridView>("CS_CsvDat_dgv")[2, 1].Value = true;
                f.Call("MainForm_FormClosing", f, new FormClosingEventArgs(CloseReason.UserClosing, false));
            });
            FormHarness.Run(f =>
            {
                // Channel 0 was not touched and must stay CC, which shows the change to channel 1
                // kept to its own index.
                Assert.Equal("CC", f.Get<ComboBox[]>("s_CP_S_Mode_cmb")[0].Text);
                Assert.Equal("CR", f.Get<ComboBox[]>("s_CP_S_Mode_cmb")[1].Text);
                Assert.Equal("12.5", f.Get<TextBox[]>("s_CP_S_Mval_txt")[1].Text);
                Assert.Equal(7m, f.Get<NumericUpDown[]>("s_CP_S_Toff_nud")[3].Value);
                // The preset number survives the span line read after it (s_BootInit).
                Assert.Equal("04", f.Get<Label[]>("s_SE_Pre_No_lbl")[2].Text);
                Assert.Equal("run", f.Get<TextBox[]>("s_SE_Pre_Name_txt")[2].Text);
                Assert.Equal(30m, f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud")[2].Value);
                Assert.Equal(5m, f.Get<NumericUpDown>("PE_Set_Cycle_nud").Value);
                Assert.Equal(new[] { "1,3,2.5,ON,ON" }, Rows(f));
                Assert.True(f.Get<Button>("PE_Edit_Read_bt").Enabled);
                Assert.True(f.Get<CheckBox>("CS_3P_CsvItem_chk").Checked);
                Assert.Equal("10", "" + f.Get<DataGridView>("CS_Func_dgv")[5, 3].Value);
                var csv = f.Get<DataGridView>("CS_CsvDat_dgv");
                // Row 0 stays unchecked; only the ticked row 1 comes back True.
                Assert.Equal(new[] { "False", "True" }, new[] { "" + csv[2, 0].Value, "" + csv[2, 1].Value });
            }, true);
        }
        finally { if (stg != null) { File.Delete(stg); } }
    }

    [Fact]
    public void BlankAndShortLinesAreSkippedAndTheLinesAfterThemStillApply()
    {
        // Only channel index 2 takes 4.5, so the three-field WORK_NO line picked it and the
        // two-field WORK_NO 3 was skipped, leaving index 3 at 0. The two-field CP_MODE line is
        // skipped too, so the mode stays CC. The bare CP_SVAL line does not stop the full line
        // after it.
        StartWith(new[] { "VeltaRia\t1.01\t101", "", "WORK_NO\t0\t2", "   ", "WORK_NO\t3", "CP_MODE\tCR", "CP_SVAL", "CP_SVAL\t0\t4.5" }, f =>
        {
            Assert.Equal("4.5", f.Get<TextBox[]>("s_CP_S_Mval_txt")[2].Text);
            Assert.Equal("0", f.Get<TextBox[]>("s_CP_S_Mval_txt")[3].Text);
            Assert.Equal("CC", f.Get<ComboBox[]>("s_CP_S_Mode_cmb")[2].Text);
        });
    }

    [Fact]
    public void MasterReadFromTheFileSetsTheMonitorColumnsAtStart()
    {
        StartWith(new[] { "VeltaRia\t1.01\t101", "CS_MAST\t1\t三相" }, f =>
        {
            int[] col = f.Get<int[]>("s_MO_Moni_Col");
            var moni = f.Get<DataGridView>("MO_Moni_dgv");
            // Master 1 sets only entry 1 of s_CS_MastCode. The monitor column for entry 1 is shown
            // and the one for entry 0 is hidden, each found two past its s_MO_Moni_Col value.
            Assert.Equal(new[] { 0, 1, 0, 0 }, f.Get<int[]>("s_CS_MastCode"));
            Assert.True(moni.Columns[col[1] + 2].Visible);
            Assert.False(moni.Columns[col[0] + 2].Visible);
        });
    }

    [Fact]
    public void MissingFoldersAreMadeUnderTheProgramFolderAtStart()
    {
        string dir = Path.GetDirectoryName(typeof(MainForm).Assembly.Location);
        string preset = Path.Combine(dir, "Preset");
        // The Preset folder is removed first so the start has to make it again. The other folders
        // are only checked.
        if (Directory.Exists(preset)) { Directory.Delete(preset); }
        FormHarness.Run(f => { });
        foreach (string name in new[] { "System", "Preset", "SetPat", "Data", "Temp" })
        {
            Assert.True(Directory.Exists(Path.Combine(dir, name)), name);
        }
    }
}
