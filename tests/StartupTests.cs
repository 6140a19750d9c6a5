/*
 * Starts the form once and searches nested controls by name to check that the tab control has
 * seven tabs and the log list holds an APP START entry.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class StartupTests
{
    [Fact]
    public void FormLoadOpensEveryTabAndLogsAppStart()
    {
        FormHarness.Run(f =>
        {
            var tabs = (TabControl)f.Controls.Find("tabControl1", true)[0];
            Assert.Equal(7, tabs.TabCount);
            var log = (ListBox)f.Controls.Find("SL_MassLog_lst", true)[0];
            Assert.Contains(log.Items.Cast<object>(), o => o.ToString().Contains("APP START"));
        });
    }
}
