using System;
using System.Reflection;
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

    public static void Run(Action<MainForm> body)
    {
        Exception error = null;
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
