using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using VeltaRia;
using Xunit;
using static CommTaskTests;

// Sequences (SE tab): pattern files loaded into the slots, Start/Stop through the tab's own
// handlers against the stand-in load, and the CSV data files they leave.
public class SequenceTests : IDisposable
{
    const string CC = "CC,-1,1.4,1.00,0";
    const string NoJdg = "-1,-1,-1,-1,-1,-1";

    // Each test gets its own folders (other test runs may use /tmp at the same time).
    readonly string root = Path.Combine(Path.GetTempPath(), "seqtest-" + Guid.NewGuid().ToString("N"));
    public void Dispose() { try { Directory.Delete(root, true); } catch (IOException) { } }
    string Fresh(string name) { return Directory.CreateDirectory(Path.Combine(root, name)).FullName; }

    // A pattern file in the format the PE tab saves (seconds, 1 cycle).
    static string Pat(string dir, string name, string row2, string jdg, params string[] steps)
    {
        string path = Path.Combine(dir, name + ".csv");
        File.WriteAllLines(path, new[] { "DRAVEVIK_EasyPat,F1,s,1", row2, "0,0,-1", jdg, "Time,Value,Ramp,Input" }.Concat(steps), Encoding.GetEncoding(932));
        return path;
    }

    // Picks the files into CH 1's slots (as the slot dialog does) and presses Load.
    static LdDat_cls Load(MainForm f, params string[] files)
    {
        var slots = f.Get<string[,]>("s_SE_Pat_Fpath");
        for (int i = 0; i < 7; i++) { slots[0, i] = i < files.Length ? files[i] : ""; }
        Click(f, "SE_Prog_Load_bt_Click", "SE_Prog_Load_1_bt");
        return Unit(f, 0);
    }

    // Start on CH 1 with a save interval of span s into data; the Yes/No box is answered by Boxes.
    static void Start(MainForm f, string data, int cycles, int span = 1)
    {
        f.Get<ComboBox>("SE_Data_Folder_cmb").Text = data;
        f.Get<NumericUpDown[]>("s_SE_Seq_Span_nud")[0].Value = span;
        f.Get<NumericUpDown[]>("s_SE_Seq_Cycle_nud")[0].Value = cycles;
        Click(f, "SE_Exe_Start_bt_Click", "SE_Exe_Start_1_bt");
    }

    // Waits while the form's messages (and so its timer, OnTimer) are processed.
    static bool Pump(Func<bool> cond, int ms) { return Wait(() => { Application.DoEvents(); return cond(); }, ms); }

    // The message log, whether OnTimer has already moved the task's lines into it or not.
    static bool InLog(MainForm f, string s) { return f.Get<List<string>>("s_SL_MassLog").Any(x => x.Contains(s)) || Logged(f, s); }

    static string[] Csv(string dir) { return Directory.Exists(dir) ? Directory.GetFiles(dir, "*_CH01_*.csv") : new string[0]; }

