// Stand-in for the host measurement application as its plug-ins see it (IApplication,
// IMostApplication, IConfiguration, IGlobalOptions, ITimer): it holds the stand-in catalogue and
// bus, keeps its settings in a small INI file, and notes the help pages it is asked for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Vector.CANalyzer;
using Vector.CANalyzer.MOST;
using Vector.MOST;

namespace HostStandIn
{
    public class StandInApplication : IApplication, IMostApplication, IConfiguration, IGlobalOptions, ISerializable
    {
        private readonly string mSettingsFile;

        public StandInApplication(string catalogueFile, string busFile, string settingsFile)
        {
            mSettingsFile = settingsFile;
            Catalogue = new Catalogue(catalogueFile);
            Bus = new SimulatedBus(busFile, Catalogue);
            Current = this;
        }

        /// <summary>
        /// The application that a loaded configuration is handed back to.
        /// </summary>
        public static StandInApplication Current { get; private set; }

        public Catalogue Catalogue { get; }

        public SimulatedBus Bus { get; }

        public bool Modified { get; set; }

        /// <summary>
        /// The help contexts asked for, in order.
        /// </summary>
        public List<uint> HelpContexts { get; } = new List<uint>();

        #region IApplication, IConfiguration

        public event EventHandler ConfigurationOpened;

        public IConfiguration Configuration
        {
            get { return this; }
        }

        public IGlobalOptions Options
        {
            get { return this; }
        }

        public ITimer CreateGUITimer()
        {
            return new GuiTimer();
        }

        public void ShowHelp(uint context)
        {
            HelpContexts.Add(context);
        }

        /// <summary>
        /// Tells the components that the configuration is open.
        /// </summary>
        public void OpenConfiguration()
        {
            ConfigurationOpened?.Invoke(this, EventArgs.Empty);
        }

        public void SetModified()
        {
            Modified = true;
        }

        #endregion

        #region IMostApplication

        public IShadowService MostShadowService
        {
            get { return Bus; }
        }

        public IFCatManager MostFCatDatabase
        {
            get { return Catalogue; }
        }

        public IConfig MostConfig
        {
            get { return Bus; }
        }

        public ISystemViewerService MostSystemViewerService
        {
            get { return Bus; }
        }

        public INetworkInterface GetMostNetworkInterface(uint channel)
        {
            return Bus.GetNetworkInterface(channel);
        }

        #endregion

        #region IGlobalOptions

        /// <summary>
        /// Reads "key=value" under "[section]" in the settings file.
        /// </summary>
        public string GetSettingFileEntry(IGlobalOptions.SettingFile file, string section, string key, string defaultValue)
        {
            List<string> lines = ReadSettings();
            int index = FindEntry(lines, section, key);
            return index < 0 ? defaultValue : lines[index].Substring(key.Length + 1);
        }

        public void SetSettingFileEntry(IGlobalOptions.SettingFile file, string section, string key, string value)
        {
            List<string> lines = ReadSettings();
            int index = FindEntry(lines, section, key);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                int sectionIndex = lines.IndexOf("[" + section + "]");
                if (sectionIndex < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionIndex = lines.Count - 1;
                }
                lines.Insert(sectionIndex + 1, key + "=" + value);
            }
            File.WriteAllLines(mSettingsFile, lines);
        }

        private List<string> ReadSettings()
        {
            return File.Exists(mSettingsFile) ? File.ReadAllLines(mSettingsFile).ToList() : new List<string>();
        }

        private static int FindEntry(List<string> lines, string section, string key)
        {
            for (int i = lines.IndexOf("[" + section + "]") + 1; i > 0 && i < lines.Count && !lines[i].StartsWith("["); i++)
            {
                if (lines[i].StartsWith(key + "="))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        /// <summary>
        /// A configuration keeps no copy of the application: it is read back as the live one.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.SetType(typeof(ApplicationReference));
        }

        [Serializable]
        private class ApplicationReference : IObjectReference
        {
            private ApplicationReference(SerializationInfo info, StreamingContext context)
            {
            }

            public object GetRealObject(StreamingContext context)
            {
                return Current;
            }
        }

        /// <summary>
        /// A Windows Forms timer behind ITimer.
        /// </summary>
        private class GuiTimer : ITimer, IDisposable
        {
            private readonly System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer();

            public GuiTimer()
            {
                mTimer.Tick += (sender, e) => Elapsed?.Invoke(this, e);
            }

            public event EventHandler Elapsed;

            public uint Intervall
            {
                set { mTimer.Interval = (int)value; }
            }

            public void Start()
            {
                mTimer.Start();
            }

            public void Stop()
            {
                mTimer.Stop();
            }

            public void Dispose()
            {
                mTimer.Dispose();
            }
        }
    }
}
