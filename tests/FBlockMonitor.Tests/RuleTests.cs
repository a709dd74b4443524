/*
 * Checks the monitor's rules one by one against a TestHost, which runs the host program on the
 * sample catalogue and bus in a temporary folder. Several tests reach non-public fields and
 * methods through reflection to read state or call a step directly. Others drive the window with
 * clicks and keys and then pump the message loop, so the monitor's update timer can apply the
 * change before anything is asserted. Each host is disposed at the end of its test; the column
 * test reuses a host's folder to read back the configuration it saved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using HostStandIn;
using Vector.CANalyzer.MOST;
using Vector.CANalyzer.MOST.FBlockMonitor;
using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;
using Vector.MOST;
using Xunit;

namespace FBlockMonitor.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name only. An overloaded name makes GetMethod
        /// throw, and a wrong name yields null and then a NullReferenceException. Exceptions thrown
        /// inside the method arrive wrapped in a TargetInvocationException.
        /// </summary>
        private static object Call(object target, string method, params object[] arguments)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        [Fact]
        public void AddUpdateMatter_QueuesEachMatterOnce_AndUmAllReplacesTheQueue()
        {
            using (TestHost host = new TestHost())
            {
                // The measurement starts without waiting for the registry. The private queue is
                // then emptied so that only the matters added below are compared.
                host.Form.StartMeasurement();
                List<UpdateMatter> queue = (List<UpdateMatter>)typeof(Core).GetField("mUpdateMatterList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Core);
                queue.Clear();

                host.Core.AddUpdateMatter(UpdateMatter.UM_FBlockState);
                host.Core.AddUpdateMatter(UpdateMatter.UM_Overload);
                host.Core.AddUpdateMatter(UpdateMatter.UM_FBlockState);
                // Adding FBlockState, Overload and FBlockState leaves two entries, because the
                // repeated FBlockState is dropped and the first order is kept.
                Assert.Equal(new[] { UpdateMatter.UM_FBlockState, UpdateMatter.UM_Overload }, queue.ToArray());

                host.Core.AddUpdateMatter(UpdateMatter.UM_All);
                host.Core.AddUpdateMatter(UpdateMatter.UM_SpyChanged);
                // UM_All replaces both queued entries, and UM_SpyChanged added after it is not
                // queued at all.
                Assert.Equal(new[] { UpdateMatter.UM_All }, queue.ToArray());
            }
        }

        [Fact]
        public void DevicesAndFBlocks_AreInsertedInTheirOrder()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                // Invoke writes the method's by-ref second argument back into this array, so
                // arguments[1] holds the device afterwards.
                object[] arguments = { 0x120u, null };
                Assert.True((bool)Call(host.Core, "Device", arguments));
                // The new address 0x120 lands between 0x100 and 0x180, so the list stays sorted by
                // address.
                Assert.Equal(new uint[] { 0x100, 0x120, 0x180, 0x200 }, host.Core.DeviceList.Select(device => device.DeviceAdr));
                arguments[0] = 0x180u;
                Assert.False((bool)Call(host.Core, "Device", arguments));
                // 0x180 already exists, so Device returns false and hands back the existing device
                // at index 2 instead of adding one.
                Assert.Same(host.Core.DeviceList[2], arguments[1]);

                // The registry is fetched again after inactive entries are removed. The second
                // device's FBlocks must then come back sorted by name.
                host.Item("mToolStrip1_RemoveInactive").PerformClick();
                host.Item("mToolStrip1_CentralRegistryGet").PerformClick();
                TestHost.Pump();
                Assert.Equal(new[] { "Diag.01", "Tuner.01" }, host.SystemView.Nodes[1].Nodes.Cast<TreeNode>().Select(node => node.Text));
            }
        }

        [Fact]
        public void StoredColumnConfigs_GetTheTenthColumnOrDefaults_AndTheFixedColumns()
        {
            string folder;
            using (TestHost host = new TestHost())
            {
                // The folder is read only after the host is disposed, because config.xml is
                // expected to be written by then.
                folder = host.Folder;
            }
            string file = Path.Combine(folder, "config.xml");
            XDocument configuration = XDocument.Load(file);
            List<XElement> columns = configuration.Root.Elements("Entry").Single(entry => (string)entry.Attribute("name") == "ColumnConfigs").Elements("Item").ToList();
            // Only the tenth stored column is removed here, so nine stored items remain and the
            // tenth has to come from the defaults.
            columns[9].Remove();
            columns[MainWindow.PVC_Supervise].Elements().Single(entry => (string)entry.Attribute("name") == "Width").Value = "99";
            columns[MainWindow.PVC_Supervise].Elements().Single(entry => (string)entry.Attribute("name") == "Visible").Value = "False";
            columns[MainWindow.PVC_Value].Elements().Single(entry => (string)entry.Attribute("name") == "Width").Value = "77";
            configuration.Save(file);

            using (TestHost host = new TestHost(folder))
            {
                List<GDCColumnConfig> configs = host.Core.ColumnConfigs;
                // With nine stored items the list still holds ten columns. TimeStamp keeps 75 and
                // Value keeps its stored 77. Supervise ignores the stored 99 and False and stays
                // at 25 and visible.
                Assert.Equal(10, configs.Count);
                Assert.Equal(75, configs[MainWindow.PVC_TimeStamp].Width);
                Assert.Equal(77, configs[MainWindow.PVC_Value].Width);
                Assert.Equal(25, configs[MainWindow.PVC_Supervise].Width);
                Assert.True(configs[MainWindow.PVC_Supervise].Visible);
                Assert.False(configs[MainWindow.PVC_FBlock].Visible);
            }

            // The list still holds its ten references. Removing entries 3 to 8 leaves only items 0
            // to 2 in the file.
            columns.Skip(3).Take(6).ToList().ForEach(column => column.Remove());
            configuration.Save(file);
            using (TestHost host = new TestHost(folder))
            {
                Assert.Equal(10, host.Core.ColumnConfigs.Count);
                // With three items stored, Value comes back at 100 instead of the 77 written
                // earlier.
                Assert.Equal(100, host.Core.ColumnConfigs[MainWindow.PVC_Value].Width);
            }
        }

        [Fact]
        public void ColumnConfigWidths_AreClampedToTheirMinimum()
        {
            // A minimum of 5 and a width of 8 both read back as 10. The width is raised to meet
            // the minimum.
            GDCColumnConfig config = new GDCColumnConfig(5, 8);
            Assert.Equal(10, config.MinWidth);
            Assert.Equal(10, config.Width);

            config.MinWidth = 15;
            // Each minimum is compared in the following asserts: 15 reads back as 20 and 40 as 40.
            // The width rises along with the minimum, and a width of 3 stays at the current
            // minimum of 20.
            Assert.Equal(20, config.MinWidth);
            Assert.Equal(20, config.Width);
            config.Width = 3;
            Assert.Equal(20, config.Width);
            config.MinWidth = 40;
            Assert.Equal(40, config.Width);
        }

        [Fact]
        public void UserViews_KeepTheirDefaultNames_AndHoldAFunctionOnce()
        {
            using (TestHost host = new TestHost())
            {
                GDCUserView view = new GDCUserView();
                string defaultName = view.Name;
                // The expected default name carries the number 2 while the host's first view is
                // present.
                Assert.Equal("Neue Gruppe 2", defaultName);
                view.Name = "Radio";
                Assert.Equal("Radio", view.TreeNode.Text);
                // Setting the bare text "Neue Gruppe" gives back the view's numbered default name
                // rather than that text.
                view.Name = "Neue Gruppe";
                Assert.Equal(defaultName, view.Name);

                // Modified is cleared first, so the next assert shows that adding null changes
                // nothing.
                host.Form.App.Modified = false;
                view.AddFunction(null);
                Assert.False(host.Form.App.Modified);
                view.AddFunction(host.Core.FunctionCache.GetFunction(0x22, 1, 0x400));
                // This is a separate GDCFunction built from a new shadow for the same key. It
                // still counts as a duplicate, so the view keeps one function.
                view.AddFunction(new GDCFunction(host.Core.ShadowService.CreateFBlockShadow(0x22, 1).CreateFunction(0x400)));
                Assert.Single(view.FunctionList);
                Assert.True(host.Form.App.Modified);
            }
        }

        [Fact]
        public void FunctionCache_SharesOneFunctionAKey_AndResetKeepsOnlyWhatViewsHold()
        {
            using (TestHost host = new TestHost())
            {
                FunctionCache cache = host.Core.FunctionCache;
                GDCFunction volume = cache.GetFunction(0x22, 1, 0x400);
                Assert.Same(volume, cache.GetFunction(0x22, 1, 0x400));
                // A key that differs only in its second part, 2 instead of 1, gets its own
                // function.
                Assert.NotSame(volume, cache.GetFunction(0x22, 2, 0x400));
                GDCFunction mute = cache.GetFunction(0x22, 1, 0x401);

                host.Core.UserViews[0].AddFunction(volume);
                IFunctionShadow shadow = volume.FunctionShadow;
                // Reset keeps only volume, which a view holds. It stays cached under its key with
                // a new, non-null shadow. mute loses its shadow, and asking for its key builds a
                // new function.
                cache.Reset();
                Assert.Same(volume, cache.GetFunction(0x22, 1, 0x400));
                Assert.NotSame(shadow, volume.FunctionShadow);
                Assert.NotNull(volume.FunctionShadow);
                Assert.Null(mute.FunctionShadow);
                Assert.NotSame(mute, cache.GetFunction(0x22, 1, 0x401));
            }
        }

        /// <summary>
        /// Builds a Parameter catalogue node from the type name and attributes and calls GetValue
        /// and GetRawValue on a function without a shadow. The two results are joined with "|", so
        /// "|" alone means both came out empty.
        /// </summary>
        private static string Value(string type, string attributes, FakeParam param)
        {
            param.FCatNode = new CatalogueNode(XElement.Parse("<Parameter type=\"" + type + "\" " + attributes + " />"));
            ParameterType parameterType = (ParameterType)System.Enum.Parse(typeof(ParameterType), type);
            return (string)Call(new GDCFunction((IFunctionShadow)null), "GetValue", param, parameterType) + "|"
                + (string)Call(new GDCFunction((IFunctionShadow)null), "GetRawValue", param, parameterType);
        }

        [Fact]
        public void ParameterValues_FollowTheirType()
        {
            // A float gives both forms: 12.5 as its value and the dump 0A FF as spaced hex. An
            // untransmitted float, a 64-bit unsigned and an array give neither. A struct gives
            // only raw hex, and an empty struct gives nothing.
            Assert.Equal("12.5|0A FF", Value("PARAMTYPE_FLOAT", "", new FakeParam { ValueDouble = 12.5, ValueDump = new byte[] { 0x0A, 0xFF } }));
            Assert.Equal("|", Value("PARAMTYPE_FLOAT", "scale=\"-1\"", new FakeParam { Transmitted = false, ValueDouble = 125 }));
            Assert.Equal("|", Value("PARAMTYPE_UNSIGNED", "precision=\"64\"", new FakeParam { ValueDouble = 7 }));
            Assert.Equal("|01 02 03 04 05 06 07 08 09", Value("PARAMTYPE_STRUCT", "", new FakeParam { ValueDump = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 } }));
            Assert.Equal("|", Value("PARAMTYPE_STRUCT", "", new FakeParam()));
            // In the dump 2, 41, 42, 0, the first byte selects the string code and the bytes up to
            // the terminating zero become "AB". No raw text is produced.
            Assert.Equal("AB|", Value("PARAMTYPE_STRING", "", new FakeParam { ValueDump = new byte[] { 2, 0x41, 0x42, 0 } }));
            Assert.Equal("|", Value("PARAMTYPE_ARRAY", "", new FakeParam { ValueInt = 3, ValueDump = new byte[] { 3 } }));
        }

        [Fact]
        public void TimeStamps_ShowSecondsWithMicroseconds_AndNoneAsBlank()
        {
            FakeFunctionShadow shadow = new FakeFunctionShadow { TimeStamp = 1234567890123 };
            GDCFunction function = new GDCFunction(shadow);
            // The timestamp 1234567890123 divided by 10^9 and cut to six decimals gives
            // 1234.567890. A timestamp of zero gives an empty string.
            Assert.Equal("1234.567890", Call(function, "GetTimeStampString", 0u));
            shadow.TimeStamp = 0;
            Assert.Equal("", Call(function, "GetTimeStampString", 0u));
        }

        [Fact]
        public void Strings_AreDecodedByTheirStringCode()
        {
            // The first dump byte selects the string code. ValueString is set to "Größe" so the
            // test can tell when that value is returned instead of the bytes being decoded.
            string Decode(params byte[] dump) => Helpers.GetString(new FakeParam { ValueDump = dump, ValueString = "Größe" });

            Assert.Equal("", Decode());
            // An empty dump gives "". Code 0 reads big-endian UTF-16 pairs up to 00 00. Code 1
            // returns ValueString. Code 2 reads C3 A4 as UTF-8 "ä". Code 3 reads one byte per
            // letter. Code 7 reads the two bytes 82 A0 as one character. Code 9 is unknown and
            // yields the error text.
            Assert.Equal("AB", Decode(0, 0, 0x41, 0, 0x42, 0, 0));
            Assert.Equal("Größe", Decode(1, 0x47, 0));
            Assert.Equal("ä", Decode(2, 0xC3, 0xA4, 0));
            Assert.Equal("AB", Decode(3, 0x41, 0x42, 0));
            Assert.Equal("あ", Decode(7, 0x82, 0xA0, 0));
            Assert.Equal("Die Funktion wies eine unbekannte Zeichenkodierung auf.", Decode(9, 0x41, 0));
        }

        [Fact]
        public void FunctionIDsGet_ReportsTheFirstReasonItCannotBeSent()
        {
            string Check(GDCFBlock fblock)
            {
                object[] arguments = { fblock, null, null };
                // The method is public and static, so Invoke takes null as its target. Its two
                // by-ref results land in arguments[1] and arguments[2].
                bool sendable = (bool)typeof(Helpers).GetMethod("Send_FktIDsGet").Invoke(null, arguments);
                return sendable + "|" + arguments[1] + "|" + arguments[2];
            }
            // Finds an FBlock by its position under a device's tree node and reads the GDCFBlock
            // from that node's Tag.
            GDCFBlock FBlock(TestHost host, int device, int fblock) => (GDCFBlock)host.Core.DeviceList[device].TreeNode.Nodes[fblock].Tag;

            using (TestHost host = new TestHost())
            {
                // With no FBlock, the result is false and only the third part holds a message.
                Assert.Equal("False||Bitte wählen Sie ein Gerät aus.", Check(null));
                host.StartMeasurement();
                Assert.Equal("True|SendenAudioAmp.01Alle Funktionskennungen abfragen|", Check(FBlock(host, 0, 1)));
            }

            string bus = Path.Combine(Path.GetTempPath(), "fbm-bypass-" + System.Guid.NewGuid() + ".xml");
            // A copy of the bus file is written with bypass turned on, so the same FBlocks fail
            // with other reasons.
            File.WriteAllText(bus, File.ReadAllText(Path.Combine(TestHost.DataFolder, "bus.xml")).Replace("bypass=\"Off\"", "bypass=\"On\""));
            using (TestHost host = new TestHost(null, bus))
            {
                host.StartMeasurement();
                Assert.StartsWith("False|SendenNetBlock.00Alle Funktionskennungen abfragen|Das Einbahnstraßennetzinterface", Check(FBlock(host, 0, 0)));
                Assert.EndsWith("senden Fehler bei der Nodeadressenkonfiguration", Check(FBlock(host, 0, 1)));
                // The FBlock is taken before the measurement stops. The last check therefore
                // reports the stopped measurement for an object that is still held.
                GDCFBlock audio = FBlock(host, 0, 1);
                host.Form.StopMeasurement();
                Assert.EndsWith("senden Messung nicht gestartet. Es können keine Nachrichten gesendet werden.", Check(audio));
            }
        }

        [Fact]
        public void InstanceIdDialog_AcceptsHex00ToFEOnly()
        {
            using (InstanceID_Dialog dialog = new InstanceID_Dialog())
            {
                Control text = dialog.Controls["TB_InstID"];
                Control ok = dialog.Controls["BTN_OK"];
                Assert.True(ok.Enabled);
                // A new dialog starts at 1 with OK enabled. "FE" is accepted as 0xFE, and "G1" is
                // not hex, so OK is disabled.
                Assert.Equal(1u, dialog.InstID);

                text.Text = "FE";
                Assert.True(ok.Enabled);
                Assert.Equal(0xFEu, dialog.InstID);
                text.Text = "G1";
                Assert.False(ok.Enabled);
            }
        }

        [Fact]
        public void RemovingAFunction_KeepsItSupervised_WhileAnotherViewHoldsIt()
        {
            using (TestHost host = new TestHost())
            {
                host.StartMeasurement();
                host.ShowFunctions(host.SystemView.Nodes[0].Nodes[1]);
                TestHost.Click(host.UserViews.Nodes[0], MouseButtons.Right);
                // A second view is added from the context menu. The FBlock is then clicked again
                // so that its rows, including Volume, are back in the grid before AddToView looks
                // them up.
                host.ClickMenu("mUserViews_CtxMnu", "Gruppe hinzufügen");
                TestHost.Click(host.SystemView.Nodes[0].Nodes[1]);
                TestHost.Pump();
                host.AddToView("Volume");
                host.AddToView("Volume", "Neue Gruppe 2");

                host.OpenView();
                // Volume is supervised from the first view, then its row is selected and removed
                // from that view with Delete.
                host.Click(host.Row("Volume").Cells[MainWindow.PVC_Supervise]);
                host.Click(host.Row("Volume").Cells[MainWindow.PVC_Function]);
                TestHost.KeyDown(host.Grid, Keys.Delete);
                Assert.Empty(host.Core.UserViews[0].FunctionList);
                // The function has left the first view, but the bus still supervises its key
                // because the second view holds it.
                Assert.Contains((0x22u, 1u, 0x400u), host.Bus.SupervisedProperties);
            }
        }
    }
}
