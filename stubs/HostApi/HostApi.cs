// Stand-in for the host application's plug-in API and its MOST services: the interfaces,
// delegates and enums that the monitor in src/ calls, with only the members it uses. The host
// itself is not rebuilt; StandInApplication, Catalogue and SimulatedBus implement these types.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.CANalyzer
{
    /// <summary>
    /// The host application as a plug-in sees it.
    /// </summary>
    public interface IApplication
    {
        IConfiguration Configuration { get; }

        IGlobalOptions Options { get; }

        /// <summary>
        /// Creates a timer that raises Elapsed on the GUI thread.
        /// </summary>
        ITimer CreateGUITimer();

        /// <summary>
        /// Shows the host's help page for the given context.
        /// </summary>
        void ShowHelp(uint context);
    }

    /// <summary>
    /// The configuration that the plug-in is saved with.
    /// </summary>
    public interface IConfiguration
    {
        event EventHandler ConfigurationOpened;

        void SetModified();
    }

    /// <summary>
    /// The host's settings files.
    /// </summary>
    public interface IGlobalOptions
    {
        string GetSettingFileEntry(SettingFile file, string section, string key, string defaultValue);

        void SetSettingFileEntry(SettingFile file, string section, string key, string value);

        public enum SettingFile
        {
            CANalyzer
        }
    }

    /// <summary>
    /// A GUI timer; Intervall is in milliseconds.
    /// </summary>
    public interface ITimer
    {
        uint Intervall { set; }

        event EventHandler Elapsed;

        void Start();

        void Stop();
    }

    /// <summary>
    /// A component that hands the host a control to embed.
    /// </summary>
    public interface IControlProvider
    {
        Control Control { get; }
    }

    /// <summary>
    /// Marks a plug-in component of the host.
    /// </summary>
    public interface IComponent
    {
    }

    /// <summary>
    /// Told of the measurement's phases, in the order Init, Start, Stop, End.
    /// </summary>
    public interface IMeasurementClient
    {
        void InitMeasurement();

        void StartMeasurement();

        void StopMeasurement();

        void EndMeasurement();
    }

    /// <summary>
    /// A component that the host can deactivate and reactivate.
    /// </summary>
    public interface IDeactivatableComponent
    {
        bool Deactivated { set; }
    }
}

namespace Vector.CANalyzer.MOST
{
    /// <summary>
    /// The host's MOST services.
    /// </summary>
    public interface IMostApplication
    {
        Vector.MOST.IShadowService MostShadowService { get; }

        Vector.MOST.IFCatManager MostFCatDatabase { get; }

        Vector.MOST.IConfig MostConfig { get; }

        Vector.MOST.ISystemViewerService MostSystemViewerService { get; }

        /// <summary>
        /// The network interface of a channel, or null when the channel has none.
        /// </summary>
        Vector.MOST.INetworkInterface GetMostNetworkInterface(uint channel);
    }

    /// <summary>
    /// What the bus reported of one FBlock instance.
    /// </summary>
    public interface IFBlockShadow : IDisposable
    {
        uint DeviceAdr { get; }

        uint FBlockID { get; }

        uint InstID { get; }

        FBlockState FBlockState { get; }

        /// <summary>
        /// The function IDs that the FBlock reported; empty until its function list was answered.
        /// </summary>
        List<uint> GetFunctionList();

        IFunctionShadow CreateFunction(uint functionID);

        /// <summary>
        /// Sends FktIDs.Get to the FBlock.
        /// </summary>
        void RequestFunctionList();

        event Vector.MOST.FBlockStateHandler StateChanged;

        event Vector.MOST.FunctionListHandler FunctionListChanged;
    }

    /// <summary>
    /// What the bus reported of one function of an FBlock instance.
    /// </summary>
    public interface IFunctionShadow : IDisposable
    {
        uint FBlockID { get; }

        uint InstID { get; }

        uint FunctionID { get; }

        bool IsEvaluableProperty { get; }

        bool CanRequestParamValues { get; }

        Vector.MOST.IFCatNode FCatNode { get; }

        Vector.MOST.FunctionState FunctionState { get; }

        /// <summary>
        /// Fills paramList with the parameters at the given history index, at most maxParams.
        /// </summary>
        void GetParamList(uint historyIndex, ref List<Vector.MOST.IParamShadow> paramList, uint maxParams);

        /// <summary>
        /// Sends Get to the function.
        /// </summary>
        void RequestParamValues();

        /// <summary>
        /// Time stamp in nanoseconds of the values at the history index, 0 when there are none.
        /// </summary>
        ulong GetTimestampAtHistoryIndex(uint historyIndex);

        event Vector.MOST.FunctionStateHandler StateChanged;
    }

    public enum FBlockState
    {
        Unknown,
        Available,
        NotAvailable,
        MuteStatus
    }

    /// <summary>
    /// The function classes of the catalogue.
    /// </summary>
    public enum FunctionClass
    {
        None,
        Switch,
        Number,
        Text,
        Enum,
        Array,
        Record,
        Unclassified
    }
}

namespace Vector.MOST
{
    public delegate void FBlockStateHandler(Vector.CANalyzer.MOST.IFBlockShadow fblockShadow);

    public delegate void FunctionListHandler(Vector.CANalyzer.MOST.IFBlockShadow fblockShadow);

    public delegate void FunctionStateHandler(Vector.CANalyzer.MOST.IFunctionShadow functionShadow);

    public delegate void HwModeHandler(object sender, uint hwMode);

