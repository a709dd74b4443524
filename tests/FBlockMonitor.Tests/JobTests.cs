using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Divelements.SandGrid;
using HostStandIn;
using Vector.CANalyzer.ExtendedSandGrid;
using Vector.CANalyzer.MOST;
using Vector.CANalyzer.MOST.FBlockMonitor;
using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;
using Vector.MOST;
using Xunit;

namespace FBlockMonitor.Tests
{
    /// <summary>
    /// One test a job of ../shared/JOBS.md, through the host program as a user runs it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Returns node captions in display order, so the assertions check both the names and their
        /// order.
        /// </summary>
        private static string[] Texts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();

        [Fact]
        public void Job01_Start()
        {
            using (TestHost host = new TestHost())
            {
                // The hosted MainWindow must be the only control of that type on the form.
                Assert.Same(host.Window, host.Form.Controls.OfType<MainWindow>().Single());
                Assert.Equal("FCat", host.Find<TabControl>("mTabControl").SelectedTab.Text);
                Assert.Equal(new[] { "Sample Catalogue", "Diagnosis Catalogue" }, Texts(host.FCatView.Nodes));
                // On startup only the first catalogue is expanded; the second stays collapsed.
                Assert.True(host.FCatView.Nodes[0].IsExpanded);
                Assert.False(host.FCatView.Nodes[1].IsExpanded);
                Assert.Equal("Neue Gruppe 1", host.UserViews.SelectedNode.Text);
                Assert.Equal("An MOST 1", host.StatusBar("mStatusBar_Pane_Channel"));
                Assert.Equal("An Aktiv", host.StatusBar("mStatusBar_Pane_SpyActive"));
            }
        }

        [Fact]
        public void Job02_CatalogueBrowsing()
        {
            using (TestHost host = new TestHost())
            {
                // Selects the second FBlock of the first catalogue; its functions appear in the
                // grid after pumping.
                TestHost.Click(host.FCatView.Nodes[0].Nodes[1]);
                TestHost.Pump();

                // Both column assertions line up row by row, so for example Volume is the row
                // classified as Number and Reset the Unclassified one.
                Assert.Equal(new[] { "Mute", "Reset", "Source", "Volume" }, host.Column(MainWindow.PVC_Function));
                Assert.Equal(new[] { "Switch", "Unclassified", "Enum", "Number" }, host.Column(MainWindow.PVC_FktClassPropType));
                // The hint shows the FBlock ID as "(22)", the same 0x22 that Job07 finds
                // registered on the bus for AudioAmp.
                Assert.Equal("(22) AudioAmp", host.StatusBar("mStatusBar_Pane_Hint"));
                Assert.Equal("Sample Catalogue.AudioAmplifier", host.Item("mToolStrip2_InfoString").Text);
            }
        }

        [Fact]
        public void Job03_Measurement()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                Assert.Equal("System", host.Find<TabControl>("mTabControl").SelectedTab.Text);
                Assert.True(host.Core.MeasurementIsRunning);

                // While running, a change waits for the timer; Stop handles what is queued.
                host.Bus.ChangeOverloadMode(true);
                Assert.Equal("An MOST 1", host.StatusBar("mStatusBar_Pane_Channel"));
                TestHost.Pump();
                Assert.Equal("An Überlast", host.StatusBar("mStatusBar_Pane_Channel"));
                // Overload is cleared before stopping, so the queued changes handled by
                // StopMeasurement bring the pane back to the normal channel text without a further
                // Pump.
                host.Bus.ChangeOverloadMode(false);
                host.Form.StopMeasurement();
                Assert.Equal("An MOST 1", host.StatusBar("mStatusBar_Pane_Channel"));
                Assert.Equal(MeasurementPhase.End, host.Core.MeasurementPhase);

