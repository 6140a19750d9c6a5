using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using VeltaRia;
using Xunit;

// Mono's Windows Forms takes one form thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Opens the program's own MainForm (constructor and Form_Load, as Program.Main does) on an STA
// thread and reaches its private members by name.
static class FormHarness
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    // The message boxes shown by the last Run, answered Yes (OK) so that no test blocks on one.
    public static Boxes Shown;

    // Each run starts from the default settings unless keepSettings (a restart after a save).
    public static void Run(Action<MainForm> body, bool keepSettings = false)
    {
        string stg = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "System");
        if (!keepSettings && System.IO.Directory.Exists(stg)) { System.IO.Directory.Delete(stg, true); }
        Exception error = null;
        Shown = new Boxes();
        var th = new Thread(() =>
        {
            try
            {
                using (var f = new MainForm())
                {
                    f.Call("MainForm_Load", f, EventArgs.Empty);
                    body(f);
                }
            }
            catch (Exception ex) { error = ex; }
        });
        th.SetApartmentState(ApartmentState.STA);
        th.Start();
        th.Join();
        Shown.Dispose();
        if (error != null) { throw new Exception("in form thread", error); }
    }

    public static object Call(this MainForm f, string name, params object[] args)
    {
        foreach (MethodInfo m in typeof(MainForm).GetMethods(All))
        {
            if (m.Name == name && m.GetParameters().Length == args.Length)
            {
                try { return m.Invoke(f, args); }
                catch (TargetInvocationException ex) { throw ex.InnerException; }
            }
        }
        throw new MissingMethodException(name);
    }

    public static T Get<T>(this MainForm f, string name)
    {
        return (T)typeof(MainForm).GetField(name, All).GetValue(f);
    }

    public static void Set(this MainForm f, string name, object value)
    {
        typeof(MainForm).GetField(name, All).SetValue(f, value);
    }
}

// Answers the program's message boxes with Yes (OK) from a watcher thread and keeps their texts.
sealed class Boxes : IDisposable
{
    readonly List<string> texts = new List<string>();
    volatile bool stop;

    public Boxes()
    {
        new Thread(() =>
        {
            var seen = new HashSet<Form>();
            while (!stop)
            {
                Form[] open = new Form[0];
                try { open = Application.OpenForms.Cast<Form>().ToArray(); }
                catch (InvalidOperationException) { }  // the list changed while copied
                foreach (Form b in open.Where(o => o.GetType().Name == "MessageBoxForm" && seen.Add(o)))
                {
                    var t = b.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    lock (texts) { texts.Add((string)t.GetValue(b)); }
                    b.BeginInvoke((Action)(() => b.DialogResult = DialogResult.Yes));
                }
                Thread.Sleep(50);
            }
        }) { IsBackground = true }.Start();
    }
    public string All() { lock (texts) { return string.Join("\n", texts); } }
    public void Dispose() { stop = true; }
}
