/*
 * Runs one preset slot through its whole cycle on the SE tab and checks the guards around it.
 * Channel state lives in arrays such as s_SE_Seq_Span_nud, indexed by channel. Writing copies one
 * index into a slot file, and reading fills another. The files a test makes are removed again, in
 * a finally block where an assert could stop the test first.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using VeltaRia;
using Xunit;

// Presets on the SE tab: write from one channel, read into another, delete. The buttons of a
// named slot ask Yes/No, so the tests use empty slots or the functions behind the box.
public class PresetTests
{
    static void Click(MainForm f, string handler, string button)
    {
        f.Call(handler, f.Get<Button>(button), EventArgs.Empty);
    }

    [Fact]
    public void WriteFromCh1ReadIntoCh3ThenDelete()
    {
        // These are declared outside the run so the finally block can delete both files.
        string file = null, pat = null;
        try
        {
            FormHarness.Run(f =>
            {
                var lst = f.Get<ListBox>("SE_Pre_Name_lst");
                var no = f.Get<Label[]>("s_SE_Pre_No_lbl");
                var span = f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud");
                var cyc = f.Get<NumericUpDown[]>("s_SE_Seq_Cycle_nud");
                var fpath = f.Get<string[,]>("s_SE_Pat_Fpath");
                // Slot index 7 shows as number 08, both in the list and in the channel labels.
                file = (string)f.Call("Get_PrisetFileName", 7);
                pat = f.Get<string>("s_Def_PatFd") + "\\preset_pt.csv";
                File.WriteAllText(pat, "");
                lst.SelectedIndex = 7;
                f.Get<TextBox[]>("s_SE_Pre_Name_txt")[0].Text = "run A";
                span[0].Value = 7;
                cyc[0].Value = 3;
                // The pattern file only has to exist. Its path goes into channel 1's entry of
                // s_SE_Pat_Fpath.
                fpath[0, 1] = pat;
                // One handler serves every Write button, and the button passed in picks the
                // channel.
                Click(f, "SE_Pre_Write_bt_Click", "SE_Pre_Write_1_bt");
                Assert.Equal("08 | run A", lst.Items[7]);
                Assert.Equal("08", no[0].Text);
                Assert.True(File.Exists(file));
                Assert.True(f.Get<Button>("SE_Pre_Read_3_bt").Enabled);

                Click(f, "SE_Pre_Read_bt_Click", "SE_Pre_Read_3_bt");
                Assert.Equal("run A", f.Get<TextBox[]>("s_SE_Pre_Name_txt")[2].Text);
                Assert.Equal("08", no[2].Text);
                Assert.Equal(new[] { 7m, 3m }, new[] { span[2].Value, cyc[2].Value });
                Assert.Equal(pat, fpath[2, 1]);
                // The pattern grid shows the file name without its folder or extension.
                Assert.Equal("preset_pt", f.Get<DataGridView[]>("s_SE_Pat_Tbl_dgv")[2][1, 1].Value);

                // What the delete button does after Yes: the slot loses its name and its file,
                // then the channels showing that preset number are cleared.
                lst.Items[7] = f.Call("SE_Get_Priset_Str", 7, "");
                f.Call("Delete_ExistsFiles", file);
                Click(f, "SE_Pre_NameDel_bt_Click", "SE_Pre_NameDel_bt");
                Assert.False(File.Exists(file));
                // Channels 1 and 3 both showed preset 08, so both lose the number.
                Assert.Equal(new[] { "", "" }, new[] { no[0].Text, no[2].Text });
                Assert.False(f.Get<Button>("SE_Pre_Read_1_bt").Enabled || f.Get<Button>("SE_Pre_NameDel_bt").Enabled);
            });
        }
        finally
        {
            if (file != null) { File.Delete(file); }
            if (pat != null) { File.Delete(pat); }
        }
    }

    [Fact]
    public void WriteStaysDisabledWhileTheNameIsEmpty()
    {
        FormHarness.Run(f =>
        {
            var txt = f.Get<TextBox>("SE_Pre_Name_2_txt");
            var bt = f.Get<Button>("SE_Pre_Write_2_bt");
            Assert.False(bt.Enabled);
            txt.Text = "   ";
            f.Call("SE_Pre_Name_txt_KeyUp", txt, new KeyEventArgs(Keys.Space));
            // A name made only of spaces still leaves Write disabled.
            Assert.False(bt.Enabled);
            txt.Text = "x";
            f.Call("SE_Pre_Name_txt_KeyUp", txt, new KeyEventArgs(Keys.X));
            Assert.True(bt.Enabled);
        });
    }

    [Fact]
    public void ReadingASlotWithoutFileFailsAndLeavesTheChannelInitialised()
    {
        FormHarness.Run(f =>
        {
            f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud")[1].Value = 9;
            File.Delete((string)f.Call("Get_PrisetFileName", 98));
            Assert.False((bool)f.Call("Load_PrisetFile", 98, 1));
            Assert.Equal(f.Get<string[]>("s_Run_Msg")[15], f.Get<string>("s_ReadErr_Msg"));
            // The failed read of a missing slot sets the read error to entry 15 of s_Run_Msg.
            // Channel 2's span goes back to its initial 1, not the 9 set before.
            Assert.Equal(1m, f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud")[1].Value);
        });
    }

    [Fact]
    public void OutOfRangeSpanIsReportedAndNotApplied()
    {
        FormHarness.Run(f =>
        {
            string file = (string)f.Call("Get_PrisetFileName", 97);
            File.WriteAllLines(file, new[] { "VeltaRia\t0\t101", "SQ_NAME\t0\tbig", "SQ_SPAN\t0\t10000", "SQ_CYCL\t0\t4" }, Encoding.UTF8);
            bool read = (bool)f.Call("Load_PrisetFile", 97, 1);
            File.Delete(file);
            // An out-of-range span does not fail the read. The message names the item and its
            // value, the span keeps its initial 1, and the valid cycle 4 is still applied.
            Assert.True(read);
            Assert.Equal("保存間隔 10000", f.Get<string>("s_ReadErr_Msg"));
            Assert.Equal(1m, f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud")[1].Value);
            Assert.Equal(4m, f.Get<NumericUpDown[]>("s_SE_Seq_Cycle_nud")[1].Value);
        });
    }
}
