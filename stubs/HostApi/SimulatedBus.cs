// Stand-in for the MOST bus and the host's services on it (shadow service, network interface,
// MOST configuration, system viewer): a simulated network read from a data file
// (stubs/data/bus.xml). It answers the registry, function lists and parameter values from that
// file while the measurement runs, and keeps what is supervised.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Vector.CANalyzer.MOST;
using Vector.MOST;

namespace HostStandIn
{
    /// <summary>
    /// The bus file: a Bus element with the channel and interface settings, holding Device
    /// elements with their FBlock elements, each with the Function elements that it answers and
    /// their Param values (value, text and the raw bytes as hex).
    /// </summary>
    public class SimulatedBus : IShadowService, INetworkInterface, IConfig, IConfigChannel, ISystemViewerService
    {
        private readonly XElement mBus;
        private readonly Catalogue mCatalogue;
        private readonly Stopwatch mClock = new Stopwatch();
        private readonly List<FBlockShadow> mFBlockShadows = new List<FBlockShadow>();
        private readonly List<FunctionShadow> mFunctionShadows = new List<FunctionShadow>();
        private readonly HashSet<(uint, uint)> mAnsweredFunctionLists = new HashSet<(uint, uint)>();
        private readonly Dictionary<(uint, uint, uint), ulong> mAnsweredValues = new Dictionary<(uint, uint, uint), ulong>();
        private uint mChannel;
        private bool mOverloadMode;
        private bool mRegistryAnnounced;
        private SynchronizationContext mContext;

        public SimulatedBus(string fileName, Catalogue catalogue)
        {
            mBus = XDocument.Load(fileName).Root;
            mCatalogue = catalogue;
            mChannel = (uint)CatalogueNode.ParseNumber((string)mBus.Attribute("channel"));
            mOverloadMode = (bool)mBus.Attribute("overload");
        }

        #region measurement and host events

        public bool IsRunning { get; private set; }

        /// <summary>
        /// How often the registry was asked for.
        /// </summary>
        public int FBlockListRequests { get; private set; }

        /// <summary>
        /// The properties that are supervised: FBlockID, InstID, FunctionID.
        /// </summary>
        public HashSet<(uint, uint, uint)> SupervisedProperties { get; } = new HashSet<(uint, uint, uint)>();

        /// <summary>
        /// The FBlocks that are supervised: FBlockID, InstID.
        /// </summary>
        public HashSet<(uint, uint)> SupervisedFBlocks { get; } = new HashSet<(uint, uint)>();

        /// <summary>
        /// Starts the measurement: the clock runs and the network master announces the registry.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
            mClock.Restart();
            mContext = SynchronizationContext.Current;
            AnnounceRegistry();
        }

        public void Stop()
        {
            IsRunning = false;
            mClock.Stop();
        }

