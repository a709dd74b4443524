using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    /// <summary>
    /// What the core needs from the main window: the current selection, tab switching and focus.
    /// </summary>
    public interface IMainWindow
    {
        /// <summary>
        /// Returns selected user view or null.
        /// </summary>
        GDCUserView UserViews_SelectedView { get; }

        /// <summary>
        /// Returns the function block selected in the system view, or null.
        /// </summary>
        GDCFBlock SystemView_SelectedFBlock { get; }

        /// <summary>
        /// Returns selected device or null. 
        /// </summary>
        GDCDevice SystemView_SelectedDevice { get; }

        /// <summary>
        /// Changes the selected tab to the current display mode
        /// </summary>
        void TabControl_SwitchToTab(DisplayMode displayMode);

        /// <summary>
        /// Moves keyboard focus to the view of the tab that is currently shown.
        /// </summary>
        void SetFocusToCurrentView();
    }
}
