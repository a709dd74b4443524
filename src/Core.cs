/*
 * Acts as the central controller of an FBlock monitor panel. It subscribes to events from the
 * host's shadow service, FCat database, config, configuration and network interface, and turns
 * each event into an UpdateMatter that AddUpdateMatter queues. InternalUpdate drains that queue:
 * at once while no measurement is running, and from a 250 ms GUI timer while the phase is Running.
 * Draining rebuilds the address-sorted device/FBlock tree, the FCat list and the list of displayed
 * functions, then raises change events for the GUI. Column layouts, user views and the grouping
 * flag persist through ISerializable under versioned keys, while the font is kept in a settings
 * file entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Vector.CANalyzer;
using Vector.CANalyzer.MOST;
using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;
using Vector.MOST;
using System.Runtime.Serialization;


namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    [Serializable]
    [Vector.CANalyzer.Serialization.RequiredApplicationVersion(70)]
    [Vector.CANalyzer.Serialization.Versionable(1, 0, 1)]
    public class Core : IControlProvider, IComponent, IDisposable, IMeasurementClient, IDeactivatableComponent, ISerializable, ICore
    {
        #region Privates / Konstanten
        //Singleton
        private static ICore sCore = null;
        //Application
        private IApplication mApp = null;
        /// <summary>
        /// Created lazily by the Control getter and null until the host first asks for the control,
        /// so every use in this class checks for null first.
        /// </summary>
        private IMainWindow mMainWindow = null;
        //ShadowService
        private IShadowService mShadowService = null;
        //FCatManager
        private IFCatManager mFCatDatabase = null;
        //Config
        private IConfig mMostConfig = null;
        //Configuration
        private IConfiguration mConfiguration = null;
        //NetworkInterface
        private INetworkInterface mNetworkInterface = null;
        //UpdateControl
        private bool mInitializing = true;
        /// <summary>
        /// Pending UpdateMatter values in arrival order; AddUpdateMatter keeps each value at most
        /// once, and once UM_All is queued nothing else is added until it has been drained.
        /// </summary>
        private List<UpdateMatter> mUpdateMatterList = null;
        /// <summary>
        /// Exists only between StartMeasurement and StopMeasurement or Dispose; StopTimer just
        /// pauses it, DisposeTimer releases it.
        /// </summary>
        private ITimer mUpdateTimer = null;
        private uint mUpdateInterval = 250; // Milliseconds
        /// <summary>
        /// InitMeasurement, StartMeasurement, StopMeasurement and EndMeasurement move this to Init,
        /// Running, Stop and End; only Running makes AddUpdateMatter leave work for the timer.
        /// </summary>
        private MeasurementPhase mMeasurementPhase = MeasurementPhase.End;
        private bool mMeasurementHasBeenStartetBefore = false;
        private DisplayMode mDisplayMode = CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView;
        //Shadows
        private FunctionCache mFunctionCache = null;
        //Lists
        private List<GDCFCat> mFCatList = null;
        private List<GDCDevice> mDeviceList = null;
        private List<GDCUserView> mUserViews = null;
        /// <summary>
        /// Functions currently shown in the grid; each one with a shadow has OnFunctionStateChanged
        /// attached, so replace it only through ClearListOfDisplayedFunctions followed by
        /// CreateListOfDisplayedFunctions.
        /// </summary>
        private List<GDCFunction> mDisplayedFunctions = null;

        /// <summary>
        /// Counter behind NewUniqueViewID; it is not persisted, so it restarts at 0 for every Core.
        /// </summary>
        private uint mUniqueViewID = 0;
        /// <summary>
        /// Shadows whose StateChanged and FunctionListChanged events currently carry this Core's
        /// handlers; UnregisterFBlocks detaches them and empties the list.
        /// </summary>
        private List<IFBlockShadow> mRegisteredFBlocks = null;

        private bool mGroupByFBlock = true; // true == FBlocks are displayed as treenodes, false == Sub-FBlocks are displayed as row of their PVs

        // Columns
        private List<GDCColumnConfig> mColumnConfigs = null;

        /// <summary>
        /// Zero means no channel is assigned; InitChannelDependentMembers then resets all channel
        /// state.
        /// </summary>
        private uint mChannel = 0;

        /// <summary>
        /// Copied from the config channel together with the AMS flag below; both must be true, with
        /// bypass Off, for CanSendMessages.
        /// </summary>
        private bool mIsActive_Channel = false;
        private bool mIsActive_AMS = false;

        /// <summary>
        /// On is the fallback whenever the network interface is missing or cannot report its bypass
        /// mode.
        /// </summary>
        private BypassMode mBypassMode = BypassMode.On;
        private bool mSpyActive = false;

        private TimingMode mTimingMode = TimingMode.Default;
        /// <summary>
        /// Local node address read from the network interface; Update_NodeAddress compares it with
        /// each device address, and it is 0 when unknown.
        /// </summary>
        private uint mNodeAddress = 0;

        /// <summary>
        /// Read in OnConfigurationOpened from a settings file entry that defaults to "1".
        /// </summary>
        private bool mUseDeviceNodeLikeUserView = true;

        /// <summary>
        /// While true, RegisterFBlocks and CreateListOfDisplayedFunctions return without doing
        /// anything and the timer is stopped.
        /// </summary>
        private bool mDeactivated = false;

        /// <summary>
        /// Becomes true in OnConfigurationOpened; the Control getter uses it to request a full
        /// update when the window is created after a configuration has already been opened.
        /// </summary>
        private bool mConfigurationIsOpen = false;

        #region Fonts

        /// <summary>
        /// Replaced by ReadFont when a configuration opens and by the Font setter; WriteFont stores
        /// it as text in the settings file.
        /// </summary>
        private Font mFont = new Font("Tahoma", 8.25f);

        #endregion // Fonts

        #region FunctionBitmaps
        /// <summary>
        /// The four state bitmaps are created once per Core, handed out by GetFunctionStateBitmap
        /// and disposed in Dispose, so callers use them without disposing them.
        /// </summary>
        private Bitmap mFunctionState_ValueValid = Properties.Resources.green.ToBitmap();
        private Bitmap mFunctionState_Available = Properties.Resources.green_question.ToBitmap();
        private Bitmap mFunctionState_NotAvailable = Properties.Resources.red.ToBitmap();
        private Bitmap mFunctionState_Unknown = Properties.Resources.grey.ToBitmap();

        #endregion // FunctionBitmaps
        #endregion // Privates / Konstanten
        #region Properties
        public static ICore Instance
        {
            get
            {
                return sCore;
            }
        }
        public IMainWindow MainWindow
        {
            get
            {
                return mMainWindow;
            }
        }
        public IShadowService ShadowService
        {
            get
            {
                return mShadowService;
            }
        }
        public IFCatManager FCatDatabase
        {
            get
            {
                return mFCatDatabase;
            }
        }
        public List<GDCFCat> FCatList
        {
            get
            {
                return mFCatList;
            }
        }

        /// <summary>
        /// Contains all active or inactive Devices (depending on filter) sorted by NodeAdr and FBlockID. 
        /// </summary>
        public List<GDCDevice> DeviceList
        {
            get
            {
                return mDeviceList;
            }
        }
        /// <summary>
        /// A list of Userviews containing "GDCFunction" objects.
        /// This list must stay at the same instance, the pointer for this list is stored in gui-controls.
        /// </summary>
        public List<GDCUserView> UserViews
        {
            get
            {
                return mUserViews;
            }
        }
        public List<GDCFunction> FunctionList
        {
            get
            {
                return mDisplayedFunctions;
            }
        }
        public FunctionCache FunctionCache
        {
            get
            {
                return mFunctionCache;
            }
        }

        public List<GDCColumnConfig> ColumnConfigs
        {
            get
            {
                return mColumnConfigs;
            }

        }

        public DisplayMode DisplayMode
        {
            get
            {
                return mDisplayMode;
            }
            set
            {
                mDisplayMode = value;

                // mInitializing stays true until OnConfigurationOpened, so before that the setter
                // only stores the mode and triggers no FBlock registration and no function list
                // rebuild.
                if (mInitializing == false)
                {
                    // Unregistering before registering keeps any shadow from getting the handlers
                    // attached twice.
                    UnregisterFBlocks();
                    RegisterFBlocks();
                    AddUpdateMatter(UpdateMatter.UM_FunctionList);
                }
            }
        }
        public MeasurementPhase MeasurementPhase
        {
            get
            {
                return mMeasurementPhase;
            }
        }

        public bool MeasurementIsRunning
        {
            get
            {
                // Init counts as running here too, although AddUpdateMatter defers work only in
                // Running.
                return (mMeasurementPhase == CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Init || mMeasurementPhase == CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Running);
            }
        }

        public bool MeasurementHasBeenStartetBefore
        {
            get
            {
                return mMeasurementHasBeenStartetBefore; 
            }
        }

        public bool CanSendMessages
        {
            get
            {
                // Example: an active channel with AMS active but bypass On still gives false.
                return (mIsActive_Channel && mIsActive_AMS && mBypassMode == BypassMode.Off);
            }
        }

        public uint NewUniqueViewID
        {
            get
            {
                // Increments before returning, so the first call yields 1 and 0 comes back only
                // after the uint wraps around.
                mUniqueViewID++;
                return mUniqueViewID;
            }
        }

        public bool GroupByFBlock
        {
            get
            {
                return mGroupByFBlock;
            }
            set
            {
                // Only stores the flag; the FBlock column's visibility follows it the next time
                // Adapt_ColumnConfigs runs.
                mGroupByFBlock = value;
            }
        }

        public bool OverloadMode
        {
            get
            {
                // Reads straight through to the shadow service, which both constructors set in
                // InitNonPersistentData.
                return mShadowService.OverloadMode;
            }
        }
        public uint Channel
        {
            get
            {
                return mChannel;
            }
        }
        public bool ChannelActive
        {
            get
            {
                return mIsActive_Channel;
            }
        }

        public bool SpyActive
        {
            get
            {
                return mSpyActive;
            }
        }

        public TimingMode TimingMode
        {
            get
            {
                return mTimingMode;
            }
        }

        public Font Font
        {
            get
            {
                return mFont;
            }
            set
            {
                // A null font is ignored and the current font stays in place.
                if (value == null)
                    return;

                mFont = value;
                // The settings entry is written first, then listeners are notified and the FBlock
                // tree is rebuilt with the new font in place.
                WriteFont();
                Fire_FontChanged();
                Update_FBlockList();
            }
        }

        public bool UseDeviceNodeLikeUserView
        {
            get
            {
                return mUseDeviceNodeLikeUserView;
            }
        }
        #endregion // Properties
        
        //########################################################
        #region Constructors
        //########################################################
        public Core(IApplication app)
        {
            mApp = app;

            // Non-persistent state comes first because it sets the singleton and subscribes to the
            // host services the rest of the Core relies on.
            InitNonPersistentData();

            // A new Core gets the default column layout and one empty user view.
            InitPersistentData();
        }
        //########################################################
        public Core(SerializationInfo info, StreamingContext context)
        {
            // The application is stored under "Application" by GetObjectData and must be restored
            // before InitNonPersistentData casts it to reach the services.
            mApp = (IApplication)info.GetValue("Application", typeof(IApplication));

            InitNonPersistentData();

            Vector.CANalyzer.Serialization.SerializationVersion serVersion = (Vector.CANalyzer.Serialization.SerializationVersion)info.GetValue("SerializationVersion", typeof(Vector.CANalyzer.Serialization.SerializationVersion));

            // Version 1.0.0 data carries column configs and user views, 1.0.1 adds GroupByFBlock;
            // these checks decide which keys are read, so the versions must stay in step with the
            // Versionable attribute and GetObjectData.
            if (serVersion.IsGreaterOrEqualTo(1,0,0))
            {
                mColumnConfigs	= (List<GDCColumnConfig>)	info.GetValue("ColumnConfigs",   typeof(List<GDCColumnConfig>));
                // Runs after the saved list is assigned: a saved list with fewer than 9 entries is
                // replaced by defaults, one with exactly 9 gets the index column appended, and the
                // fixed widths are reapplied.
                InitColumnConfigs(); // first create default, after setting configuration

                mUserViews      = (List<GDCUserView>)       info.GetValue("UserViews",       typeof(List<GDCUserView>));
                // A missing user view list falls back to a single empty view.
                if (mUserViews == null)
                {
                    InitUserViews();
                }
            }
            if (serVersion.IsGreaterOrEqualTo(1, 0, 1))
            {
                mGroupByFBlock = info.GetBoolean("GroupByFBlock");
                // Reapplied because the FBlock column's visibility depends on the grouping flag
                // just read; 1.0.0 data keeps the default true and therefore hides that column.
                Adapt_ColumnConfigs(); // to new settings
            }
        }
        //########################################################
        private void InitNonPersistentData()
        {
            // Every new Core overwrites the singleton; Dispose of any Core sets it back to null.
            sCore = this;

            // These casts require the application to implement IMostApplication as well.
            mShadowService = ((IMostApplication)mApp).MostShadowService;
            mShadowService.ChannelChanged +=new EventHandler(OnChannelChanged);

            mFCatDatabase = ((IMostApplication)mApp).MostFCatDatabase;
            mFCatDatabase.FCatDatabaseChanged += new EventHandler(OnFCatDatabaseChanged);

            mMostConfig = ((IMostApplication)mApp).MostConfig;
            mMostConfig.ConfigChanged += new EventHandler(OnConfigChanged);

            mConfiguration = mApp.Configuration;
            mConfiguration.ConfigurationOpened += new EventHandler(OnConfigurationOpened);

            (mApp as IMostApplication).MostSystemViewerService.WndOpenParamsChanged +=new WndOpenEventHandler(OnWndOpenParamsChanged);            

            mUpdateMatterList = new List<UpdateMatter>();
            mMeasurementPhase = CANalyzer.MOST.FBlockMonitor.MeasurementPhase.End;
            mDisplayMode = CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView;
            mDeviceList = new List<GDCDevice>();
            mFCatList = new List<GDCFCat>();
            mDisplayedFunctions = new List<GDCFunction>();
            mFunctionCache = new FunctionCache();
            mRegisteredFBlocks = new List<IFBlockShadow>();
            mUniqueViewID = 0;
            // Channel state is read last, once the shadow service and config it queries are in
            // place.
            InitChannelDependentMembers();
        }

        private void InitChannelDependentMembers()
        {
            mChannel = mShadowService.Channel;
            // Every early return below goes through ResetChannelDependentMembers, so no partial
            // subscriptions or stale flags are left behind.
            if (mChannel == 0)
            {
                ResetChannelDependentMembers();
                return;
            }

            mNetworkInterface = ((IMostApplication)mApp).GetMostNetworkInterface(mShadowService.Channel);
            if (mNetworkInterface == null)
            {
                ResetChannelDependentMembers();
                return;
            }
            mNetworkInterface.HwModeChanged +=new HwModeHandler(NetworkInterface_HwModeChanged);
            
            // These subscriptions are made before the config channel lookup; if that lookup fails,
            // the reset below detaches them again.
            mShadowService.FBlockListChanged +=new EventHandler(OnFBlockListChanged);
            mShadowService.OverloadModeChanged +=new EventHandler(OnOverloadModeChanged);
            
            IConfigChannel ch = mMostConfig.GetConfigChannel(mShadowService.Channel);
            if (ch == null)
            {
                ResetChannelDependentMembers();
                return;
            }
            mIsActive_Channel = ch.ChannelActive;
            mIsActive_AMS = ch.AMSActive;

            // Each Get call reports failure by returning false; the value is then forced back to
            // its default rather than keeping whatever the call left in the ref argument.
            if (!mNetworkInterface.GetAllBypass(ref mBypassMode))
                mBypassMode = BypassMode.On;

            if (!mNetworkInterface.GetSpyCtrl(ref mSpyActive))
                mSpyActive = false;

            if (!mNetworkInterface.GetTimingMode(ref mTimingMode))
                mTimingMode = TimingMode.Default;

            if (!mNetworkInterface.GetNodeAdr(ref mNodeAddress))
                mNodeAddress = 0;
        }

        private void ResetChannelDependentMembers()
        {
            if (mNetworkInterface != null)
            {
                // Detaching with a new delegate for the same method and target works because C#
                // delegate equality matches it to the one attached earlier.
                mNetworkInterface.HwModeChanged -= new HwModeHandler(NetworkInterface_HwModeChanged);
            }
            mNetworkInterface = null;
            if (mShadowService != null)
            {
                mShadowService.FBlockListChanged -= new EventHandler(OnFBlockListChanged);
                mShadowService.OverloadModeChanged -= new EventHandler(OnOverloadModeChanged);
            }

            // Same defaults as the failure paths in InitChannelDependentMembers, so an unassigned
            // channel reads as inactive with bypass On.
            mIsActive_Channel = false;
            mIsActive_AMS     = false;

            mBypassMode = BypassMode.On;
            mSpyActive = false;

            mTimingMode = TimingMode.Default;
            mNodeAddress = 0;
        }

        //########################################################
        private void InitPersistentData()
        {
            InitColumnConfigs();
            InitUserViews();
        }
        //########################################################
        private void InitColumnConfigs()
        {
            // Null after a fresh construction; a deserialized list arrives already set.
            if (mColumnConfigs == null)
            {
                mColumnConfigs = new List<GDCColumnConfig>();
            }
            // create configuration not before latter Construction (see Deserialization), some configuration must be changed after deserialization
            if (mColumnConfigs.Count < 9)
            {
                // The order of these entries is the column order; Adapt_ColumnConfigs reaches them
                // through the MainWindow PVC_ index constants.
                mColumnConfigs.Clear();
                // Supervise
                mColumnConfigs.Add(new GDCColumnConfig(25, 25));
                // Get
                mColumnConfigs.Add(new GDCColumnConfig(35, 35));
                // State
                mColumnConfigs.Add(new GDCColumnConfig(24, 24));
                // FBlock
                mColumnConfigs.Add(new GDCColumnConfig(20, 100));
                // Function
                mColumnConfigs.Add(new GDCColumnConfig(40, 175));
                // Type
                mColumnConfigs.Add(new GDCColumnConfig(20, 100));
                // WriteSize
                mColumnConfigs.Add(new GDCColumnConfig(20, 50));
                // ReadValue
                mColumnConfigs.Add(new GDCColumnConfig(20, 100));
                // WriteValue
                mColumnConfigs.Add(new GDCColumnConfig(20, 110));
            }
            // A list that has 9 entries here, from the defaults above or from older saved data,
            // gets the tenth column; lists of 10 or more are left as they are.
            if (mColumnConfigs.Count == 9)
            {
                // add always after deserialization
                mColumnConfigs.Add(new GDCColumnConfig(20, 75));
                // index (was named "(blank)" in older versions)
            }

            Adapt_ColumnConfigs();
        }
        //########################################################
        private void Adapt_ColumnConfigs()
        {
            // Supervise, Get and State get fixed width and min width and stay visible, overriding
            // whatever was saved.
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Supervise].MinWidth = 25;
            
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Get].MinWidth = 35;
            
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_State].MinWidth = 24;
            
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Function].MinWidth = 40;

            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Supervise].Width = 25;

            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Get].Width = 35;

            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_State].Width = 24;


            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Supervise].Visible = true;
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Get].Visible = true;
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_State].Visible = true;
            
            // When grouped by FBlock the FBlock appears as a tree node, so its column is hidden;
            // without grouping the column is shown.
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_FBlock].Visible = !mGroupByFBlock;
            
            mColumnConfigs[Vector.CANalyzer.MOST.FBlockMonitor.MainWindow.PVC_Function].Visible = true;
        }
        //########################################################
        private void InitUserViews()
        {
            // The UserViews property comment says GUI controls keep a pointer to this list, so it
            // is created only here and by deserialization.
            mUserViews = new List<GDCUserView>();
            mUserViews.Add(new GDCUserView());
        }
        #endregion // Constructors
        //########################################################

        //########################################################
        #region Timer
        //########################################################
        private void DisposeTimer()
        {
            if (mUpdateTimer != null)
            {
                mUpdateTimer.Stop();
                mUpdateTimer.Elapsed -= new EventHandler(OnUpdateTimer_Elapsed);
                ((IDisposable)mUpdateTimer).Dispose();
                mUpdateTimer = null;
            }
        }
        //########################################################
        private void InitTimer()
        {
            // Any existing timer is disposed first so no earlier Elapsed handler stays attached.
            DisposeTimer();
            if (mUpdateTimer == null && mApp != null)
            {
                mUpdateTimer = mApp.CreateGUITimer();
                mUpdateTimer.Intervall = mUpdateInterval;
                mUpdateTimer.Elapsed += new EventHandler(OnUpdateTimer_Elapsed);
            }

        }
        //########################################################
        private void StartTimer()
        {
            // Starts only while Running, so a call from the Deactivated setter outside a
            // measurement does nothing.
            if (mUpdateTimer != null && mMeasurementPhase == CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Running)
            {
                mUpdateTimer.Start();
            }
        }
        //########################################################
        private void StopTimer()
        {
            if (mUpdateTimer != null)
            {
                mUpdateTimer.Stop();
            }
        }
        #endregion // Timer
        //########################################################

        //########################################################
        #region EventHandlers
        //########################################################
        #region FromNetworkInterface
        private void NetworkInterface_HwModeChanged(Object sender, uint hwMode)
        {
            // Hardware mode changes are handled like config changes, which rebuild the FCat list,
            // registrations and displayed functions.
            AddUpdateMatter(UpdateMatter.UM_ConfigChanged);
        }
        #endregion // FromNetworkInterface
        #region FromController
        private void OnFBlockListChanged(object sender, EventArgs e)
        {
            AddUpdateMatter(UpdateMatter.UM_FBlockList);
        }
        private void OnFBlockStateChanged(IFBlockShadow fblockShadow)
        {
            bool update = false;
            // Uses |= rather than || so every device gets the MarkForUpdate call, not only those
            // up to the first one that returns true.
            foreach (GDCDevice device in mDeviceList)
            {
                update |= device.MarkForUpdate(
                    fblockShadow.DeviceAdr,
                    fblockShadow.FBlockID,
                    fblockShadow.InstID,
                    fblockShadow.FBlockState);
            }
            
            if (update)
            {
                // One UM_FBlockState is enough because AddUpdateMatter drops duplicates and
                // Update_FBlockState refreshes every device.
                AddUpdateMatter(UpdateMatter.UM_FBlockState);
            }
        }
        private void OnFunctionListChanged(IFBlockShadow fblockShadow)
        {
            AddUpdateMatter(UpdateMatter.UM_FunctionList);
        }
        private void OnFunctionStateChanged(IFunctionShadow functionShadow)
        {
            // Only the affected function is marked in the cache; the queued UM_FunctionState lets
            // FunctionCache.Update handle all marks in one pass.
            mFunctionCache.MarkForUpdate(functionShadow.FBlockID, functionShadow.InstID, functionShadow.FunctionID);
            AddUpdateMatter(UpdateMatter.UM_FunctionState);            
        }
        #endregion // FromController
        #region FromApplication
        private void OnConfigurationOpened(object sender, EventArgs e)
        {
            // Any nonzero integer in the setting turns the extended device view on; a missing
            // entry falls back to "1".
            mUseDeviceNodeLikeUserView = (0 != Convert.ToInt32(mApp.Options.GetSettingFileEntry(IGlobalOptions.SettingFile.CANalyzer, "MOST", "FBlockMonitor_ExtendedDeviceView", "1")));
            ReadFont();
            Fire_FontChanged();

            // From here on DisplayMode changes take effect at once, and the UM_All request
            // rebuilds everything for the opened configuration.
            mInitializing = false;
            AddUpdateMatter(UpdateMatter.UM_All);
            mConfigurationIsOpen = true;
        }
        #endregion // FromApplication
        #region FromFCatManager
        private void OnFCatDatabaseChanged(object sender, EventArgs e)
        {
            AddUpdateMatter(UpdateMatter.UM_ConfigChanged);
        }
        #endregion // FromFCatManager
        #region FromMost
        private void OnConfigChanged(object sender, EventArgs e)
        {
            AddUpdateMatter(UpdateMatter.UM_ConfigChanged);
        }
        private void OnChannelChanged(object sender, EventArgs e)
        {
            // reinitialize channel dependent members of Core
            mInitializing = true;
            ResetChannelDependentMembers();
            InitChannelDependentMembers();
            mInitializing = false;

            // After a channel switch the config-dependent state is rebuilt through
            // UM_ConfigChanged.
            AddUpdateMatter(UpdateMatter.UM_ConfigChanged);
        }
        private void OnOverloadModeChanged(object sender, EventArgs e)
        {
            AddUpdateMatter(UpdateMatter.UM_Overload);
        }

        private void OnWndOpenParamsChanged(WndId id, WndOpenParams wndParams)
        {
            // Only requests to open the device tree view are handled; other window ids are
            // ignored.
            if (id != WndId.DeviceTreeView)
                return;

            foreach (GDCDevice device in mDeviceList)
            {
                // The node address is compared as long; the break below means only the first
                // matching device is handled.
                if ((long)device.DeviceAdr == wndParams.NodeAddress)
                {
                    // if focused, if the SystemView tree has the focus,
                    // the selection will be processed in the function Update_FBlockList
                    if (device.TreeNode.TreeView == null)
                    {
                        // Device was not shown in System Browser
                        Update_All();
                    }

                    if (mMainWindow != null)
                    {
                        mMainWindow.TabControl_SwitchToTab(DisplayMode.SystemView);
                    }

                    // Going through the property setter re-registers FBlocks for the current
                    // selection and queues a function list rebuild.
                    DisplayMode = CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView;

                    // Select Device
                    if (mMainWindow != null)
                    {
                        mMainWindow.SetFocusToCurrentView();
                    }
                    // Listeners receive the device's tree node so they can select it in the
                    // SystemView.
                    Fire_SelectedDeviceChanged(device.TreeNode);
                    
                    break; // Stop ForEach Loop
                }
            }
        }
		#endregion // FromMost
        #region FromTimers
        private void OnUpdateTimer_Elapsed(object sender, EventArgs e)
        {
            // Runs on the GUI timer created by InitTimer, which exists only during a measurement.
            InternalUpdate();
        }
        #endregion // FromTimers
        #endregion // EventHandlers

        //########################################################
        #region Update Controls
        //########################################################
        private void InternalUpdate()
        {
            // Previous values are kept so that only actual changes queue an update matter.
            BypassMode og_BypassMode = mBypassMode;
            bool og_SpyActive = mSpyActive;
            uint og_NodeAdr = mNodeAddress;

            // Without a network interface the values are forced to their defaults on every tick.
            if (mNetworkInterface == null)
            {
                mBypassMode = BypassMode.On; // no Supervise Checkbox in Device- and User-View
                mSpyActive = false;
                mNodeAddress = 0;
            }
            else
            {
                if (!mNetworkInterface.GetAllBypass(ref mBypassMode))
                    mBypassMode = BypassMode.On;

                if (!mNetworkInterface.GetSpyCtrl(ref mSpyActive))
                    mSpyActive = false;

                if (!mNetworkInterface.GetNodeAdr(ref mNodeAddress))
                    mNodeAddress = 0;
            }

            if (og_BypassMode != mBypassMode)
                AddUpdateMatter(UpdateMatter.UM_BypassChanged);
            if (og_SpyActive != mSpyActive)
                AddUpdateMatter(UpdateMatter.UM_SpyChanged);
            if (og_NodeAdr != mNodeAddress)
                AddUpdateMatter(UpdateMatter.UM_NodeAddressChanged);


            // Matters added during processing, such as UM_FunctionList from Update_FBlockList, are
            // appended and handled in this same loop. When no measurement is running,
            // AddUpdateMatter calls InternalUpdate itself, so the nested call drains the queue and
            // this loop then finds it empty.
            while (mUpdateMatterList.Count > 0)
            {
                // reads the first update matter and deletes it.
                UpdateMatter updateMat = mUpdateMatterList[0];
                mUpdateMatterList.RemoveAt(0);

                switch (updateMat)
                {
                    case UpdateMatter.UM_FBlockList:
                        Update_FBlockList();
                        break;
                    case UpdateMatter.UM_FBlockState:
                        Update_FBlockState();
                        break;
                    case UpdateMatter.UM_FunctionList:
                        Update_FunctionList();
                        break;
                    case UpdateMatter.UM_FunctionState:
                        Update_FunctionState();
                        break;
                    case UpdateMatter.UM_ConfigChanged:
                        Update_ConfigChanged();
                        break;
                    case UpdateMatter.UM_BypassChanged:
                        Fire_FunctionListChanged(); // may be to much, but updates supervise checkboxes correctly
                        Fire_NeedsUpdate_StatusBar();  // MostBus Status
                        Update_NodeAddress();
                        break;
                    case UpdateMatter.UM_Overload:
                        Fire_NeedsUpdate_ToolStrips();  // IpqAlign Button
                        Fire_NeedsUpdate_StatusBar();  // MostBus Status
                        break;
                    case UpdateMatter.UM_SpyChanged:
                        Fire_NeedsUpdate_StatusBar();  // MostBus Status
                        break;
                    case UpdateMatter.UM_NodeAddressChanged:
                        Update_NodeAddress();
                        break;
                    // UM_All and any value without its own case run the full update.
                    default:
                        Update_All();
                        break;
                }
            }
        }

        //---------------------------------------------------------------
        // Process updates for "UM_..." - UpdateMatters
        //---------------------------------------------------------------
        //########################################################
        private void Update_FBlockList()
        {
            UnregisterFBlocks(); // must be unregistered, because tree changes here

            // Sorting by device address, then FBlock ID, then instance ID lets the insertion loop
            // below keep each device's child nodes in the same order; e.g. (0x100,0x10,1),
            // (0x0FF,0x20,0), (0x100,0x10,0) becomes 0x0FF first, then 0x100/0x10/0, then
            // 0x100/0x10/1.
            List<FBlockInfo> shadowFBList = mShadowService.GetFBlockList();
            shadowFBList.Sort(Sort_FBlockInfo_Ascending);
            // IMPORTANT: List must be sorted by DeviceAdr, then by FBlockID, then by InstID sorted ASC.
            //            otherwise insert of FBlocks does not work correctly.

            foreach(GDCDevice dev in mDeviceList)
            {
                // Devices and FBlock nodes missing from the new list are not removed here; only
                // DeviceListRemoveInactive takes nodes out of the tree.
                dev.ResetState();
            }

            GDCDevice device;
            bool added;
            foreach(FBlockInfo shadowFBlockInfo in shadowFBList)
            {
                // Finds or creates the device in address order; its bool result is not needed
                // here.
                Device(shadowFBlockInfo.DeviceAdr, out device);

                added = false;
                // Walks the device's FBlock nodes in order: an equal node is updated in place, and
                // the new FBlock goes before the first greater node; if none is greater it is
                // appended below.
                foreach(TreeNode node in device.TreeNode.Nodes)
                {
                    GDCFBlock fblockInTree = node.Tag as GDCFBlock;

                    if (fblockInTree.Equals(shadowFBlockInfo.DeviceAdr, shadowFBlockInfo.FBlockID, shadowFBlockInfo.InstID))
                    {
                        fblockInTree.MarkForUpdate(shadowFBlockInfo.FBlockID, shadowFBlockInfo.InstID, shadowFBlockInfo.FBlockState);
                        added = true;
                        break;
                    }
                    else if (fblockInTree.GreaterThan(shadowFBlockInfo))
                    {
                        GDCFBlock newFBlock = new GDCFBlock(shadowFBlockInfo);
                        device.TreeNode.Nodes.Insert(node.Index, newFBlock.TreeNode);
                        device.MarkForUpdate();
                        added = true;
                        break;
                    }
                }

                if (!added)
                {
                    GDCFBlock newFBlock = new GDCFBlock(shadowFBlockInfo);
                    device.TreeNode.Nodes.Add(newFBlock.TreeNode);
                    device.MarkForUpdate();
                }
            }

            foreach(GDCDevice dev in mDeviceList)
            {
                // Each device is updated once after all insertions rather than per FBlock.
                dev.Update();
            }

            Fire_DeviceListChanged();

            // Registration follows the tree rebuild so the handlers go to the shadows of the
            // current selection.
            RegisterFBlocks();

            // In the SystemView the function grid depends on the selected device or FBlock, so it
            // is rebuilt too.
            if (DisplayMode == CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView)
            {
                AddUpdateMatter(UpdateMatter.UM_FunctionList);
            }
        }
        //########################################################
        private void Update_FBlockState()
        {
            foreach (GDCDevice device in mDeviceList)
            {
                device.Update();
            }
            Fire_NeedsUpdate_ToolStrips();
        }
        //########################################################
        private void Update_FunctionList()
        {
            // Clearing first detaches OnFunctionStateChanged from the old list's shadows before
            // the new list gets its handlers.
            ClearListOfDisplayedFunctions(); // must be called here, but not in "register/unregister FBlocks"
            CreateListOfDisplayedFunctions();
            Fire_FunctionListChanged();
        }
        //########################################################
        private void Update_FunctionState()
        {
            mFunctionCache.Update();
        }
        //########################################################
        private void Update_ConfigChanged()
        {
            ClearListOfDisplayedFunctions(); // must be called here, but not in "register/unregister FBlocks"
            UnregisterFBlocks();
            // Teardown order: displayed functions and FBlock handlers are detached and the cache
            // reset before the FCat list is rebuilt, and everything is attached again afterwards.
            mFunctionCache.Reset();
            Fire_FunctionListChanged();

            mFCatList.Clear();
            // Each FCat node from the database is wrapped in a new GDCFCat, replacing the previous
            // wrappers.
            IList<IFCatNode> cats = mFCatDatabase.FCatList;
            foreach (IFCatNode cat in cats)
            {
                mFCatList.Add(new GDCFCat(cat));
            }
            
            // ensure expanded Cat
            bool oneCatExpanded = false;
            foreach(GDCFCat gdcCat in mFCatList)
            {
                if(gdcCat.TreeNode.IsExpanded)
                {
                    oneCatExpanded = true;
                    break;
                }
            }
            // If no category node is expanded, the first one is; an empty FCat list is left alone.
            if (!oneCatExpanded && mFCatList.Count > 0)
            {
                mFCatList[0].TreeNode.Expand();
            }

            foreach(GDCDevice dev in mDeviceList)
            {
                dev.Update_FCatDependencies();
            }

            RegisterFBlocks();
            // Swaps the user views' entries for the cache's function objects after the cache reset
            // above.
            CreateUserViewsFunctionShadows();
            CreateListOfDisplayedFunctions();

            Fire_DeviceListChanged();
            Fire_ConfigChanged();            
        }

        private void Update_NodeAddress()
        {
            foreach (GDCDevice device in mDeviceList)
            {
                // Example: node address 0x100 with bypass Off flags device 0x100 as the service
                // node; with bypass On no device is flagged.
                if (device.DeviceAdr == mNodeAddress && mBypassMode == BypassMode.Off)
                {
                    device.IsServiceNode = true;
                }
                else
                {
                    device.IsServiceNode = false;
                }
                
                device.Update();
            }
        }
        //########################################################
        private void Update_All()
        {
            // Everything is marked first so each following step refreshes all data, not only what
            // events marked.
            mFunctionCache.MarkForUpdate();
            foreach (GDCDevice device in mDeviceList)
            {                
                device.MarkForUpdateFromShadow();
            }
            
            // Config runs first to rebuild FCats and registrations, then the tree, its states, the
            // function list and finally function states.
            Update_ConfigChanged();
            Update_FBlockList();
            Update_FBlockState();
            Update_FunctionList();
            Update_FunctionState();            
        }

        //########################################################
        public void AddUpdateMatter(UpdateMatter matter)
        {
            // A queued UM_All covers every matter, and a matter already queued is not added twice.
            // Example: queue [UM_FBlockList], add UM_All gives [UM_All]; a later UM_FunctionState
            // is dropped until UM_All is drained.
            if (mUpdateMatterList.Contains(UpdateMatter.UM_All) ||
                mUpdateMatterList.Contains(matter))
                return;

            if (matter == UpdateMatter.UM_All)
            {
                // all updates are performed, i.e. delete previous update matter
                mUpdateMatterList.Clear();
            }

            mUpdateMatterList.Add(matter);

            // Outside Running (Init, Stop or End) the queue is drained right away; while Running
            // the timer drains it every mUpdateInterval milliseconds.
            if (mMeasurementPhase != CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Running)
                InternalUpdate();
        }
        //########################################################
        private void RegisterFBlocks()
        {
            if (mDeactivated)
                return;

            // register FBlocks for events if they are on display
            if (mMainWindow != null)
            {
                // A selected FBlock takes priority and only its shadow is registered; otherwise
                // each FBlock under the selected device is; with no selection nothing is added.
                if (mMainWindow.SystemView_SelectedFBlock != null)
                {
                    IFBlockShadow shadow = mMainWindow.SystemView_SelectedFBlock.FBlockShadow;
                    if (shadow != null)
                    {
                        mRegisteredFBlocks.Add(shadow);
                    }
                }
                else if (mMainWindow.SystemView_SelectedDevice != null)
                {
                    TreeNodeCollection nodes = mMainWindow.SystemView_SelectedDevice.TreeNode.Nodes;
                    foreach (TreeNode node in nodes)
                    {
                        if (node.Tag is GDCFBlock) // no GDCFBlock_MN_SPY
                        {
                            IFBlockShadow shadow = (node.Tag as GDCFBlock).FBlockShadow;
                            if (shadow != null)
                            {
                                mRegisteredFBlocks.Add(shadow);
                            }
                        }
                    }
                }
            }

            // Subscribes every shadow in the list, including any left from an earlier call, so
            // UnregisterFBlocks has to run first.
            foreach (IFBlockShadow shadow in mRegisteredFBlocks)
            {
                if (shadow != null)
                {
                    shadow.StateChanged +=new FBlockStateHandler(OnFBlockStateChanged);
                    shadow.FunctionListChanged +=new FunctionListHandler(OnFunctionListChanged);
                }
            }
        }
        //########################################################
        private void UnregisterFBlocks()
        {
            foreach (IFBlockShadow shadow in mRegisteredFBlocks)
            {
                if (shadow != null)
                {
                    shadow.StateChanged -= new FBlockStateHandler(OnFBlockStateChanged);
                    shadow.FunctionListChanged -= new FunctionListHandler(OnFunctionListChanged);
                }
            }
            mRegisteredFBlocks.Clear();
        }
        //########################################################
        private void CreateListOfDisplayedFunctions()
        {
            if (mDeactivated)
                return;

            // The source is the selected FBlock's functions, else the selected device's in the
            // SystemView, or the selected user view's in the UserView; any other case, FCatView
            // included, gives an empty list.
            if (mDisplayMode == CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView && mMainWindow != null && mMainWindow.SystemView_SelectedFBlock != null)
            {
                mDisplayedFunctions = mMainWindow.SystemView_SelectedFBlock.FunctionList;                
            }
            else if (mDisplayMode == CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView && mMainWindow != null && mMainWindow.SystemView_SelectedDevice != null)
            {
                mDisplayedFunctions = mMainWindow.SystemView_SelectedDevice.FunctionList;
            }
            else if (mDisplayMode == CANalyzer.MOST.FBlockMonitor.DisplayMode.UserView && mMainWindow != null && mMainWindow.UserViews_SelectedView != null)
            {
                mDisplayedFunctions = mMainWindow.UserViews_SelectedView.FunctionList;
            }
            else
            {
                mDisplayedFunctions = new List<GDCFunction>();
            }

            // Create registered EventHandler
            foreach(GDCFunction function in mDisplayedFunctions)
            {
                if (function.FunctionShadow != null)
                {
                    function.FunctionShadow.StateChanged += new FunctionStateHandler(OnFunctionStateChanged);
                }
            }
        }
        //########################################################
        private void ClearListOfDisplayedFunctions()
        {
            // Remove registered EventHandlers
            foreach (GDCFunction function in mDisplayedFunctions)
            {
                // Detaches under the same null check that CreateListOfDisplayedFunctions used when
                // attaching.
                if (function.FunctionShadow != null)
                {
                    function.FunctionShadow.StateChanged -= new FunctionStateHandler(OnFunctionStateChanged);
                }
            }

            // Clear List
            mDisplayedFunctions = new List<GDCFunction>();            
        }
        //########################################################
        public void CreateUserViewsFunctionShadows()
        {
            foreach(GDCUserView view in mUserViews)
            {
                // An index loop because each entry is replaced in place.
                for(int i =0; i < view.FunctionList.Count; i++)
                {
                    // Supervise belongs to the view entry, so it is carried over to the object the
                    // cache returns for the same FBlock, instance and function IDs.
                    bool supervise = view.FunctionList[i].Supervise; // backup
                    view.FunctionList[i] = this.FunctionCache.GetFunction(view.FunctionList[i].FBlockID, view.FunctionList[i].InstID, view.FunctionList[i].FunctionID);
                    view.FunctionList[i].Supervise = supervise; // restore
                }
            }
        }
        #endregion // Update Controls
        //########################################################
        #region Helper Methods
        //########################################################        
        private bool Device(uint deviceAdr, out GDCDevice device)
        {
            // Linear search for the first device whose address is not smaller. Example: addresses
            // [0x100, 0x104]; 0x102 stops at i=1, is inserted before 0x104 and returns true; 0x104
            // stops at i=1 and returns the existing device with false; on an empty list the new
            // device goes to index 0.
            int i = 0;
            for (; i < mDeviceList.Count; i++)
                if (mDeviceList[i].DeviceAdr >= deviceAdr)
                    break;

            bool added = false;
            if (i == mDeviceList.Count || mDeviceList[i].DeviceAdr > deviceAdr)
            {
                GDCDevice newDevice = new GDCDevice(deviceAdr);
                mDeviceList.Insert(i, newDevice);
                added = true;
            }

            device = mDeviceList[i];
            return added;
        }
        //########################################################
        private static int Sort_FBlockInfo_Ascending(FBlockInfo x, FBlockInfo y)
        {
            // The first nonzero comparison among device address, FBlock ID and instance ID decides
            // the order.
            int res = x.DeviceAdr.CompareTo(y.DeviceAdr);
            if (res == 0)
            {
                res = x.FBlockID.CompareTo(y.FBlockID);
            }
            if (res == 0)
            {
                res = x.InstID.CompareTo(y.InstID);
            }
            return res;
        }
        //########################################################
        /// <summary>
        /// Removes all devices with their registered FBlocks which are not "active" from the list.
        /// </summary>
        public void DeviceListRemoveInactive()
        {
            // removes all FBlocks which are not in state "available"
            for (int d = mDeviceList.Count - 1; d >= 0 ; d--)
            {
                // Devices and FBlock nodes are walked backwards so removals do not shift entries
                // still to be visited.
                TreeNodeCollection nodes = mDeviceList[d].TreeNode.Nodes;
                for (int f = nodes.Count - 1; f >= 0; f--)
                {
                    GDCFBlock fblock = (GDCFBlock)nodes[f].Tag;
                    if (fblock.FBlockState != FBlockState.Available)
                    {
                        nodes.Remove(nodes[f]);                    
                    }
                }
                // A device left without FBlock nodes is removed from the list.
                if (nodes.Count == 0)
                {
                    mDeviceList.Remove(mDeviceList[d]);
                }
            }
            // Listeners hear about the new device list and the function grid is rebuilt at once,
            // without going through the queue.
            Fire_DeviceListChanged();
            Update_FunctionList();
        }
        //########################################################
        public void SetModified()
        {
            mApp.Configuration.SetModified();            
        }
        //########################################################
        public void ShowHelpPage()
        {
            if (mApp != null)
            {
                uint context = 200;  // =200 -> FBlockMonitor
                mApp.ShowHelp( context );
            }
        }
        //########################################################
        public Bitmap GetFunctionStateBitmap(FunctionState functionState)
        {
            // Any state other than the three checked here gets the Unknown bitmap.
            if (functionState == FunctionState.ValueValid)
                return mFunctionState_ValueValid;
            if (functionState == FunctionState.Available)
                return mFunctionState_Available;
            if (functionState == FunctionState.NotAvailable)
                return mFunctionState_NotAvailable;
            
            // FunctionState.Unknown;
            return mFunctionState_Unknown;
        }

        //########################################################
        public IList<GDCFunction> GetFunctionsFromAllViews()
        {
            // Union of user view functions and device functions, user views first; Contains uses
            // Equals, so an entry equal to one already taken is skipped.
            List<GDCFunction> functions = new List<GDCFunction>();

            foreach (GDCUserView view in mUserViews)
            {
                List<GDCFunction> viewFunctions = view.FunctionList;
                foreach (GDCFunction vf in viewFunctions)
                {
                    if (functions.Contains(vf) == false)
                    {
                        functions.Add(vf);
                    }
                }
            }

            foreach (GDCDevice device in mDeviceList)
            {
                List<GDCFunction> devFunctions = device.FunctionList;
                foreach (GDCFunction df in devFunctions)
                {
                    if (functions.Contains(df) == false)
                    {
                        functions.Add(df);
                    }
                }
            }
            return functions;
        }
        #endregion // Helper Methods
        //########################################################
        #region Events
        //########################################################        
        public event EventHandler ConfigChanged;
        protected virtual void Fire_ConfigChanged()
        {
            if (ConfigChanged != null)
            {
                // Each Fire_ method raises its event only when handlers are attached.
                ConfigChanged(this, new EventArgs());
            }
        }
        //########################################################
        public event EventHandler DeviceListChanged;
        protected virtual void Fire_DeviceListChanged()
        {
            if (DeviceListChanged != null)
            {
                DeviceListChanged(this, new EventArgs());
            }
            // After listeners see the new device list, the service-node flags are refreshed and
            // every device is updated.
            Update_NodeAddress();
        }
        //########################################################
        public event EventHandler FunctionListChanged;
        protected virtual void Fire_FunctionListChanged()
        {
            if (FunctionListChanged != null)
            {
                FunctionListChanged(this, new EventArgs());
            }                        
        }
        //########################################################
        public event EventHandler NeedsUpdate_ToolStrips;
        protected virtual void Fire_NeedsUpdate_ToolStrips()
        {
            if (NeedsUpdate_ToolStrips != null)
            {
                NeedsUpdate_ToolStrips(this, new EventArgs());
            }
        }
        //########################################################
        public event EventHandler NeedsUpdate_StatusBar;
        protected virtual void Fire_NeedsUpdate_StatusBar()
        {
            if (NeedsUpdate_StatusBar != null)
            {
                NeedsUpdate_StatusBar(this, new EventArgs());
            }
        }
        //########################################################
        public event EventHandler FontChanged;
        protected virtual void Fire_FontChanged()
        {
            if (FontChanged != null)
            {
                FontChanged(this, new EventArgs());
            }
            // A font change also refreshes the service-node flags and updates every device.
            Update_NodeAddress();
        }
        //########################################################
        public event SelectedDeviceEventHandler SelectedDeviceChanged;
        protected virtual void Fire_SelectedDeviceChanged(TreeNode node)
        {
            if (SelectedDeviceChanged != null)
            {
                SelectedDeviceChanged(node);
            }
        }
        #endregion // Events
        //########################################################
        #region Persistance
        //########################################################     
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Fixed widths are reapplied so saved column configs carry them; the keys below must
            // match those read in the deserialization constructor.
            Adapt_ColumnConfigs();
            info.AddValue("Application", mApp);
            info.AddValue("ColumnConfigs", mColumnConfigs, typeof(List<GDCColumnConfig>));
            info.AddValue("UserViews", mUserViews, typeof(List<GDCUserView>));
            info.AddValue("GroupByFBlock", mGroupByFBlock);
        }

        //########################################################
        private void ReadFont()
        {
            if (mApp == null ||
                mApp.Options == null)
                return;

            // The current font string serves as the default, so a missing entry yields the same
            // font.
            string v = mApp.Options.GetSettingFileEntry(IGlobalOptions.SettingFile.CANalyzer, "Fonts", "MOST_FBlockMonitor", this.PersistentFontString);

            // Expects six semicolon-separated fields in the order PersistentFontString writes
            // them: family, size, style, unit, GDI charset, vertical flag.
            string[] enums = v.Split(';');
            string fontname = enums[0];
            // Size is written by float.ToString and read by Convert.ToSingle, both in the current
            // culture, so it round-trips only under the same culture settings.
            float size = Convert.ToSingle(enums[1]);
            FontStyle fontstyle = (FontStyle)Convert.ToInt32(enums[2]);
            GraphicsUnit grUnits = (GraphicsUnit)Convert.ToInt32(enums[3]);
            byte gditCharset = Convert.ToByte(enums[4]);
            bool isgdiCharFont = Convert.ToBoolean(enums[5]);

            mFont = new System.Drawing.Font(fontname, size, fontstyle, grUnits, gditCharset, isgdiCharFont);
        }
        //########################################################
        private void WriteFont()
        {
            if (mApp == null ||
               mApp.Options == null)
                return;

            mApp.Options.SetSettingFileEntry(IGlobalOptions.SettingFile.CANalyzer, "Fonts", "MOST_FBlockMonitor", this.PersistentFontString);
        }
        //########################################################
        private string PersistentFontString
        {
            get
            {
                // For the default Tahoma 8.25 font under a culture with a dot decimal separator
                // this gives "Tahoma;8.25;0;3;1;False": regular style, point unit, default
                // charset, not vertical.
                IEnumerable<string> enums = new string[]{
                    mFont.FontFamily.Name,
                    mFont.Size.ToString(),
                    ((int)mFont.Style).ToString(),
                    ((int)mFont.Unit).ToString(),
                    (mFont.GdiCharSet).ToString(),
                    (mFont.GdiVerticalFont).ToString()
                    };

                return String.Join(";", enums);
            }
        }

        #endregion // Persistance
        //########################################################
        #region IDisposable Member
        //########################################################        
        public void Dispose()
        {
            // FBlocks are registered from the SystemView selection, whichever view is shown.
            UnregisterFBlocks();

            // Lists are cleared only after the FBlock handlers are detached; the displayed
            // functions are detached by ClearListOfDisplayedFunctions.
            mDeviceList.Clear();
            mFCatList.Clear();
            ClearListOfDisplayedFunctions();
            mFunctionCache.Dispose();
            mUpdateMatterList.Clear();

            DisposeTimer();

            // Detaches the channel-dependent handlers and resets the flags before the remaining
            // host subscriptions are removed.
            ResetChannelDependentMembers();

            mShadowService.ChannelChanged -= new EventHandler(OnChannelChanged);
            mFCatDatabase.FCatDatabaseChanged -= new EventHandler(OnFCatDatabaseChanged);
            mMostConfig.ConfigChanged -= new EventHandler(OnConfigChanged);
            mConfiguration.ConfigurationOpened -= new EventHandler(OnConfigurationOpened);
            (mApp as IMostApplication).MostSystemViewerService.WndOpenParamsChanged -=new WndOpenEventHandler(OnWndOpenParamsChanged);

            mFunctionState_ValueValid.Dispose();
            mFunctionState_Available.Dispose();
            mFunctionState_NotAvailable.Dispose();
            mFunctionState_Unknown.Dispose();

            // The window is disposed through its concrete MainWindow type.
            if (mMainWindow != null)
            {
                (mMainWindow as MainWindow).Dispose();
            }

            // Instance returns null after this.
            sCore = null;
        }
        #endregion
        //########################################################
        #region IControlProvider Member

        public System.Windows.Forms.Control Control
        {
            get
            {
                // The window is created on first access and kept; it opens on the tab for the
                // current DisplayMode.
                if (mMainWindow == null)
                {
                    mMainWindow = new MainWindow();
                    mMainWindow.TabControl_SwitchToTab(DisplayMode);
                    mMainWindow.SetFocusToCurrentView();
                    // If a configuration is already open, the new window is filled by a full
                    // update.
                    if (mConfigurationIsOpen == true)
                    {
                    AddUpdateMatter(UpdateMatter.UM_All);
                    }
                }
                return (System.Windows.Forms.Control)mMainWindow;
            }
        }

        #endregion

        //########################################################
        #region IMeasurementClient Member
        //########################################################        
        public void InitMeasurement()
        {
            // Pending matters are dropped at measurement init; in the Init phase new matters are
            // still processed immediately.
            mUpdateMatterList.Clear();
            mMeasurementPhase = CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Init;
            mFunctionCache.PerformeSupervise();
        }
        //########################################################
        public void StartMeasurement()
        {
            // Channel state is read again at start because channel, config and network interface
            // may have changed since the Core was built.
            ResetChannelDependentMembers();
            InitChannelDependentMembers();

            InitTimer();
            // The phase becomes Running before StartTimer, which starts the timer only in that
            // phase.
            mMeasurementPhase = CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Running;
            mMeasurementHasBeenStartetBefore = true;

            // With channel 0 the timer exists but is not started, so matters queued while Running,
            // such as UM_SpyChanged below, wait until StopMeasurement drains them.
            if (mShadowService.Channel != 0)
            {
                StartTimer();
                if(mMainWindow != null)
                {
                    mMainWindow.TabControl_SwitchToTab(DisplayMode.SystemView);
                }

                // FCatView is swapped for the SystemView when a measurement starts on a channel.
                if (this.DisplayMode == CANalyzer.MOST.FBlockMonitor.DisplayMode.FCatView)
                {
                    this.DisplayMode = CANalyzer.MOST.FBlockMonitor.DisplayMode.SystemView;
                }

                AddUpdateMatter(UpdateMatter.UM_FunctionList);
            }
            AddUpdateMatter(UpdateMatter.UM_SpyChanged);
        }
        //########################################################
        public void StopMeasurement()
        {
            // Setting Stop before disposing the timer lets the InternalUpdate below drain anything
            // queued, and later AddUpdateMatter calls run at once.
            mMeasurementPhase = CANalyzer.MOST.FBlockMonitor.MeasurementPhase.Stop;
            DisposeTimer();
            InternalUpdate();
            if (mShadowService.Channel != 0)
            {
                AddUpdateMatter(UpdateMatter.UM_FunctionList);
            }
        }
        //########################################################
        public void EndMeasurement()
        {
            // Only the phase changes here.
            mMeasurementPhase = CANalyzer.MOST.FBlockMonitor.MeasurementPhase.End;                    
        }
        #endregion // IMeasurementClient Member
        //########################################################
        #region IOpenConfigurationClient Member
        //########################################################         
        public bool HelpRequested()
        {
            ShowHelpPage();
            // Always reports the request as handled after showing the help page.
            return true;
        }

        #endregion // IOpenConfigurationClient Member
        //########################################################         
        #region IDeactivatableComponent Member
        //########################################################         
        public bool Deactivated
        {
            set
            {
                if (value == true)
                {
                    // Deactivating pauses the timer; registrations and the displayed list stay as
                    // they are.
                    mDeactivated = true;
                    StopTimer();
                }
                else
                {
                    mDeactivated = false;
                    // Reactivating resumes the timer only while Running and queues an FBlock list
                    // and function list rebuild, which registers the FBlocks and attaches the
                    // displayed functions again.
                    StartTimer();
                    AddUpdateMatter(UpdateMatter.UM_FBlockList);
                    AddUpdateMatter(UpdateMatter.UM_FunctionList);
                }
            }
        }
        #endregion

    }
}