    public delegate void WndOpenEventHandler(WndId id, WndOpenParams wndParams);

    /// <summary>
    /// What the bus reported: the registry, the shadows and the requests sent to the bus.
    /// </summary>
    public interface IShadowService
    {
        uint Channel { get; }

        bool OverloadMode { get; }

        /// <summary>
        /// The central registry as last announced.
        /// </summary>
        List<FBlockInfo> GetFBlockList();

        Vector.CANalyzer.MOST.IFBlockShadow CreateFBlockShadow(uint fblockID, uint instID);

        /// <summary>
        /// Asks the network master for the central registry.
        /// </summary>
        void RequestFBlockList();

        void SuperviseProperty(bool supervise, uint fblockID, uint instID, uint functionID);

        void SuperviseFBlock(bool supervise, uint fblockID, uint instID);

        event EventHandler ChannelChanged;

        event EventHandler FBlockListChanged;

        event EventHandler OverloadModeChanged;
    }

    /// <summary>
    /// One entry of the central registry.
    /// </summary>
    public class FBlockInfo
    {
        public uint DeviceAdr { get; set; }

        public uint FBlockID { get; set; }

        public uint InstID { get; set; }

        public Vector.CANalyzer.MOST.FBlockState FBlockState { get; set; }
    }

    /// <summary>
    /// The function catalogue database.
    /// </summary>
    public interface IFCatManager
    {
        /// <summary>
        /// One node a catalogue.
        /// </summary>
        IList<IFCatNode> FCatList { get; }

        IFCatNode GetFBlockNode(uint fblockID);

        IFCatNode GetFunctionNode(uint fblockID, uint instID, uint functionID);

        event EventHandler FCatDatabaseChanged;
    }

    /// <summary>
    /// A node of the catalogue: a catalogue, FBlock, function list, function or parameter.
    /// </summary>
    public interface IFCatNode
    {
        FCatResult GetAttrString(FCatAttr attr, ref string value);

        FCatResult GetAttrInt(FCatAttr attr, ref int value);

        FCatResult GetAttrNode(FCatAttr attr, ref IFCatNode value);

        FCatResult GetSubNodeList(FCatNodeType type, ref IList<IFCatNode> value);
    }

    public enum FCatResult
    {
        FCAT_RC_OK,
        FCAT_RC_NOT_FOUND
    }

    public enum FCatNodeType
    {
        FCAT_NT_FBLOCK,
        FCAT_NT_FKT
    }

    public enum FCatAttr
    {
        FCAT_ATTR_NAME,
        FCAT_ATTR_FBLK_ID,
        FCAT_ATTR_FBLK_NAME,
        FB_PRIVATE_SHORTNAME,
        FCAT_ATTR_FKT_LIST,
        FCAT_ATTR_FKT_ID,
        FCAT_ATTR_FKT_NAME,
        FUNCTION_PRIVATE_NAME,
        FCAT_ATTR_FUNCTION_CLASS,
        FUNCTION_CLASS,
        FCAT_ATTR_UNIT_STRING,
        FCAT_ATTR_TYPE,
        FCAT_ATTR_PARAMTYPE,
        FCAT_ATTR_LEVEL,
        FCAT_ATTR_CONVSCALE,
        FCAT_ATTR_CONVUNIT,
        FCAT_ATTR_PRECISION
    }

    public enum ParameterType
    {
        PARAMTYPE_UNSIGNED,
        PARAMTYPE_FLOAT,
        PARAMTYPE_ENUM,
        PARAMTYPE_BOOLEAN,
        PARAMTYPE_BITSET,
        PARAMTYPE_STRING,
        PARAMTYPE_STRUCT,
        PARAMTYPE_UNION,
        PARAMTYPE_ARRAY
    }

    public enum FunctionState
    {
        Unknown,
        Available,
        NotAvailable,
        ValueValid
    }

    /// <summary>
    /// One parameter value of a function as the bus reported it.
    /// </summary>
    public interface IParamShadow
    {
        IFCatNode FCatNode { get; }

        /// <summary>
        /// The element index within an array, 0 outside arrays.
        /// </summary>
        int Index { get; }

        bool Transmitted { get; }

        double ValueDouble { get; }

        int ValueInt { get; }

        string ValueString { get; }

        byte[] ValueDump { get; }
    }

    public enum BypassMode
    {
        On,
        Off
    }

    public enum TimingMode
    {
        Default,
        Master,
        Slave
    }

    /// <summary>
    /// The network interface (the MOST hardware) of a channel.
    /// </summary>
    public interface INetworkInterface
    {
        bool GetAllBypass(ref BypassMode bypassMode);

        bool GetSpyCtrl(ref bool spyActive);

        bool GetTimingMode(ref TimingMode timingMode);

        bool GetNodeAdr(ref uint nodeAddress);

        event HwModeHandler HwModeChanged;
    }

    /// <summary>
    /// The MOST part of the host's configuration.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// The settings of a channel, or null when the channel is not configured.
        /// </summary>
        IConfigChannel GetConfigChannel(uint channel);

        event EventHandler ConfigChanged;
    }

    public interface IConfigChannel
    {
        bool ChannelActive { get; }

        bool AMSActive { get; }
    }

    /// <summary>
    /// The host's system viewer, which asks windows to show a node.
    /// </summary>
    public interface ISystemViewerService
    {
        event WndOpenEventHandler WndOpenParamsChanged;
    }

    public enum WndId
    {
        DeviceTreeView
    }

    public class WndOpenParams
    {
        public long NodeAddress { get; set; }
    }
}