    // Runs body with CH 1 open at the stand-in; leftover temp CSV files are removed afterwards so a
    // failed run does not stop the next form's start with a message box.
    static void RunOpen(Action<MainForm, LdDat_cls, Sim> body)
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            string tmp = null;
            Run(f =>
            {
                tmp = f.Get<string>("s_TmpForder");
                body(f, Open(f, 0, "127.0.0.1", sim), sim);
            });
            foreach (string p in Csv(tmp)) { File.Delete(p); }
        }
    }

    [Fact]
    public void Run_LoadsTwoPatternsRunsTwoCyclesEndsWithEnd_WritesCsvPerSecond()
    {
        string dir = Fresh("run"), data = Fresh("run_data");
        RunOpen((f, ld, sim) =>
        {
            // CSV columns ticked on the CS tab: SEQ Cyc, PAT No, STEP No, current, PF; header on.
            var cols = f.Get<DataGridView>("CS_CsvDat_dgv");
            for (int c = 2; c <= 14; c++) { cols[c, 0].Value = new[] { 2, 3, 5, 7, 9 }.Contains(c); }
            f.Get<DataGridView>("CS_CsvOpt_dgv")[0, 0].Value = true;
            Load(f, Pat(dir, "pa", CC, NoJdg, "1,1.5,0,1", "1,2,0,1"), Pat(dir, "pb", CC, NoJdg, "1,0.5,0,1"));
            Assert.True(ld.g_ProgEnb);
            Assert.Equal(new[] { 2, 1, 0 }, ld.g_ProgStep.Take(3).Select(s => s.Count));
            // A stop confirmed after an earlier run had ended does not end this one.
            ld.Request_SeqStop();
            Start(f, data, 2);

            int row = f.Get<int[]>("s_MO_Info_Col")[0];
            var info = f.Get<string[,]>("s_MO_Info_dat");
            Assert.True(Pump(() => info[row, 7] == "1" && info[row, 9] == "2 / 2", 5000), "step 2 of pattern 1 not shown");
            Assert.Equal(new[] { "RUN", "1 / 2", "1 / 1" }, new[] { info[row, 5], info[row, 6], info[row, 8] });
            Assert.Matches(@"^0:00:0\d$", info[row, 10]);
            Assert.Equal(0x400, ld.b_ProcState & 0xF00);
            // The rows are already in the temp file while the run goes on (OnTimer drains the buffer).
            Assert.True(Pump(() => Csv(f.Get<string>("s_TmpForder")).Length == 1, 2000), "no temp CSV during the run");

            Assert.True(Pump(() => InLog(f, "CH 1 : ◆ シーケンス終了  End"), 15000), "run did not end");
            Assert.True(Pump(() => ld.b_ProcState == 0x300 && Csv(Path.Combine(data, "CH-01")).Length == 1, 3000));
            Assert.True(InLog(f, "CH 1 : ● シーケンス開始") && InLog(f, "CH 1 : SEQ Cyc 2, PAT No 2,  MODE：CC"));
            Assert.Equal(new[] { 1, 2, 2, 2, 1 }, new[] { "MODE CC", "CC:A 1.5", "CC:A 2", "CC:A 0.5", "LOAD ON" }.Select(c => sim.Count("127.0.0.1 <- " + c)));

            string[] lines = File.ReadAllLines(Csv(Path.Combine(data, "CH-01"))[0], Encoding.GetEncoding(932));
            int h = Array.IndexOf(lines, "経過秒,SEQ Cyc,PAT No,STEP No,電流[A],PF,備考");
            Assert.True(h > 0, "header line missing");
            Assert.StartsWith("開始日時,", lines[h - 2]);
            string[] rows = lines.Skip(h + 1).ToArray();
            Assert.InRange(rows.Length, 7, 10);
            Assert.Equal(Enumerable.Range(0, rows.Length).Select(i => i.ToString()), rows.Select(r => r.Split(',')[0]));
            Assert.Contains("1,2,1,0.5,1,", rows.Select(r => r.Substring(r.IndexOf(',') + 1)));
            Assert.EndsWith(",2,2,1,0.5,1,End", rows.Last());
        });
    }

    // Slip: interval 2 keeps one data row in two (0, 2, 4 s); the End row is always written.
    [Fact]
    public void Run_SaveInterval2_KeepsOneRowInTwo()
    {
        string dir = Fresh("span"), data = Fresh("span_data");
        RunOpen((f, ld, sim) =>
        {
            f.Get<DataGridView>("CS_CsvOpt_dgv")[0, 0].Value = true;
            Load(f, Pat(dir, "p", CC, NoJdg, "7,1,0,1"));
            Start(f, data, 1, 2);
            Assert.True(Pump(() => InLog(f, "CH 1 : ◆ シーケンス終了  End") && Csv(Path.Combine(data, "CH-01")).Length == 1, 14000));
            string[] lines = File.ReadAllLines(Csv(Path.Combine(data, "CH-01"))[0], Encoding.GetEncoding(932));
            string[] rows = lines.SkipWhile(l => !l.StartsWith("経過秒,")).Skip(1).ToArray();
            Assert.EndsWith(",End", rows.Last());
            Assert.Equal(new[] { "0", "2", "4", "6" }, rows.Take(rows.Length - 1).Take(4).Select(r => r.Split(',')[0]));
        });
    }

    [Fact]
    public void Stop_EndsTheRunWithStop_CsvClosedAtFormClose()
    {
        string dir = Fresh("stop"), data = Fresh("stop_data");
        RunOpen((f, ld, sim) =>
        {
            Load(f, Pat(dir, "long", CC, NoJdg, "20,1,0,1"));
            Start(f, data, 1);
            Assert.True(Wait(() => ld.g_Now_Etime >= 5, 9000), "run did not start");
            Click(f, "SE_Exe_Stop_bt_Click", "SE_Exe_Stop_1_bt");
            Assert.True(Wait(() => !ld.g_MsLog_Enb && Logged(f, "CH 1 : ◆ シーケンス終了  Stop"), 3000));
            Assert.Equal(1, sim.Count("127.0.0.1 <- LOAD OFF"));
            // Nothing pumped the timer: the close writes the buffered rows and moves the file.
            f.Call("MainForm_FormClosing", f, new FormClosingEventArgs(CloseReason.UserClosing, false));
            string[] files = Csv(Path.Combine(data, "CH-01"));
            Assert.Single(files);
            Assert.EndsWith(",Stop", File.ReadAllLines(files[0]).Last());
            Assert.Empty(Csv(f.Get<string>("s_TmpForder")));
        });
    }

    [Fact]
    public void Judge_CurrentAboveTheLimit_EndsWithCHi()
    {
        string dir = Fresh("judge"), data = Fresh("judge_data");
        RunOpen((f, ld, sim) =>
        {
            Load(f, Pat(dir, "jdg", CC, "-1,-1,-1,0.5,-1,-1", "20,1,0,1"));
            Start(f, data, 1);
            Assert.True(Wait(() => Logged(f, "CH 1 : ◆ シーケンス終了  C_Hi"), 6000));
            Assert.True(Wait(() => ld.b_ProcState == 0x300, 2000));
            Assert.Equal(1, sim.Count("127.0.0.1 <- LOAD OFF"));
            Assert.Equal("C_Hi", f.Get<string[,]>("s_MO_Info_dat")[f.Get<int[]>("s_MO_Info_Col")[0], 5]);
        });
    }

    [Fact]
    public void ModeChange_CcThenCp_SwitchesTheLoadOffAndOnAgain()
    {
        string dir = Fresh("mode"), data = Fresh("mode_data");
        RunOpen((f, ld, sim) =>
        {
            Load(f, Pat(dir, "cc", CC, NoJdg, "1,1.5,0,1"), Pat(dir, "cp", "CP,-1,1.4,1.00,3", NoJdg, "1,300,0,1"));
            Start(f, data, 1);
            Assert.True(Wait(() => sim.Count("<- MODE CP") == 1, 6000), "CP not set");
            Assert.Equal(new[] { 1, 1 }, new[] { sim.Count("<- LOAD ON"), sim.Count("<- LOAD OFF") });
            Assert.True(Wait(() => sim.Count("<- LOAD ON") == 2 && sim.Count("<- CP:A 300") == 1 && sim.Count("<- CPRSP 3") == 1, 3000));
            Assert.True(Wait(() => Logged(f, "CH 1 : ◆ シーケンス終了  End"), 4000));
            Assert.True(Logged(f, "CH 1 : SEQ Cyc 1, PAT No 2,  MODE：CP"));
            // The new mode is set inside the run: no second start and no extra LOAD ON.
            Assert.Single(f.Get<ConcurrentQueue<KeyValuePair<int, string>>>("s_LogQueue").Where(kv => kv.Value.Contains("● シーケンス開始")));
            Assert.Equal(2, sim.Count("<- LOAD ON"));
        });
    }

    [Fact]
    public void Start_MovesCsvLeftInTempToDataFolderAsErr_WithMessage()
    {
        string data = Fresh("err_data");
        string tmp = null;
        Run(f =>
        {
            f.Get<ComboBox>("SE_Data_Folder_cmb").Text = data;
            f.Call("Save_StgFile");
            tmp = f.Get<string>("s_TmpForder");
        });
        File.WriteAllText(Path.Combine(tmp, "20990101_000000_CH01_HS_000.csv"), "0,1\r\n");
        FormHarness.Run(f => { }, true);
        Assert.True(File.Exists(Path.Combine(data, "Err-20990101_000000_CH01_HS_000.csv")));
        Assert.Empty(Csv(tmp));
        Assert.Contains("一時フォルダに残っていたCSVファイルをデータフォルダへ移動しました\r\n\u3000Err-20990101_000000_CH01_HS_000.csv", FormHarness.Shown.All());
    }

    // Presses Load with the files in CH 1's slots; the program must stay unloaded. Returns the
    // message shown.
    static string LoadError(params string[] files)
    {
        Run(f => Assert.False(Load(f, files).g_ProgEnb));
        return FormHarness.Shown.All();
    }

    // Slip: a pattern without steps must give the "no steps" message.
    [Fact]
    public void Load_PatternWithoutSteps_GivesNoStepsMessage()
    {
        Assert.Contains("実行できるステップがありません", LoadError(Pat(Fresh("nosteps"), "empty", CC, NoJdg)));
    }

    // Slip: a step with too few fields names the pattern and the step, not a header field.
    [Fact]
    public void Load_StepWithTooFewFields_GivesStepMessage()
    {
        Assert.Contains("[ パターン 2 ]\r\n\u3000Step 1\u3000項目数 : 書式が違います", LoadError("", Pat(Fresh("badstep"), "bad", CC, NoJdg, "1,2")));
    }
}