                // Once the measurement has ended, a channel change reaches both panes at once,
                // with no Pump.
                host.Bus.ChangeChannel(2);
                Assert.Equal("An Kanal %0 Aus", host.StatusBar("mStatusBar_Pane_Channel"));
                Assert.Equal("An Aus", host.StatusBar("mStatusBar_Pane_SpyActive"));
            }
        }

        [Fact]
        public void Job04_DeviceTree()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();

                TreeNodeCollection devices = host.SystemView.Nodes;
                // After the measurement starts, the bus has reported three devices, each with its
                // FBlocks as child nodes.
                Assert.Equal(new[] { "Device: 0x0100", "Device: 0x0180", "Device: 0x0200" }, Texts(devices));
                Assert.Equal(new[] { "NetBlock.00", "AudioAmp.01" }, Texts(devices[0].Nodes));
                Assert.Equal(new[] { "Diag.01", "Tuner.01" }, Texts(devices[1].Nodes));
                Assert.Equal(new[] { "52.01" }, Texts(devices[2].Nodes));
                // Diag.01 is drawn grey and Tuner.01 in normal text; Job08 shows that Diag.01 is
                // the inactive one that RemoveInactive drops.
                Assert.Equal(SystemColors.GrayText, devices[1].Nodes[0].ForeColor);
                Assert.Equal(SystemColors.WindowText, devices[1].Nodes[1].ForeColor);
                Assert.True(devices[0].NodeFont.Italic);
                Assert.Null(devices[1].NodeFont);

                // The registry answers on the FCat tab; the tree follows when its tab is shown again.
                host.Item("mToolStrip1_RemoveInactive").PerformClick();
                TabControl tabs = host.Find<TabControl>("mTabControl");
                // Index 1 is the FCat tab here, since Job17 switches away from index 1 and lands
                // on "System".
                tabs.SelectedIndex = 1;
                host.Item("mToolStrip1_CentralRegistryGet").PerformClick();
                TestHost.Pump();
                // Exactly one FBlock list request reaches the bus for the button click.
                Assert.Equal(1, host.Bus.FBlockListRequests);
                tabs.SelectedIndex = 0;
                // RemoveInactive had cut the list to two devices (see Job08); showing the System
                // tab again applies the registry reply and restores the third.
                Assert.Equal(3, host.SystemView.Nodes.Count);
            }
        }

        [Fact]
        public void Job05_FunctionIDs()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                ToolStripItem button = host.Item("mToolStrip2_FunctionIDsGet");
                TreeNode device = host.SystemView.Nodes[0];

                // NetBlock.00 is selected; for it the button is disabled and its tooltip gives the
                // reason.
                TestHost.Click(device.Nodes[0]);
                TestHost.Pump();
                Assert.False(button.Enabled);
                Assert.Equal("Das Einbahnstraßennetzinterface adressiert bereits ein anderes Gerät.", button.ToolTipText);

                host.ShowFunctions(device.Nodes[1]);
                Assert.Equal(new[] { "Mute", "Reset", "Source", "Volume" }, host.Column(MainWindow.PVC_Function));

                // The context menu request for Tuner.01 replaces the grid contents with that
                // FBlock's two functions.
                TestHost.Click(host.SystemView.Nodes[1].Nodes[1], MouseButtons.Right);
                host.ClickMenu("mSystemView_CtxMnu", "SendenTuner.01Alle Funktionskennungen abfragen");
                Assert.Equal(new[] { "Frequency", "StationName" }, host.Column(MainWindow.PVC_Function));

                // Selecting the device node itself, rather than one of its FBlocks, fills the grid
                // with four rows.
                TestHost.Click(device);
                TestHost.Pump();
                Assert.Equal(4, host.Grid.Rows.Count);

                host.Form.StopMeasurement();
                // After the measurement stops, even AudioAmp.01 cannot have its IDs fetched; only
                // the start and the end of the tooltip are checked.
                TestHost.Click(device.Nodes[1]);
                TestHost.Pump();
                Assert.False(button.Enabled);
                Assert.StartsWith("Die angeschlossene MOST-Hardware", button.ToolTipText);
                Assert.EndsWith("Messung nicht gestartet. Es können keine Nachrichten gesendet werden.", button.ToolTipText);
            }
        }

        [Fact]
        public void Job06_Values()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                foreach (string function in new[] { "Volume", "Mute", "Source" })
                {
                    // Each Get click only queues a request; one Pump afterwards delivers all three
                    // values.
                    host.Click(host.Row(function).Cells[MainWindow.PVC_Get]);
                }
                TestHost.Pump();

                GridRow volume = host.Row("Volume");
                Assert.Equal(new[] { "-12.5", "dB", "FF 83", "Number" },
                    new[] { MainWindow.PVC_Value, MainWindow.PVC_Unit, MainWindow.PVC_RawValue, MainWindow.PVC_FktClassPropType }.Select(i => volume.Cells[i].Text));
                // Time stamps show whole seconds and exactly six decimals.
                Assert.Matches(new Regex(@"^\d+\.\d{6}$"), volume.Cells[MainWindow.PVC_TimeStamp].Text);
                // The State cell holds the very bitmap that Core returns for ValueValid, so the
                // check is by reference.
                Assert.Same(host.Core.GetFunctionStateBitmap(FunctionState.ValueValid), ((GridExtendedCell)volume.Cells[MainWindow.PVC_State]).Image);
                Assert.Equal("Off", host.Row("Mute").Cells[MainWindow.PVC_Value].Text);
                Assert.Equal("CD", host.Row("Source").Cells[MainWindow.PVC_Value].Text);
                // Reset got no Get click, so its value cell stays empty.
                Assert.Equal("", host.Row("Reset").Cells[MainWindow.PVC_Value].Text);

                host.ShowFunctions(host.SystemView.Nodes[1].Nodes[1]);
                host.Click(host.Row("StationName").Cells[MainWindow.PVC_Get]);
                host.Click(host.Row("Frequency").Cells[MainWindow.PVC_Get]);
                TestHost.Pump();

                Assert.Equal("Radio One", host.Row("StationName").Cells[MainWindow.PVC_Value].Text);
                GridRow frequency = host.Row("Frequency");
                // The value is the three raw bytes read as one big-endian number: 0x010010 = 65536
                // + 16 = 65552.
                Assert.Equal("65552", frequency.Cells[MainWindow.PVC_Value].Text);
                Assert.Equal("01 00 10", frequency.Cells[MainWindow.PVC_RawValue].Text);
                // Frequency has a single nested grid whose single row is its structure, shown
                // expanded with one nested row per member.
                GridRow structure = ((NestedGridRow)frequency.NestedRows.Single()).NestedGrid.Rows.Single();
                Assert.True(structure.Expanded);
                Assert.Equal(new[] { "Band", "Kilohertz" }, structure.NestedRows.Select(row => row.Cells[MainWindow.PVC_Function].Text));
                // Kilohertz shows 16, matching the last two raw bytes 00 10.
                Assert.Equal(new[] { "FM", "16" }, structure.NestedRows.Select(row => row.Cells[MainWindow.PVC_Value].Text));

                // A function whose parameters go from two to none keeps its row through the updates.
                FakeParam Param(string name) => new FakeParam { FCatNode = new CatalogueNode(XElement.Parse("<Parameter name=\"" + name + "\" type=\"PARAMTYPE_UNSIGNED\" level=\"1\" />")) };
                FakeFunctionShadow shadow = new FakeFunctionShadow { Params = { Param("Hours"), Param("Minutes") } };
                // The function is built straight from the fake shadow, with no bus involved.
                GDCFunction timer = new GDCFunction(shadow);
                // The row is taken before the updates, so the final assertion checks that this
                // same GridRow loses its nested rows rather than being replaced.
                GridRow row = timer.GridRow;
                Assert.Equal(2, ((NestedGridRow)row.NestedRows.Single()).NestedGrid.Rows.Count);
                shadow.Params.Clear();
                // Each Update follows a MarkForUpdate; the expectation is checked after two such
                // rounds.
                for (int update = 0; update < 2; update++)
                {
                    timer.MarkForUpdate();
                    timer.Update();
                }
                Assert.Empty(row.NestedRows);
            }
        }

        [Fact]
        public void Job07_Supervise()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                // Volume goes into the first user view, which OpenView then shows in the grid.
                host.AddToView("Volume");
                host.OpenView();

                host.Click(host.Row("Volume").Cells[MainWindow.PVC_Supervise]);
                // Ticking Supervise registers property 0x400 of FBlock 0x22 instance 1, and that
                // FBlock instance, with the bus.
                Assert.Contains((0x22u, 1u, 0x400u), host.Bus.SupervisedProperties);
                Assert.Contains((0x22u, 1u), host.Bus.SupervisedFBlocks);

                host.Form.StopMeasurement();
                // The bus records are cleared between the runs, so the next checks prove that
                // starting a measurement registers supervision again from the view.
                host.Bus.SupervisedProperties.Clear();
                host.Bus.SupervisedFBlocks.Clear();
                host.StartMeasurement();
                Assert.Contains((0x22u, 1u, 0x400u), host.Bus.SupervisedProperties);
                Assert.Contains((0x22u, 1u), host.Bus.SupervisedFBlocks);
            }
        }

        [Fact]
        public void Job08_RemoveInactive()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                // Device 0x0200 and the inactive Diag.01 are dropped.
                host.Item("mToolStrip1_RemoveInactive").PerformClick();

                Assert.Equal(new[] { "Device: 0x0100", "Device: 0x0180" }, Texts(host.SystemView.Nodes));
                Assert.Equal(new[] { "Tuner.01" }, Texts(host.SystemView.Nodes[1].Nodes));
                // Core.DeviceList shrinks to two as well, so the model matches the tree.
                Assert.Equal(2, host.Core.DeviceList.Count);
            }
        }

        [Fact]
        public void Job09_CollapseExpand()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.Item("mToolStrip1_ExpandAll").PerformClick();
                Assert.True(host.SystemView.Nodes.Cast<TreeNode>().All(node => node.IsExpanded));

                host.ShowFunctions(host.SystemView.Nodes[1].Nodes[1]);
                host.Item("mToolStrip1_CollapseAll").PerformClick();
                // Collapsing everything moves the selection up from Tuner.01 to its device node.
                Assert.Same(host.SystemView.Nodes[1], host.SystemView.SelectedNode);
                Assert.True(host.SystemView.Nodes.Cast<TreeNode>().All(node => !node.IsExpanded));

                // The second tool strip does the same for the grid rows.
                host.Item("mToolStrip2_ExpandAll").PerformClick();
                Assert.True(host.Grid.Rows.All(row => row.Expanded));
                host.Item("mToolStrip2_CollapseAll").PerformClick();
                Assert.True(host.Grid.Rows.All(row => !row.Expanded));
            }
        }

        [Fact]
        public void Job10_EvaluableOnly()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);

                // The first click hides Reset, which is not evaluable; the second click brings it
                // back.
                host.Item("mToolStrip2_ShowEvaluablePropertiesOnly").PerformClick();
                Assert.Equal(new[] { "Mute", "Source", "Volume" }, host.Column(MainWindow.PVC_Function));
                host.Item("mToolStrip2_ShowEvaluablePropertiesOnly").PerformClick();
                Assert.Equal(new[] { "Mute", "Reset", "Source", "Volume" }, host.Column(MainWindow.PVC_Function));
            }
        }

        [Fact]
        public void Job11_Columns()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                host.AddToView("Volume");
                host.ShowFunctions(host.SystemView.Nodes[1].Nodes[1]);
                host.AddToView("StationName");
                host.OpenView();
                // A view that holds functions of two FBlocks starts grouped by the FBlock column.
                Assert.Same(host.Grid.Columns[MainWindow.PVC_FBlock], host.Grid.GroupColumn);

                host.Click(host.Grid.Columns[MainWindow.PVC_Function], MouseButtons.Right);
                host.ClickMenu("mPropertyView_CtxMnuColumns", "Nach Funktionsblöcken gruppieren");
                Assert.False(host.Core.GroupByFBlock);
                Assert.Null(host.Grid.GroupColumn);
                // With grouping off, the FBlock column stays visible as an ordinary column.
                Assert.True(host.Grid.Columns[MainWindow.PVC_FBlock].Visible);

                // Each column entry of the header menu hides that column; the state is stored in
                // Core.ColumnConfigs and applied to the grid.
                foreach (string column in new[] { "Einheit", "Rohwert", "Zeitstempel" })
                {
                    host.Click(host.Grid.Columns[MainWindow.PVC_Function], MouseButtons.Right);
                    host.ClickMenu("mPropertyView_CtxMnuColumns", "Spalte " + column);
                }
                Assert.Equal(new[] { false, false, false }, new[] { MainWindow.PVC_Unit, MainWindow.PVC_RawValue, MainWindow.PVC_TimeStamp }
                    .Select(i => host.Core.ColumnConfigs[i].Visible));
                Assert.False(host.Grid.Columns[MainWindow.PVC_Unit].Visible);

                // A header click sorts ascending; a second click on the same header reverses the
                // order.
                host.Click(host.Grid.Columns[MainWindow.PVC_Function]);
                Assert.Equal(new[] { "StationName", "Volume" }, host.Column(MainWindow.PVC_Function));
                host.Click(host.Grid.Columns[MainWindow.PVC_FBlock]);
                Assert.Equal(new[] { "AudioAmp.01", "Tuner.01" }, host.Column(MainWindow.PVC_FBlock));
                host.Click(host.Grid.Columns[MainWindow.PVC_FBlock]);
                Assert.Equal(new[] { "Tuner.01", "AudioAmp.01" }, host.Column(MainWindow.PVC_FBlock));

                GridColumn value = host.Grid.Columns[MainWindow.PVC_Value];
                // The drag starts 2 px inside the right edge of the Value header, moves 40 px
                // right and releases. The asserted 140 therefore means a starting width of 100.
                Point border = host.Locate(value);
                border.X += value.Width - 2;
                TestHost.Invoke(host.Grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, border.X, border.Y, 0));
                TestHost.Invoke(host.Grid, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, border.X + 40, border.Y, 0));
                TestHost.Invoke(host.Grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, border.X + 40, border.Y, 0));
                // The new width is written back to the model as well as to the grid column.
                Assert.Equal(140, host.Core.ColumnConfigs[MainWindow.PVC_Value].Width);
                Assert.Equal(140, value.Width);
            }
        }

        [Fact]
        public void Job12_Font()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fbm-font-" + System.Guid.NewGuid())).FullName;
            File.WriteAllLines(Path.Combine(folder, "settings.ini"), new[] { "[Fonts]", "MOST_FBlockMonitor=DejaVu Serif;10;0;3;1;False" });
            using (TestHost host = new TestHost(folder))
            {
                Font font = host.Core.Font;
                // The name is compared with a Font built from the same family, because GDI+
                // substitutes another family when the requested one is not installed.
                Assert.Equal(new Font("DejaVu Serif", 10).Name, font.Name);
                Assert.Equal(10, font.Size);
                // One Font object is shared by the grid, the user view tree, the tab control and
                // the hint pane.
                Assert.Same(font, host.Grid.Font);
                Assert.Same(font, host.UserViews.Font);
                Assert.Same(font, host.Find<TabControl>("mTabControl").Font);
                Assert.Same(font, host.Find<StatusStrip>("mStatusBar").Items["mStatusBar_Pane_Hint"].Font);

                // With the file deleted, the assertion below can only find the entry that the font
                // button writes; the dialog handler confirms the dialog with OK.
                File.Delete(host.SettingsFile);
                TestHost.OnDialog(dialog => FindButton(dialog, "OK").PerformClick());
                host.Item("mToolStrip1_Font").PerformClick();
                // The written entry uses the family actually in use, which may be the substituted
                // one, followed by the same settings.
                Assert.Contains("MOST_FBlockMonitor=" + font.FontFamily.Name + ";10;0;3;1;False", File.ReadAllLines(host.SettingsFile));
            }
        }

        /// <summary>
        /// Depth-first search of the child controls. A control that is not a Button is searched
        /// recursively, and the first Button with the given text is returned, or null when none
        /// matches.
        /// </summary>
        private static Button FindButton(Control parent, string text)
        {
            foreach (Control control in parent.Controls)
            {
                Button button = control as Button ?? FindButton(control, text);
                if (button != null && button.Text == text)
                {
                    return button;
                }
            }
            return null;
        }

        [Fact]
        public void Job13_UserViews()
        {
            using (TestHost host = new TestHost())
            {
                TreeView views = host.UserViews;
                TestHost.Click(views.Nodes[0], MouseButtons.Right);
                // The new group is numbered after the existing one.
                host.ClickMenu("mUserViews_CtxMnu", "Gruppe hinzufügen");
                Assert.Equal(new[] { "Neue Gruppe 1", "Neue Gruppe 2" }, Texts(views.Nodes));

                TestHost.Click(views.Nodes[1], MouseButtons.Right);
                host.ClickMenu("mUserViews_CtxMnu", "Gruppe umbenennen");
                // Renaming turns label editing on; raising OnAfterLabelEdit by reflection stands
                // for the user finishing the edit, and the new name reaches both the Core view and
                // the node.
                Assert.True(views.LabelEdit);
                TestHost.Invoke(views, "OnAfterLabelEdit", new NodeLabelEditEventArgs(views.Nodes[1], "Radio"));
                Assert.Equal("Radio", host.Core.UserViews[1].Name);
                Assert.Equal("Radio", views.Nodes[1].Text);

                // Delete removes the selected view, "Radio".
                TestHost.KeyDown(views, Keys.Delete);
                Assert.Equal(new[] { "Neue Gruppe 1" }, Texts(views.Nodes));
                TestHost.KeyDown(views, Keys.Delete);
                // Deleting the only remaining view replaces it with a new one, numbered 3 and not
                // 1, so one view is left.
                Assert.Equal(new[] { "Neue Gruppe 3" }, Texts(views.Nodes));
                Assert.Single(host.Core.UserViews);

                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                // The view is named explicitly, and clicking it then lists only Volume.
                host.AddToView("Volume", "Neue Gruppe 3");
                TestHost.Click(views.Nodes[0]);
                TestHost.Pump();
                Assert.Equal(new[] { "Volume" }, host.Column(MainWindow.PVC_Function));
            }
        }

        [Fact]
        public void Job14_AddRemoveFunctions()
        {
            using (TestHost host = new TestHost())
            {
                GDCUserView view = host.Core.UserViews[0];
                // The third FBlock of the first catalogue holds StationName; adding from the
                // catalogue opens a dialog for the instance.
                TestHost.Click(host.FCatView.Nodes[0].Nodes[2]);
                TestHost.Pump();
                // Closing the dialog without OK adds nothing.
                TestHost.OnDialog(dialog => dialog.Close());
                host.AddToView("StationName");
                Assert.Empty(view.FunctionList);
                TestHost.OnDialog(dialog =>
                {
                    // Instance "FF" disables OK; "02" is accepted and the function is added with
                    // InstID 2.
                    dialog.Controls["TB_InstID"].Text = "FF";
                    Assert.False(dialog.Controls["BTN_OK"].Enabled);
                    dialog.Controls["TB_InstID"].Text = "02";
                    ((Button)dialog.Controls["BTN_OK"]).PerformClick();
                });
                host.AddToView("StationName");
                Assert.Equal((0x31u, 2u, 0x420u), view.FunctionList.Select(f => (f.FBlockID, f.InstID, f.FunctionID)).Single());

                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                host.AddToView("Volume");
                // Adding Volume twice leaves one entry, as the list below shows.
                host.AddToView("Volume");
                GDCFunction mute = (GDCFunction)host.Row("Mute").Tag;
                // Dropping the Mute row's GDCFunction onto the user views, raised by reflection,
                // appends it after the entries added earlier.
                TestHost.Invoke(host.UserViews, "OnDragDrop", new DragEventArgs(new DataObject(new System.Collections.Generic.List<GDCFunction> { mute }),
                    0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Assert.Equal(new[] { "StationName", "Volume", "Mute" }, view.FunctionList.Select(f => Helpers.GetFunctionName(f.FBlockID, f.InstID, f.FunctionID)));

                host.OpenView();
                host.Click(host.Row("Volume").Cells[MainWindow.PVC_Supervise]);
                Assert.Contains((0x22u, 1u, 0x400u), host.Bus.SupervisedProperties);
                host.Click(host.Row("Volume").Cells[MainWindow.PVC_Function], MouseButtons.Right);
                host.ClickMenu("mPropertyView_CtxMnuRows", "Aus Funktionssicht entfernen");
                // Removing a supervised function from the view also ends its supervision on the
                // bus.
                Assert.DoesNotContain((0x22u, 1u, 0x400u), host.Bus.SupervisedProperties);

                host.Click(host.Row("Mute").Cells[MainWindow.PVC_Function]);
                // The Delete key in the grid removes the selected Mute row as well.
                TestHost.KeyDown(host.Grid, Keys.Delete);
                Assert.Equal(new[] { "StationName" }, host.Column(MainWindow.PVC_Function));
            }
        }

        [Fact]
        public void Job15_ExportImport()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                host.AddToView("Volume");
                string file = Path.Combine(host.Folder, "Radio.xml");
                // Call reaches private MainWindow handlers; the exported XML names the GDCUserView
                // type.
                Assert.True(Call<bool>(host, "UserViews_ExportView", host.Core.UserViews[0], file));
                Assert.Contains("GDCUserView", File.ReadAllText(file));

                Assert.True(Call<bool>(host, "UserViews_ImportView", file));
                GDCUserView imported = host.Core.UserViews[1];
                // The exported view was the default "Neue Gruppe 1", so the name "Radio" comes
                // from the file name.
                Assert.Equal("Radio", imported.Name);
                // The imported view shares the same GDCFunction object as the original, not a
                // copy.
                Assert.Same(host.Core.UserViews[0].FunctionList.Single(), imported.FunctionList.Single());
                Assert.Equal("Radio", host.UserViews.SelectedNode.Text);

                string bad = Path.Combine(host.Folder, "bad.xml");
                File.WriteAllText(bad, "no view");
                string caption = null;
                // The handler records the caption of the error dialog and closes it.
                TestHost.OnDialog(dialog => { caption = dialog.Text; dialog.Close(); });
                Assert.False(Call<bool>(host, "UserViews_ImportView", bad));
                Assert.Equal("Fehler", caption);
                // A failed import adds no view.
                Assert.Equal(2, host.Core.UserViews.Count);
            }
        }

        /// <summary>
        /// Finds the non-public instance method by name and argument count; Single throws if none
        /// or more than one match. The result is cast to T.
        /// </summary>
        private static T Call<T>(TestHost host, string method, params object[] arguments)
        {
            return (T)typeof(MainWindow).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == method && m.GetParameters().Length == arguments.Length).Invoke(host.Window, arguments);
        }

        [Fact]
        public void Job16_Configuration()
        {
            // The folder outlives the first host, so the second host reopens the configuration
            // that the first one left there when it was disposed.
            string folder;
            using (TestHost host = new TestHost())
            {
                folder = host.Folder;
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                host.AddToView("Volume");
                host.OpenView();
                host.Click(host.Row("Volume").Cells[MainWindow.PVC_Supervise]);
                host.Click(host.Grid.Columns[MainWindow.PVC_Function], MouseButtons.Right);
                host.ClickMenu("mPropertyView_CtxMnuColumns", "Nach Funktionsblöcken gruppieren");
                host.Click(host.Grid.Columns[MainWindow.PVC_Function], MouseButtons.Right);
                host.ClickMenu("mPropertyView_CtxMnuColumns", "Spalte Einheit");
                // The width is set directly on the model rather than by dragging.
                host.Core.ColumnConfigs[MainWindow.PVC_Value].Width = 123;
                TestHost.Click(host.UserViews.Nodes[0], MouseButtons.Right);
                host.ClickMenu("mUserViews_CtxMnu", "Gruppe hinzufügen");
            }

            using (TestHost host = new TestHost(folder))
            {
                Assert.Equal(2, host.Core.UserViews.Count);
                GDCFunction volume = host.Core.UserViews[0].FunctionList.Single();
                Assert.Equal((0x22u, 1u, 0x400u), (volume.FBlockID, volume.InstID, volume.FunctionID));
                Assert.True(volume.Supervise);
                // The reloaded Volume entry is linked to a function shadow again, with no
                // measurement running.
                Assert.NotNull(volume.FunctionShadow);
                Assert.Equal("Neue Gruppe 1", host.UserViews.SelectedNode.Text);
                Assert.False(host.Core.GroupByFBlock);
                Assert.False(host.Core.ColumnConfigs[MainWindow.PVC_Unit].Visible);
                Assert.Equal(123, host.Core.ColumnConfigs[MainWindow.PVC_Value].Width);
            }
        }

        [Fact]
        public void Job17_SystemViewer()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                TabControl tabs = host.Find<TabControl>("mTabControl");
                // Switching to the FCat tab first lets the test show that a request from the
                // system viewer switches back to the System tab.
                tabs.SelectedIndex = 1;

                host.Bus.ShowInDeviceTree(0x0180);
                TestHost.Pump();
                Assert.Equal("System", tabs.SelectedTab.Text);
                Assert.Equal("Device: 0x0180", host.SystemView.SelectedNode.Text);
            }
        }

        [Fact]
        public void Job18_HostEvents()
        {
            using (TestHost host = new TestHost())
            {
                string catalogue = Path.Combine(host.Folder, "catalogue.xml");
                File.WriteAllText(catalogue, "<Catalogues><Catalogue name=\"Changed\" /></Catalogues>");
                // Reloading the catalogue rebuilds the FCat tree from the new file.
                host.Form.App.Catalogue.Load(catalogue);
                Assert.Equal(new[] { "Changed" }, Texts(host.FCatView.Nodes));

                host.Find<TabControl>("mTabControl").SelectedIndex = 0;
                host.Bus.ChangeConfiguration();
                // A configuration change on the bus switches to the FCat tab.
                Assert.Equal("FCat", host.Find<TabControl>("mTabControl").SelectedTab.Text);
                int rebuilt = 0;
                // The counter is attached only now, so exactly one function list rebuild is
                // expected from the click below.
                host.Core.FunctionListChanged += (sender, e) => rebuilt++;
                TestHost.Click(host.FCatView.SelectedNode);
                Assert.Equal(1, rebuilt);

                host.StartMeasurement();
                host.Item("mToolStrip1_RemoveInactive").PerformClick();
                // While Core is deactivated, the FBlock list reply has no effect on the tree,
                // which keeps the two devices left by RemoveInactive; after reactivation a Pump
                // applies it.
                host.Core.Deactivated = true;
                host.Bus.RequestFBlockList();
                TestHost.Pump();
                Assert.Equal(2, host.SystemView.Nodes.Count);
                host.Core.Deactivated = false;
                TestHost.Pump();
                Assert.Equal(3, host.SystemView.Nodes.Count);

                ((ToolStripMenuItem)host.Form.MainMenuStrip.Items[1]).DropDownItems[0].PerformClick();
                TestHost.Invoke(host.Window, "OnHelpRequested", new HelpEventArgs(Point.Empty));
                Assert.Equal(new uint[] { 200, 200 }, host.Form.App.HelpContexts);

                TestHost.Click(host.SystemView.Nodes[0].Nodes[1]);
                host.OpenView();
                // The shadow is taken before closing so its event can be inspected afterwards.
                IFBlockShadow shadow = ((GDCFBlock)host.SystemView.Nodes[0].Nodes[1].Tag).FBlockShadow;
                host.Form.Close();
                // The event's private field of the same name is read by reflection; null means
                // that closing detached every handler.
                Assert.Null(shadow.GetType().GetField("FunctionListChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shadow));
                // Closing the form clears Core.Instance, disposes the window and leaves the
                // configuration file on disk.
                Assert.Null(Core.Instance);
                Assert.True(host.Window.IsDisposed);
                Assert.True(File.Exists(host.ConfigurationFile));
            }
        }
    }
}
