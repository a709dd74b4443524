using System.Linq;
using System.Windows.Forms;
using Vector.CANalyzer.MOST.FBlockMonitor;
using Xunit;

namespace FBlockMonitor.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, through the host program as a user runs it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Job01_Start()
        {
            using (TestHost host = new TestHost())
            {
                Assert.Same(host.Window, host.Form.Controls.OfType<MainWindow>().Single());
                Assert.Equal("FCat", host.Find<TabControl>("mTabControl").SelectedTab.Text);
                Assert.Equal(new[] { "Sample Catalogue", "Diagnosis Catalogue" }, host.FCatView.Nodes.Cast<TreeNode>().Select(node => node.Text));
                Assert.True(host.FCatView.Nodes[0].IsExpanded);
                Assert.False(host.FCatView.Nodes[1].IsExpanded);
                Assert.Equal("Neue Gruppe 1", host.UserViews.SelectedNode.Text);
                Assert.Equal("An MOST 1", host.StatusBar("mStatusBar_Pane_Channel"));
                Assert.Equal("An Aktiv", host.StatusBar("mStatusBar_Pane_SpyActive"));
            }
        }
    }
}