        public void ChangeChannel(uint channel)
        {
            mChannel = channel;
            ChannelChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ChangeOverloadMode(bool overloadMode)
        {
            mOverloadMode = overloadMode;
            OverloadModeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The MOST configuration was changed in the host.
        /// </summary>
        public void ChangeConfiguration()
        {
            ConfigChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The system viewer asks the windows to show a node in the device tree.
        /// </summary>
        public void ShowInDeviceTree(long nodeAddress)
        {
            WndOpenParamsChanged?.Invoke(WndId.DeviceTreeView, new WndOpenParams { NodeAddress = nodeAddress });
        }

        /// <summary>
        /// The announcement comes from the network as a message of its own, after the call that
        /// caused it, where the GUI thread has a message loop.
        /// </summary>
        private void AnnounceRegistry()
        {
            SendOrPostCallback announce = state =>
            {
                mRegistryAnnounced = true;
                FBlockListChanged?.Invoke(this, EventArgs.Empty);
            };
            if (mContext != null)
            {
                mContext.Post(announce, null);
            }
            else
            {
                announce(null);
            }
        }

        #endregion

        #region IShadowService

        public event EventHandler ChannelChanged;

        public event EventHandler FBlockListChanged;

        public event EventHandler OverloadModeChanged;

        public uint Channel
        {
            get { return mChannel; }
        }

        public bool OverloadMode
        {
            get { return mOverloadMode; }
        }

        public List<FBlockInfo> GetFBlockList()
        {
            if (!mRegistryAnnounced)
            {
                return new List<FBlockInfo>();
            }
            return mBus.Elements("Device").SelectMany(device => device.Elements("FBlock").Select(fblock => new FBlockInfo
            {
                DeviceAdr = Number(device, "address"),
                FBlockID = Number(fblock, "id"),
                InstID = Number(fblock, "instance"),
                FBlockState = State(fblock)
            })).ToList();
        }

        public IFBlockShadow CreateFBlockShadow(uint fblockID, uint instID)
        {
            FBlockShadow shadow = new FBlockShadow(this, fblockID, instID);
            mFBlockShadows.Add(shadow);
            return shadow;
        }

        public void RequestFBlockList()
        {
            FBlockListRequests++;
            if (IsRunning)
            {
                AnnounceRegistry();
            }
        }

        public void SuperviseProperty(bool supervise, uint fblockID, uint instID, uint functionID)
        {
            if (supervise)
            {
                SupervisedProperties.Add((fblockID, instID, functionID));
            }
            else
            {
                SupervisedProperties.Remove((fblockID, instID, functionID));
            }
        }

        public void SuperviseFBlock(bool supervise, uint fblockID, uint instID)
        {
            if (supervise)
            {
                SupervisedFBlocks.Add((fblockID, instID));
            }
            else
            {
                SupervisedFBlocks.Remove((fblockID, instID));
            }
        }

        #endregion

        #region INetworkInterface, IConfig, IConfigChannel, ISystemViewerService

        public event HwModeHandler HwModeChanged;

        public event EventHandler ConfigChanged;

        public event WndOpenEventHandler WndOpenParamsChanged;

        /// <summary>
        /// The network interface of the bus's own channel from the file; other channels have none.
        /// </summary>
        public INetworkInterface GetNetworkInterface(uint channel)
        {
            return channel == Number(mBus, "channel") ? this : null;
        }

        /// <summary>
        /// Only the bus's own channel is configured.
        /// </summary>
        public IConfigChannel GetConfigChannel(uint channel)
        {
            return channel == Number(mBus, "channel") ? this : null;
        }

        public bool ChannelActive
        {
            get { return (bool)mBus.Attribute("channelActive"); }
        }

        public bool AMSActive
        {
            get { return (bool)mBus.Attribute("amsActive"); }
        }

        public bool GetAllBypass(ref BypassMode bypassMode)
        {
            return Enum.TryParse((string)mBus.Attribute("bypass"), out bypassMode);
        }

        public bool GetSpyCtrl(ref bool spyActive)
        {
            spyActive = (bool)mBus.Attribute("spy");
            return true;
        }

        public bool GetTimingMode(ref TimingMode timingMode)
        {
            return Enum.TryParse((string)mBus.Attribute("timingMode"), out timingMode);
        }

        public bool GetNodeAdr(ref uint nodeAddress)
        {
            nodeAddress = Number(mBus, "nodeAddress");
            return true;
        }

        #endregion

        #region the bus data

        private static uint Number(XElement element, string attribute)
        {
            return (uint)CatalogueNode.ParseNumber((string)element.Attribute(attribute));
        }

        private static FBlockState State(XElement fblock)
        {
            return (FBlockState)Enum.Parse(typeof(FBlockState), (string)fblock.Attribute("state"));
        }

        private XElement FindFBlock(uint fblockID, uint instID)
        {
            return mBus.Elements("Device").Elements("FBlock")
                .FirstOrDefault(fblock => Number(fblock, "id") == fblockID && Number(fblock, "instance") == instID);
        }

        private XElement FindFunction(uint fblockID, uint instID, uint functionID)
        {
            return FindFBlock(fblockID, instID)?.Elements("Function").FirstOrDefault(function => Number(function, "id") == functionID);
        }

        /// <summary>
        /// Unknown until the registry is announced, then the state that the registry gives.
        /// </summary>
        private FBlockState FBlockStateOf(uint fblockID, uint instID)
        {
            XElement fblock = FindFBlock(fblockID, instID);
            return mRegistryAnnounced && fblock != null ? State(fblock) : FBlockState.Unknown;
        }

        private void AnswerFunctionList(uint fblockID, uint instID)
        {
            if (!IsRunning || FBlockStateOf(fblockID, instID) != FBlockState.Available)
            {
                return;
            }
            mAnsweredFunctionLists.Add((fblockID, instID));
            foreach (FBlockShadow shadow in mFBlockShadows.Where(shadow => shadow.FBlockID == fblockID && shadow.InstID == instID).ToList())
            {
                shadow.RaiseFunctionListChanged();
            }
        }

        private void AnswerParamValues(uint fblockID, uint instID, uint functionID)
        {
            if (!IsRunning || FBlockStateOf(fblockID, instID) != FBlockState.Available || FindFunction(fblockID, instID, functionID) == null)
            {
                return;
            }
            mAnsweredValues[(fblockID, instID, functionID)] = Math.Max(1, (ulong)(mClock.ElapsedTicks * (1e9 / Stopwatch.Frequency)));
            foreach (FunctionShadow shadow in mFunctionShadows.Where(shadow => shadow.Key == (fblockID, instID, functionID)).ToList())
            {
                shadow.RaiseStateChanged();
            }
        }

        #endregion

        #region shadows

        private class FBlockShadow : IFBlockShadow
        {
            private readonly SimulatedBus mBus;

            public FBlockShadow(SimulatedBus bus, uint fblockID, uint instID)
            {
                mBus = bus;
                FBlockID = fblockID;
                InstID = instID;
            }

            public event FBlockStateHandler StateChanged;

            public event FunctionListHandler FunctionListChanged;

            public uint DeviceAdr
            {
                get
                {
                    XElement fblock = mBus.FindFBlock(FBlockID, InstID);
                    return fblock == null ? 0 : Number(fblock.Parent, "address");
                }
            }

            public uint FBlockID { get; }

            public uint InstID { get; }

            public FBlockState FBlockState
            {
                get { return mBus.FBlockStateOf(FBlockID, InstID); }
            }

            public List<uint> GetFunctionList()
            {
                if (!mBus.mAnsweredFunctionLists.Contains((FBlockID, InstID)))
                {
                    return new List<uint>();
                }
                return mBus.FindFBlock(FBlockID, InstID).Elements("Function").Select(function => Number(function, "id")).ToList();
            }

            public IFunctionShadow CreateFunction(uint functionID)
            {
                FunctionShadow shadow = new FunctionShadow(mBus, FBlockID, InstID, functionID);
                mBus.mFunctionShadows.Add(shadow);
                return shadow;
            }

            public void RequestFunctionList()
            {
                mBus.AnswerFunctionList(FBlockID, InstID);
            }

            public void RaiseFunctionListChanged()
            {
                FunctionListChanged?.Invoke(this);
            }

            public void Dispose()
            {
                mBus.mFBlockShadows.Remove(this);
            }
        }

        private class FunctionShadow : IFunctionShadow
        {
            private readonly SimulatedBus mBus;

            public FunctionShadow(SimulatedBus bus, uint fblockID, uint instID, uint functionID)
            {
                mBus = bus;
                Key = (fblockID, instID, functionID);
            }

            public event FunctionStateHandler StateChanged;

            public (uint, uint, uint) Key { get; }

            public uint FBlockID
            {
                get { return Key.Item1; }
            }

            public uint InstID
            {
                get { return Key.Item2; }
            }

            public uint FunctionID
            {
                get { return Key.Item3; }
            }

            public IFCatNode FCatNode
            {
                get { return mBus.mCatalogue.GetFunctionNode(FBlockID, InstID, FunctionID); }
            }

            /// <summary>
            /// A property of the catalogue that has parameters.
            /// </summary>
            public bool IsEvaluableProperty
            {
                get { return CanRequestParamValues && CatalogueParameters().Any(); }
            }

            /// <summary>
            /// The catalogue marks the function as a property.
            /// </summary>
            public bool CanRequestParamValues
            {
                get { return (bool?)((CatalogueNode)FCatNode)?.Element.Attribute("property") == true; }
            }

            public FunctionState FunctionState
            {
                get
                {
                    if (mBus.mAnsweredValues.ContainsKey(Key))
                    {
                        return FunctionState.ValueValid;
                    }
                    switch (mBus.FBlockStateOf(FBlockID, InstID))
                    {
                        case FBlockState.Available:
                            return FunctionState.Available;
                        case FBlockState.NotAvailable:
                            return FunctionState.NotAvailable;
                        default:
                            return FunctionState.Unknown;
                    }
                }
            }

            /// <summary>
            /// One parameter a catalogue parameter, with the bus's values once they were answered.
            /// </summary>
            public void GetParamList(uint historyIndex, ref List<IParamShadow> paramList, uint maxParams)
            {
                bool transmitted = mBus.mAnsweredValues.ContainsKey(Key);
                List<XElement> values = transmitted
                    ? mBus.FindFunction(FBlockID, InstID, FunctionID).Elements("Param").ToList()
                    : new List<XElement>();
                paramList = CatalogueParameters().Take((int)maxParams)
                    .Select((parameter, i) => (IParamShadow)new ParamShadow(new CatalogueNode(parameter), i < values.Count ? values[i] : null))
                    .ToList();
            }

            public void RequestParamValues()
            {
                mBus.AnswerParamValues(FBlockID, InstID, FunctionID);
            }

            public ulong GetTimestampAtHistoryIndex(uint historyIndex)
            {
                return mBus.mAnsweredValues.TryGetValue(Key, out ulong timeStamp) ? timeStamp : 0;
            }

            public void RaiseStateChanged()
            {
                StateChanged?.Invoke(this);
            }

            public void Dispose()
            {
                mBus.mFunctionShadows.Remove(this);
            }

            private IEnumerable<XElement> CatalogueParameters()
            {
                CatalogueNode node = (CatalogueNode)FCatNode;
                return node == null ? Enumerable.Empty<XElement>() : node.Element.Elements("Parameter");
            }
        }

        /// <summary>
        /// A parameter's values from a Param element; not transmitted without one.
        /// </summary>
        private class ParamShadow : IParamShadow
        {
            private readonly XElement mValue;

            public ParamShadow(IFCatNode fcatNode, XElement value)
            {
                FCatNode = fcatNode;
                mValue = value;
            }

            public IFCatNode FCatNode { get; }

            public int Index
            {
                get { return 0; }
            }

            public bool Transmitted
            {
                get { return mValue != null; }
            }

            public double ValueDouble
            {
                get { return (double?)mValue?.Attribute("value") ?? 0; }
            }

            public int ValueInt
            {
                get { return (int)ValueDouble; }
            }

            public string ValueString
            {
                get { return (string)mValue?.Attribute("text") ?? string.Empty; }
            }

            public byte[] ValueDump
            {
                get
                {
                    string dump = (string)mValue?.Attribute("dump") ?? string.Empty;
                    return dump.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(hex => byte.Parse(hex, NumberStyles.HexNumber)).ToArray();
                }
            }
        }

        #endregion
    }
}
