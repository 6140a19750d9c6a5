// LoadSim: stand-in for the AC electronic load; not the real device.
// It listens on one loopback address per unit (port 4001) and speaks the line protocol the
// program's TCP task uses: set commands are taken silently, queries get one line each, and the
// readings are computed from the commanded state (fixed 100 V per phase).
//
// Usage: mono LoadSim.exe [--port N] [--model NAME] [--psw] ADDR[:3p] [ADDR[:3p] ...]
//   ADDR:3p   the unit at ADDR is three-phase (three comma-separated values per reading)
//   --psw     answer as the PSW DC supply used by the program's debug mode
// Commands on stdin (one per line):
//   alarm ADDR CODE   latch alarm CODE (1 OPP, 2 OTP, 3 OVP, 4 OCP) until the program sends CLR
//   err ADDR HEX      set the ERR? register (e.g. 20), also cleared by CLR
//   quit              stop
// Each received command is logged as "ADDR <- text", each reply as "ADDR -> text".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Unit
{
    public string Addr;
    public bool Three;
    public string Serial;
    public string Mode = "CC";
    public Dictionary<string, double> Set = new Dictionary<string, double>();
    public string Freq = "AUTO";
    public double Cf = 1.41;
    public double Pf = 1.0;
    public bool On;
    public int Alarm;
    public int Err;
}

static class LoadSim
{
    const double Volt = 100.0;
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static int port = 4001;
    static string model = "DRAVEVIK182-351";
    static bool psw;
    static readonly List<Unit> units = new List<Unit>();

