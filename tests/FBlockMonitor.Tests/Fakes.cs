/*
 * Test doubles for the parameter and function shadows that the monitor reads, with every value set
 * directly by a test. FakeFunctionShadow hands out its Params list and its one TimeStamp for any
 * history index, and it ignores value requests and state subscriptions, so nothing changes unless
 * the test edits these properties.
 */
using System.Collections.Generic;
using Vector.CANalyzer.MOST;
using Vector.MOST;

namespace FBlockMonitor.Tests
{
    /// <summary>
    /// A parameter value as the test sets it.
    /// </summary>
    internal class FakeParam : IParamShadow
    {
        public IFCatNode FCatNode { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Defaults to true, so a new FakeParam counts as transmitted unless a test clears it.
        /// </summary>
        public bool Transmitted { get; set; } = true;

        public double ValueDouble { get; set; }

        public int ValueInt { get; set; }

        public string ValueString { get; set; } = string.Empty;

        public byte[] ValueDump { get; set; } = new byte[0];
    }

    /// <summary>
    /// A function shadow with the time stamp and the parameters that the test sets.
    /// </summary>
    internal class FakeFunctionShadow : IFunctionShadow
    {
        public ulong TimeStamp { get; set; }

        public List<IParamShadow> Params { get; } = new List<IParamShadow>();

        public uint FBlockID { get; set; }

        public uint InstID { get; set; }

        public uint FunctionID { get; set; }

        public bool IsEvaluableProperty { get; set; }

        public bool CanRequestParamValues { get; set; }

        public IFCatNode FCatNode { get; set; }

        public FunctionState FunctionState { get; set; }

        /// <summary>
        /// Subscribing does nothing, so StateChanged is never raised; tests drive updates
        /// themselves.
        /// </summary>
        public event FunctionStateHandler StateChanged { add { } remove { } }

        public void GetParamList(uint historyIndex, ref List<IParamShadow> paramList, uint maxParams)
        {
            // historyIndex and maxParams are ignored, and the caller gets a new list each time, so
            // clearing Params (as Job06 does) only shows up on the next call.
            paramList = new List<IParamShadow>(Params);
        }

        public void RequestParamValues()
        {
        }

        public ulong GetTimestampAtHistoryIndex(uint historyIndex)
        {
            // Every history index gives the same TimeStamp.
            return TimeStamp;
        }

        public void Dispose()
        {
        }
    }
}
