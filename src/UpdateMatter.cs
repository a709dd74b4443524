/*
 * Change kinds passed to ICore.AddUpdateMatter.
 */
namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    public enum UpdateMatter
    {
        UM_All,
        UM_FBlockList,
        UM_FBlockState,
        UM_FunctionList,
        UM_FunctionState,
        UM_ConfigChanged,
        UM_BypassChanged,
        UM_Overload,
        UM_SpyChanged,
        UM_NodeAddressChanged,
        /// <summary>
        /// Stays last, so its value 10 counts the matters above it.
        /// </summary>
        Count
    }
}
