namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    /// <summary> 
    /// DisplayMode concerning tab pages containing tree views, lists and gui info.
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Each value matches one tab; TabControl_SwitchToTab uses it to pick the page to show.
        /// </summary>
        SystemView,
        FCatView,
        UserView
    }
}
