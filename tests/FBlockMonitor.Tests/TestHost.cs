using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Divelements.SandGrid;
using HostStandIn;
using Vector.CANalyzer.MOST.FBlockMonitor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FBlockMonitor.Tests
{
    /// <summary>
    /// The host program on the sample data, in a folder of its own for the configuration and
    /// settings files, with the user's mouse and keys sent to the monitor's controls.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public static readonly string DataFolder = Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "data");

        public TestHost(string folder = null, string busFile = null)
        {
            Folder = folder ?? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fbm-" + Guid.NewGuid())).FullName;
            Form = new HostForm(Path.Combine(DataFolder, "catalogue.xml"), busFile ?? Path.Combine(DataFolder, "bus.xml"),
                ConfigurationFile, SettingsFile);
            Form.Show();
            Pump();
        }

        public string Folder { get; }

        public string ConfigurationFile => Path.Combine(Folder, "config.xml");

        public string SettingsFile => Path.Combine(Folder, "settings.ini");

        public HostForm Form { get; }

        public Core Core => Form.Core;

        public SimulatedBus Bus => Form.App.Bus;

        public MainWindow Window => (MainWindow)Core.Control;

        public TreeView SystemView => Find<TreeView>("mSystemView");

        public TreeView FCatView => Find<TreeView>("mFCatView");

        public TreeView UserViews => Find<TreeView>("mUserViews");

        public SandGrid Grid => Find<SandGrid>("mPropertyViewGrid");

        public T Find<T>(string name) where T : Control => (T)Window.Controls.Find(name, true).Single();

        public ToolStripItem Item(string name) => Window.Controls.Find(name.Substring(0, "mToolStripN".Length), true).OfType<ToolStrip>().Single().Items[name];

        public string StatusBar(string pane) => Find<StatusStrip>("mStatusBar").Items[pane].Text;

        /// <summary>
        /// A private field of the main window, such as one of its context menus.
        /// </summary>
        public T Field<T>(string name) => (T)typeof(MainWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);

        /// <summary>
        /// Starts the measurement from the host's menu and waits for the registry to be shown.
        /// </summary>
        public void StartMeasurement()
        {
            Form.StartMeasurement();
            PumpUntil(() => SystemView.Nodes.Count > 0);
        }

        /// <summary>
        /// Runs the message loop for a while, or until the condition holds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition, int milliseconds = 3000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            while (!condition() && watch.ElapsedMilliseconds < milliseconds);
        }

        /// <summary>
        /// Lets the monitor's update timer (250 ms) run at least once.
        /// </summary>
        public static void Pump(int milliseconds = 400)
        {
            PumpUntil(() => false, milliseconds);
        }

        public static void MouseDown(Control control, MouseButtons button, int x, int y)
        {
            Invoke(control, "OnMouseDown", new MouseEventArgs(button, 1, x, y, 0));
            Invoke(control, "OnMouseUp", new MouseEventArgs(button, 1, x, y, 0));
        }

        public static void KeyDown(Control control, Keys keys)
        {
            Invoke(control, "OnKeyDown", new KeyEventArgs(keys));
        }

        /// <summary>
        /// Calls a protected event method of a control, as its window messages do.
        /// </summary>
        public static void Invoke(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });
        }

        /// <summary>
        /// Clicks a tree node with the mouse.
        /// </summary>
        public static void Click(TreeNode node, MouseButtons button = MouseButtons.Left)
        {
            node.EnsureVisible();
            MouseDown(node.TreeView, button, node.Bounds.X + 2, node.Bounds.Y + node.Bounds.Height / 2);
            Application.DoEvents();
        }

        /// <summary>
        /// Clicks a grid element (a header or a cell) with the mouse; x is the offset from its left.
        /// </summary>
        public void Click(GridElement element, MouseButtons button = MouseButtons.Left, int x = 0)
        {
            System.Drawing.Point point = Locate(element);
            MouseDown(Grid, button, point.X + x, point.Y);
            Application.DoEvents();
        }

        /// <summary>
        /// The client point of an element's left middle, found by asking the grid.
        /// </summary>
        public System.Drawing.Point Locate(GridElement element)
        {
            for (int y = 1; y < Grid.Height; y += 2)
            {
                for (int x = 1; x < Grid.Width; x += 2)
                {
                    if (Grid.GetElementAt(Grid.PointToGrid(new System.Drawing.Point(x, y))) == element)
                    {
                        return new System.Drawing.Point(x, y + 3);
                    }
                }
            }
            throw new InvalidOperationException("The element is not shown.");
        }

        /// <summary>
        /// The grid's rows as their cell texts in one column, top to bottom.
        /// </summary>
        public string[] Column(int column) => Grid.Rows.Select(row => row.Cells[column].Text).ToArray();

        public GridRow Row(string function) => Grid.Rows.Single(row => row.Cells[MainWindow.PVC_Function].Text == function);

        /// <summary>
        /// Clicks the item of one of the main window's context menus, then closes the menu.
        /// </summary>
        public void ClickMenu(string menu, string item)
        {
            ContextMenuStrip strip = Field<ContextMenuStrip>(menu);
            strip.Items.Cast<ToolStripItem>().Single(entry => entry.Text == item).PerformClick();
            strip.Close();
            Pump();
        }

        /// <summary>
        /// Opens an FBlock on the System tab and asks it for its functions.
        /// </summary>
        public void ShowFunctions(TreeNode fblock)
        {
            Click(fblock);
            Pump();
            Item("mToolStrip2_FunctionIDsGet").PerformClick();
            Pump();
        }

        /// <summary>
        /// Clicks a user view and waits for its functions in the grid.
        /// </summary>
        public void OpenView(int index = 0)
        {
            Click(UserViews.Nodes[index]);
            Pump();
        }

        /// <summary>
        /// Adds a function shown in the grid to a user view through the row's context menu.
        /// </summary>
        public void AddToView(string function, string view = "Neue Gruppe 1")
        {
            Click(Row(function).Cells[MainWindow.PVC_Function], MouseButtons.Right);
            ClickMenu("mPropertyView_CtxMnuRows", "In Funktionssicht aufnehmen " + view);
        }

        /// <summary>
        /// Handles the next dialog that opens, from within its modal loop.
        /// </summary>
        public static void OnDialog(Action<Form> action)
        {
            Timer timer = new Timer { Interval = 50 };
            Stopwatch watch = Stopwatch.StartNew();
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
                if (dialog != null || watch.ElapsedMilliseconds > 5000)
                {
                    timer.Dispose();
                }
                if (dialog != null)
                {
                    action(dialog);
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
            {
                Form.Close();
                Form.Dispose();
            }
        }
    }
}