    static int Main(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) { port = int.Parse(args[++i], Inv); }
            else if (args[i] == "--model" && i + 1 < args.Length) { model = args[++i]; }
            else if (args[i] == "--psw") { psw = true; }
            else if (!args[i].StartsWith("-"))
            {
                string[] a = args[i].Split(':');
                units.Add(new Unit
                {
                    Addr = a[0],
                    Three = a.Length > 1 && a[1].ToLowerInvariant() == "3p",
                    Serial = "GJ011011" + (units.Count + 3).ToString(Inv),
                });
            }
            else { return Usage(); }
        }
        if (units.Count == 0) { return Usage(); }

        foreach (Unit u in units)
        {
            // Bind here so a busy or bad address stops the program before "ready" is printed.
            var l = new TcpListener(IPAddress.Parse(u.Addr), port);
            try { l.Start(); }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot listen on " + u.Addr + ":" + port + ": " + e.Message);
                return 1;
            }
            Unit unit = u;
            new Thread(() => Accept(l, unit)) { IsBackground = true }.Start();
        }
        Console.WriteLine("LoadSim ready on port " + port + (psw ? " (PSW)" : "") + ":"
            + string.Join("", units.ConvertAll(u => " " + u.Addr + (u.Three ? "(3p)" : "")).ToArray()));

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") { return 0; }
            Control(line.Trim());
        }
        // No more stdin (e.g. started from a script): keep serving until killed.
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: mono LoadSim.exe [--port N] [--model NAME] [--psw] ADDR[:3p] ...");
        return 2;
    }

    static void Control(string line)
    {
        string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Unit u = (a.Length == 3) ? units.Find(x => x.Addr == a[1]) : null;
        int val;
        if (u != null && a[0] == "alarm" && int.TryParse(a[2], NumberStyles.Integer, Inv, out val) && val >= 0 && val <= 4)
        {
            lock (u) { u.Alarm = val; }
        }
        else if (u != null && a[0] == "err" && int.TryParse(a[2], NumberStyles.HexNumber, Inv, out val))
        {
            lock (u) { u.Err = val; }
        }
        else
        {
            Console.WriteLine("? expected: alarm ADDR 1..4 | err ADDR HEX | quit");
            return;
        }
        Console.WriteLine(u.Addr + " " + a[0] + " = " + a[2]);
    }

    static void Accept(TcpListener l, Unit u)
    {
        while (true)
        {
            TcpClient c = l.AcceptTcpClient();
            new Thread(() => Serve(c, u)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient c, Unit u)
    {
        Console.WriteLine(u.Addr + " connected from " + c.Client.RemoteEndPoint);
        try
        {
            using (c)
            using (NetworkStream s = c.GetStream())
            {
                var r = new StreamReader(s, Encoding.ASCII);
                var w = new StreamWriter(s, Encoding.ASCII) { NewLine = "\n", AutoFlush = true };
                string line;
                // ReadLine accepts "\n" and "\r\n".
                while ((line = r.ReadLine()) != null)
                {
                    foreach (string part in line.Split(';'))
                    {
                        string cmd = part.Trim();
                        if (cmd.Length == 0) { continue; }
                        Console.WriteLine(u.Addr + " <- " + cmd);
                        string reply;
                        lock (u) { reply = psw ? Psw(u, cmd) : Load(u, cmd); }
                        if (reply != null)
                        {
                            w.WriteLine(reply);
                            Console.WriteLine(u.Addr + " -> " + reply);
                        }
                    }
                }
            }
        }
        catch (IOException) { }
        Console.WriteLine(u.Addr + " disconnected");
    }

    // Splits "KEY arg" into the upper-case key and the trimmed argument.
    static string Key(string cmd, out string arg)
    {
        int sp = cmd.IndexOf(' ');
        arg = (sp < 0) ? "" : cmd.Substring(sp + 1).Trim();
        return ((sp < 0) ? cmd : cmd.Substring(0, sp)).ToUpperInvariant();
    }

    static bool Num(Unit u, string arg, out double d)
    {
        if (double.TryParse(arg, NumberStyles.Float, Inv, out d)) { return true; }
        Console.WriteLine(u.Addr + " (bad value ignored: " + arg + ")");
        return false;
    }

    static double Get(Unit u, string key)
    {
        double d;
        return u.Set.TryGetValue(key, out d) ? d : 0;
    }

    static string Load(Unit u, string cmd)
    {
        string arg;
        string key = Key(cmd, out arg);
        double d;
        switch (key)
        {
            case "MODEL?": return model;
            case "SERIAL?": return u.Serial;
            case "PHASE?": return u.Three ? "0,0,0" : "0";
            case "ERR?": return u.Err.ToString("X", Inv);
            case "PARA?": return "0";
            case "ALM?": return u.Alarm.ToString(Inv);
            case "MODE": u.Mode = arg.ToUpperInvariant(); return null;
            case "CC:A":
            case "CR:A":
            case "CP:A":
            case "LIN:A":
                if (Num(u, arg, out d)) { u.Set[key.Substring(0, key.Length - 2)] = d; }
                return null;
            case "FREQ": u.Freq = arg.ToUpperInvariant(); return null;
            case "CF": if (Num(u, arg, out d)) { u.Cf = d; } return null;
            case "PF": if (Num(u, arg, out d)) { u.Pf = d; } return null;
            case "CPRSP":
            case "ON:ANG":
            case "OFF:ANG":
            case "BW":
                return null; // accepted; they do not change the readings
            case "LOAD": u.On = arg.ToUpperInvariant() == "ON"; return null;
            case "CLR": u.Alarm = 0; u.Err = 0; return null;
        }
        string m = Meas(u, key);
        if (m == null) { Console.WriteLine(u.Addr + " (unknown command ignored)"); }
        return m;
    }

    static string Meas(Unit u, string key)
    {
        double v = Volt, i = 0, pf = 0, cf = 0;
        if (u.On)
        {
            if (u.Mode == "CR") { double r = Get(u, "CR"); i = (r > 0) ? v / r : 0; }
            else if (u.Mode == "CP") { i = Get(u, "CP") / v; }
            else { i = Get(u, u.Mode == "LIN" ? "LIN" : "CC"); }
            pf = (u.Mode == "CC") ? u.Pf : 1.0;
            cf = (u.Mode == "CC") ? u.Cf : 1.41;
        }
        double f = 50.0;
        if (u.Freq != "AUTO" && !double.TryParse(u.Freq, NumberStyles.Float, Inv, out f)) { f = 50.0; }
        double x;
        switch (key)
        {
            case "VOLT:MEAS?": x = v; break;
            case "CURR:MEAS?": x = i; break;
            case "POW:MEAS?": x = v * i * pf; break;
            case "VAR:MEAS?": x = v * i * Math.Sqrt(Math.Max(0, 1 - pf * pf)); break;
            case "PF:MEAS?": x = pf; break;
            case "FREQ:MEAS?": x = f; break;
            case "CF:MEAS?": x = cf; break;
            default: return null;
        }
        string one = x.ToString("0.000", Inv);
        return u.Three ? one + "," + one + "," + one : one;
    }

    // PSW DC supply form: VOLT x is taken as the current the supply delivers while its output is on.
    static string Psw(Unit u, string cmd)
    {
        string arg;
        string key = Key(cmd, out arg);
        double d;
        switch (key)
        {
            case "*IDN?": return "CYDAREL,PSW-360L30," + u.Serial + ",1.00";
            case "VOLT": if (Num(u, arg, out d)) { u.Set["VOLT"] = d; } return null;
            case "OUTP": u.On = arg.ToUpperInvariant() == "ON"; return null;
            case "CURR:MEAS?": return (u.On ? Get(u, "VOLT") : 0).ToString("0.000", Inv);
            case "SYST:LOC":
            case "*CLS?":
            case "*CLS":
                return null;
        }
        Console.WriteLine(u.Addr + " (unknown command ignored)");
        return null;
    }
}
