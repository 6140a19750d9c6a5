/*
 * Drives the program's MainForm communication task against a LoadSim process on loopback
 * addresses. Each test opens units, presses buttons by calling their handlers, and polls both the
 * form's state and the command lines LoadSim prints. Sim reserves a port, starts LoadSim under
 * mono and gathers its output. Wait is the polling loop behind every check, and Run makes sure
 * Bk_Task_CloseAll follows each body. The helpers are internal so that the other test classes
 * reuse them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using VeltaRia;
using Xunit;

// The communication task (Bk_Task_*, Tcp_Com) run by the program's own MainForm against the
// stand-in load stubs/LoadSim, started as a process on loopback addresses and a free port.
public class CommTaskTests
{
    const string Model = "DRAVEVIK182-351";

    internal sealed class Sim : IDisposable
    {
        public readonly int Port;
        public readonly Process Proc;
        readonly List<string> lines = new List<string>();

        public Sim(params string[] units)
        {
            // Binding port 0 makes the OS pick a free port. The listener is stopped at once so
            // that LoadSim can bind that port itself.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs parent folders from the test output folder until the LoadSim build is found.
            // TrimEnd('/') makes GetDirectoryName drop the last folder instead of only a trailing
            // slash.
            while (!File.Exists(Path.Combine(dir, "stubs/LoadSim/bin/Debug/net48/LoadSim.exe"))) { dir = Path.GetDirectoryName(dir.TrimEnd('/')); }
            var si = new ProcessStartInfo("mono", Path.Combine(dir, "stubs/LoadSim/bin/Debug/net48/LoadSim.exe") + " --port " + Port + " " + string.Join(" ", units))
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            Proc = Process.Start(si);
            // Lines arrive on another thread while Count reads them on the test thread, hence the
            // lock. A null Data marks the end of the stream and is dropped.
            Proc.OutputDataReceived += (s, e) => { if (e.Data != null) { lock (lines) { lines.Add(e.Data); } } };
            Proc.BeginOutputReadLine();
            Assert.True(Wait(() => Count("ready") > 0, 10000), "LoadSim did not start");
        }
        public int Count(string s) { lock (lines) { return lines.Count(x => x.Contains(s)); } }
        public void Send(string cmd) { Proc.StandardInput.WriteLine(cmd); Proc.StandardInput.Flush(); }
        public void Dispose() { try { Proc.Kill(); } catch (InvalidOperationException) { } Proc.Dispose(); }
    }

    /// <summary>
    /// Checks the condition before the first sleep, so a condition that already holds returns at
    /// once. Otherwise it retries every 20 ms and gives false once more than ms milliseconds have
    /// passed.
    /// </summary>
    internal static bool Wait(Func<bool> cond, int ms)
    {
        var sw = Stopwatch.StartNew();
        while (!cond()) { if (sw.ElapsedMilliseconds > ms) { return false; } System.Threading.Thread.Sleep(20); }
        return true;
    }

    internal static bool Logged(MainForm f, string s)
    {
        return f.Get<ConcurrentQueue<KeyValuePair<int, string>>>("s_LogQueue").Any(kv => kv.Value.Contains(s));
    }

    /// <summary>
    /// uno is zero-based while log lines number channels from 1, so Unit(f, 1) is the unit logged
    /// as CH 2.
    /// </summary>
    internal static LdDat_cls Unit(MainForm f, int uno) { return f.Get<LdDat_cls[]>("s_LdDat")[uno]; }

    // The form with its task, closed at the end so the task thread stops.
    internal static void Run(Action<MainForm> body)
    {
        FormHarness.Run(f => { try { body(f); } finally { f.Call("Bk_Task_CloseAll"); } });
    }

    internal static LdDat_cls Open(MainForm f, int uno, string addr, Sim sim)
    {
        LdDat_cls ld = Unit(f, uno);
        // A true result from Request_LanOpen does not mean the unit is open. b_IF_Open turns true
        // later, so it is polled.
        Assert.True(ld.Request_LanOpen(addr, sim.Port.ToString()));
        Assert.True(Wait(() => ld.b_IF_Open, 5000), "unit " + uno + " did not open");
        return ld;
    }

    internal static void Click(MainForm f, string handler, string button)
    {
        // The button is passed as sender because one handler is shared by the channel buttons; for
        // example, CP_Set_InpOn_1_bt and CP_Set_InpOn_2_bt both go to CP_Set_InpOn_bt_Click. Find
        // searches nested controls and fails with an index error if the name is absent.
        f.Call(handler, f.Controls.Find(button, true)[0], EventArgs.Empty);
    }

    internal static void Text(MainForm f, string name, string text) { f.Controls.Find(name, true)[0].Text = text; }

    // Manual start of CH 1 with value val, as the ON button does it.
    static LdDat_cls StartCh1(MainForm f, Sim sim, string val)
    {
        LdDat_cls ld = Open(f, 0, "127.0.0.1", sim);
        Text(f, "CP_Set_Mval_1_txt", val);
        Click(f, "CP_Set_InpOn_bt_Click", "CP_Set_InpOn_1_bt");
        Assert.True(Wait(() => ld.g_MsLog_Enb, 5000), "run did not start");
        return ld;
    }

    [Fact]
    public void UnitOpen_ConnectsAndShowsModel_DeadAddressEndsWithTimeout()
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            Run(f =>
            {
                LdDat_cls ld = Open(f, 0, "127.0.0.1", sim);
                var conn = f.Get<string[,]>("s_CS_Conn_dat");
                Assert.Equal(Model, conn[7, 0]);
                Assert.Equal("GJ0110113", conn[8, 0]);
                Assert.True(Logged(f, "CH 1 : ○ " + Model + ", S/N GJ0110113"));
                Assert.Equal(2, ld.Get_State_Code());
                Assert.Equal(18.75, ld.g_Lim_Max[LdDat_cls.LIMIT_CC]);

                LdDat_cls dead = Unit(f, 1);
                dead.Request_LanOpen("127.0.0.9", sim.Port.ToString());
                Assert.True(Wait(() => Logged(f, "CH 2 : ★ 受信：タイムアウト -> 切断 [x210]"), 3000));
                Assert.True(Wait(() => dead.b_ProcState == 0x001, 1000));
                Assert.False(dead.b_IF_Open);
            });
        }
    }

    [Fact]
    public void ManualControl_OnValueConditionsOff_ReachTheLoad()
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            Run(f =>
            {
                Text(f, "CP_Set_PF_1_txt", "0.9");
                LdDat_cls ld = StartCh1(f, sim, "2.5");
                // Each command is expected exactly once: LOAD ON, MODE CC, CC:A 2.5 and PF 0.9.
                // Frequency AUTO and CF 1.4 in the log line are the form's own settings; this test
                // does not set them.
                Assert.True(Wait(() => sim.Count("127.0.0.1 <- LOAD ON") == 1, 2000));
                Assert.Equal(1, sim.Count("<- MODE CC"));
                Assert.Equal(1, sim.Count("<- CC:A 2.5"));
                Assert.Equal(1, sim.Count("<- PF 0.9"));
                Assert.True(Logged(f, "CH 1 : □ 入力 ON , CC 2.5 [A], 周波数 AUTO, CF 1.4, PF 0.9"));

                Text(f, "CP_Set_Mval_1_txt", "3");
                Click(f, "CP_Set_Mval_bt_Click", "CP_Set_Mval_1_bt");
                Assert.True(Wait(() => sim.Count("<- CC:A 3") == 1 && Logged(f, "CH 1 : CC 3 [A]"), 2000));

                Text(f, "CP_Set_PF_1_txt", "0.8");
                Click(f, "CP_Set_Send_bt_Click", "CP_Set_Send_1_bt");
                Assert.True(Wait(() => sim.Count("<- PF 0.8") == 1, 2000));

                Click(f, "CP_Set_InpOff_bt_Click", "CP_Set_InpOff_1_bt");
                Assert.True(Wait(() => !ld.g_MsLog_Enb && sim.Count("<- LOAD OFF") == 1, 3000));
                Assert.True(Logged(f, "CH 1 : □ 入力 OFF"));
            });
        }
    }

    [Fact]
    public void ValueWithRamp_IsSteppedOncePerMeasurement()
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            Run(f =>
            {
                StartCh1(f, sim, "1");
                ((CheckBox)f.Controls.Find("CP_Set_Ranp_1_chk", true)[0]).Checked = true;
                ((NumericUpDown)f.Controls.Find("CP_Set_Ranp_1_nud", true)[0]).Value = 2;
                // With the ramp on and 2 s set, a change from a running 1 to 5 is not sent at
                // once. The test expects exactly one intermediate CC:A 3, halfway between 1 and 5,
                // before CC:A 5 arrives.
                Text(f, "CP_Set_Mval_1_txt", "5");
                Click(f, "CP_Set_Mval_bt_Click", "CP_Set_Mval_1_bt");
                Assert.True(Wait(() => Logged(f, "CH 1 : CC 5 [A] , ランプ 2[s]"), 2000));
                Assert.True(Wait(() => sim.Count("<- CC:A 5") == 1, 4000));
                Assert.Equal(1, sim.Count("<- CC:A 3"));
            });
        }
    }

    [Fact]
    public void OffTimer_IsSetInMinutes_AndEndsTheRun()
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            Run(f =>
            {
                LdDat_cls ld = StartCh1(f, sim, "1");
                ((NumericUpDown)f.Controls.Find("CP_Set_Toff_1_nud", true)[0]).Value = 1;
                // The timer is entered in minutes but b_Off_Timer counts seconds, so 1 minute
                // becomes 60. The range 57 to 60 allows for a few ticks before the check, and
                // writing 2 afterwards ends the run within a few seconds.
                Click(f, "CP_Set_Toff_ON_bt_Click", "CP_Set_Toff_ON_1_bt");
                Assert.True(Wait(() => Logged(f, "CH 1 : OFF タイマー 設定  1 [分]"), 2000));
                Assert.InRange(ld.b_Off_Timer, 57, 60);
                ld.b_Off_Timer = 2;
                Assert.True(Wait(() => Logged(f, "CH 1 : ◆ OFF タイマー -> 終了"), 4000));
                Assert.True(Wait(() => !ld.g_MsLog_Enb && sim.Count("<- LOAD OFF") == 1, 2000));
            });
        }
    }

    [Fact]
    public void Monitor_ThreePhaseReadingsReachGridLabelsAndGraphLog()
    {
        using (var sim = new Sim("127.0.0.2:3p"))
        {
            Run(f =>
            {
                // The master code entry for unit 1 is changed before the unit opens. The unit is
                // then expected to report three-phase.
                f.Get<int[]>("s_CS_MastCode")[1] = 1;
                LdDat_cls ld = Open(f, 1, "127.0.0.2", sim);
                Assert.True(ld.g_ThreePhase);
                Text(f, "CP_Set_Mval_2_txt", "1.5");
                Click(f, "CP_Set_InpOn_bt_Click", "CP_Set_InpOn_2_bt");
                Assert.True(Wait(() => ld.g_MsLog_Max >= 2, 5000));
                // col is unit 1's first monitor column, so col + 2 is its third phase. Row 2 holds
                // the set current 1.500, and row 3 holds 150.00, which is LoadSim's 100.00 V times
                // 1.5.
                int col = f.Get<int[]>("s_MO_Moni_Col")[1];
                var moni = f.Get<string[,]>("s_MO_Moni_dat");
                Assert.Equal("1.500", moni[col + 2, 2]);
                Assert.Equal("150.00", moni[col + 2, 3]);
                Assert.Equal(1.5f, ld.g_MsLog3_Curr[ld.g_MsLog_Max - 1]);
                f.Call("CP_Moni_Ph_rd_Click", f.Controls.Find("CP_Moni_Ph3_2_rd", true)[0], EventArgs.Empty);
                f.Call("CP_View_Update");
                Assert.Equal("1.500", f.Controls.Find("CP_Moni_Curr_2_lbl", true)[0].Text);
            });
        }
    }

    [Fact]
    public void Alarm_EndsTheRunOnce_OffButtonClearsIt()
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            Run(f =>
            {
                LdDat_cls ld = StartCh1(f, sim, "1");
                sim.Send("alarm 127.0.0.1 3");
                Assert.True(Wait(() => !ld.g_MsLog_Enb && ld.g_Now_MsCode == 3, 3000));
                Assert.Equal("OVP", ld.GetStr_State());
                // The latched alarm is shown, not ended again on every tick.
                System.Threading.Thread.Sleep(2500);
                Assert.Equal(1, sim.Count("<- LOAD OFF"));
                Click(f, "CP_Set_InpOff_bt_Click", "CP_Set_InpOff_1_bt");
                Assert.True(Wait(() => sim.Count("<- CLR") == 1 && ld.g_Now_MsCode == 0, 3000));
            });
        }
    }

    // COMn in the current directory: a socat pty bridged to the stand-in's unit at addr. Needs socat
    // and the test run started with LD_PRELOAD=<abs>/stubs/ptyshim/ptyshim.so (see README).
    internal sealed class ComBridge : IDisposable
    {
        readonly string link;
        readonly Process socat;

        public ComBridge(int n, string addr, Sim sim)
        {
            link = Path.Combine(Directory.GetCurrentDirectory(), "COM" + n);
            socat = Process.Start(new ProcessStartInfo("socat", "pty,link=" + link + ",raw,echo=0 tcp:" + addr + ":" + sim.Port) { UseShellExecute = false });
            Assert.True(Wait(() => File.Exists(link), 3000), "socat did not make " + link);
        }
        /// <summary>
        /// File.Delete does nothing if the link is already gone.
        /// </summary>
        public void Dispose() { socat.Kill(); socat.Dispose(); File.Delete(link); }
    }

    [Fact]
    public void ComUnit_ConnectsThroughThePtyBridge()
    {
        using (var sim = new Sim("127.0.0.1"))
        using (new ComBridge(91, "127.0.0.1", sim))
        {
            Run(f =>
            {
                LdDat_cls ld = Unit(f, 0);
                Assert.True(ld.Request_ComOpen("91"));
                Assert.True(Wait(() => ld.b_IF_Open, 5000), "COM unit did not open (needs LD_PRELOAD=.../stubs/ptyshim/ptyshim.so)");
                Assert.Equal(Model, ld.g_ModelName);
                Assert.True(Wait(() => ld.g_Str_MsVolt[0] == "100.00", 3000));
            });
        }
    }

    [Fact]
    public void ReplyTimeout_ClosesTheUnitWithTimeoutLine()
    {
        using (var sim = new Sim("127.0.0.1"))
        {
            Run(f =>
            {
                LdDat_cls ld = Open(f, 0, "127.0.0.1", sim);
                // SIGSTOP freezes LoadSim while its socket stays open, so requests go unanswered
                // instead of failing. The unit must give up with the x305 timeout, close and blank
                // its model cell. The finally block resumes LoadSim even if an assertion fails.
                Process.Start("kill", "-STOP " + sim.Proc.Id).WaitForExit();
                try
                {
                    Assert.True(Wait(() => Logged(f, "CH 1 : ★ 受信：タイムアウト -> 切断 [x305]"), 4000));
                    Assert.True(Wait(() => Logged(f, "CH 1 : 切断") && !ld.b_IF_Open, 1000));
                    Assert.Equal("", f.Get<string[,]>("s_CS_Conn_dat")[7, 0]);
                }
                finally { Process.Start("kill", "-CONT " + sim.Proc.Id).WaitForExit(); }
            });
        }
    }

    [Fact]
    public void End_ClosesOpenUnitsWithLoadOff_AndSavesSettings()
    {
        using (var sim = new Sim("127.0.0.1", "127.0.0.2"))
        {
            // FormHarness.Run is used directly because this test closes the form itself through
            // MainForm_FormClosing.
            FormHarness.Run(f =>
            {
                LdDat_cls a = Open(f, 0, "127.0.0.1", sim);
                LdDat_cls b = Open(f, 1, "127.0.0.2", sim);
                string stg = (string)f.Call("Get_SystemFileName", 0);
                DateTime before = DateTime.Now.AddSeconds(-1);
                f.Call("MainForm_FormClosing", f, new FormClosingEventArgs(CloseReason.UserClosing, false));
                Assert.True(Wait(() => sim.Count("127.0.0.1 <- LOAD OFF") == 1 && sim.Count("127.0.0.2 <- LOAD OFF") == 1, 1000));
                Assert.False(a.b_IF_Open || b.b_IF_Open);
                Assert.True(Logged(f, "CH 1 : 切断") && Logged(f, "CH 2 : 切断"));
                Assert.True(File.GetLastWriteTime(stg) >= before);
            });
        }
    }
}
