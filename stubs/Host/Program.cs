// Stand-in for the host measurement application: a short program that does the host's part and
// no more. It loads the monitor (Core) from the configuration or creates it, opens the
// configuration, embeds the monitor's control, drives the measurement from its menu, and saves
// the monitor with the configuration on closing.
using System;
using System.IO;
using System.Windows.Forms;
using Vector.CANalyzer.MOST.FBlockMonitor;
using Vector.CANalyzer.Serialization;

namespace HostStandIn
{
    public static class Program
    {
        /// <summary>
        /// Arguments: catalogue file, bus file, configuration file, settings file; the sample
        /// data beside the program and files in the current folder by default.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Application.EnableVisualStyles();
            Application.Run(new HostForm(
                args.Length > 0 ? args[0] : Path.Combine(data, "catalogue.xml"),
                args.Length > 1 ? args[1] : Path.Combine(data, "bus.xml"),
                args.Length > 2 ? args[2] : "FBlockMonitor.config.xml",
                args.Length > 3 ? args[3] : "FBlockMonitor.ini"));
        }
    }

    public class HostForm : Form
    {
        private readonly string mConfigurationFile;

        public HostForm(string catalogueFile, string busFile, string configurationFile, string settingsFile)
        {
            mConfigurationFile = configurationFile;
            App = new StandInApplication(catalogueFile, busFile, settingsFile);
            if (File.Exists(configurationFile))
            {
                using (FileStream stream = File.OpenRead(configurationFile))
                {
                    Core = (Core)new TextFormatter().Deserialize(stream);
                }
            }
            else
            {
                Core = new Core(App);
            }
            App.OpenConfiguration();

            Text = "Host";
            Size = new System.Drawing.Size(900, 650);
            Control monitor = Core.Control;
            monitor.Dock = DockStyle.Fill;
            Controls.Add(monitor);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem measurement = new ToolStripMenuItem("Measurement");
            measurement.DropDownItems.Add("Start", null, (sender, e) => StartMeasurement());
            measurement.DropDownItems.Add("Stop", null, (sender, e) => StopMeasurement());
            ToolStripMenuItem help = new ToolStripMenuItem("Help");
            help.DropDownItems.Add(new ToolStripMenuItem("Help", null, (sender, e) => Core.HelpRequested(), Keys.F1));
            menu.Items.Add(measurement);
            menu.Items.Add(help);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        public StandInApplication App { get; }

        public Core Core { get; }

        public void StartMeasurement()
        {
            Core.InitMeasurement();
            App.Bus.Start();
            Core.StartMeasurement();
        }

        public void StopMeasurement()
        {
            Core.StopMeasurement();
            App.Bus.Stop();
            Core.EndMeasurement();
        }

        /// <summary>
        /// Saves the monitor with the configuration, then disposes it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            using (FileStream stream = File.Create(mConfigurationFile))
            {
                new TextFormatter().Serialize(stream, Core);
            }
            Core.Dispose();
        }
    }
}
