using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using Vector.CANalyzer.MOST.FBlockMonitor.GUIDataClasses;
using Vector.MOST;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    /// <summary>
    /// Represents the Core-Class of the application.
    /// </summary>
    public interface ICore
    {
        /// <summary>
        /// The main window, giving access to the current selection in the views.
        /// </summary>
        IMainWindow MainWindow { get; }

        /// <summary>
        /// ShadowService instance.
        /// </summary>
        IShadowService ShadowService { get; }

        /// <summary>
        /// FCatDatabase
        /// </summary>
        IFCatManager FCatDatabase { get; }

        /// <summary>
        /// Representation of all functionblockcategories
        /// </summary>
        List<GDCFCat> FCatList { get; }

        /// <summary>
        /// Representation of all existing devices
        /// </summary>
        List<GDCDevice> DeviceList { get; }

        /// <summary>
        /// Representation of all user-defined views
        /// </summary>
        List<GDCUserView> UserViews { get; }

        /// <summary>
        /// List of all handled functions
        /// </summary>
        List<GDCFunction> FunctionList { get; }

        /// <summary>
        /// Cache for functions that are handled later by the system.
        /// </summary>
        FunctionCache FunctionCache { get; }

        /// <summary>
        /// Column settings for the grids in the views.
        /// </summary>
        List<GDCColumnConfig> ColumnConfigs { get; }

        /// <summary>
        /// Gets or sets the display mode.
        /// </summary>
        DisplayMode DisplayMode { get; set; }

        /// <summary>
        /// Determines the current measurement phase.
        /// </summary>
        MeasurementPhase MeasurementPhase { get; }

        /// <summary>
        /// if MeasurementPhase == running MeasurementIsRunning == true
        /// </summary>
        bool MeasurementIsRunning { get; }

        /// <summary>
        /// Shows, that the measurement was already started prior to the current measurement phase.
        /// </summary>
        bool MeasurementHasBeenStartetBefore { get; }

        /// <summary>
        /// Determines if a device can be addressed using necessary messages.
        /// </summary>
        bool CanSendMessages { get; }

        /// <summary>
        /// Get a new unique instanceID for a user view gui object.
        /// </summary>
        uint NewUniqueViewID { get; } 

        /// <summary>
        /// Grouping function in the tree views on FunctionBlock name or FunctionBlockID
        /// </summary>
        bool GroupByFBlock { get; set; }

        /// <summary>
        /// Represents the channel number
        /// </summary>
        uint Channel { get; }

        /// <summary>
        /// Represents the activity status of the channel
        /// </summary>
        bool ChannelActive { get; }

        /// <summary>
        /// Overload at the queue follows.
        /// </summary>
        bool OverloadMode { get; }

        /// <summary>
        /// If spying is active.
        /// </summary>
        bool SpyActive { get; }

        /// <summary>
        /// Represents the actual timing mode.
        /// </summary>
        TimingMode TimingMode { get; }

        /// <summary>
        /// Font property. (The font of the gui elements in the user views e.g.)
        /// </summary>
        Font Font { get; set; } 

        /// <summary>
        /// Determines whether device nodes are used like user views.
        /// </summary>
        bool UseDeviceNodeLikeUserView { get; }

        /// <summary>
        /// Entfernt alle inaktiven Geräte aus der DeviceList.
        /// </summary>
        void DeviceListRemoveInactive();

        /// <summary>
        /// Marks the data as modified.
        /// </summary>
        void SetModified();

        /// <summary>
        /// Shows the help page.
        /// </summary>
        void ShowHelpPage();

        /// <summary>
        /// Adds an update matter.
        /// </summary>
        /// <param name="matter">The type of event matter.</param>
        void AddUpdateMatter(UpdateMatter matter);

        /// <summary>
        /// Checks the UserViews for appearance of function shadows, which don't exist as gui-functions.
        /// </summary>
        void CreateUserViewsFunctionShadows();

        /// <summary>
        /// Constructs the relevant function state picture.
        /// </summary>
        /// <param name="functionState">Represents the function state</param>
        Bitmap GetFunctionStateBitmap(FunctionState functionState);

        /// <summary>
        /// Get one list with all functions from the system view and all the user views.
        /// </summary>
        IList<GDCFunction> GetFunctionsFromAllViews();

        /// <summary>
        /// Raised to tell listeners that something has changed; which changes each event covers is
        /// up to the implementation.
        /// </summary>
        event EventHandler ConfigChanged;
        event EventHandler DeviceListChanged;
        event EventHandler FunctionListChanged;
        event EventHandler NeedsUpdate_ToolStrips;
        event EventHandler NeedsUpdate_StatusBar;
        event EventHandler FontChanged;

        /// <summary>
        /// Passes the tree node of the newly selected device, not the device object itself.
        /// </summary>
        event SelectedDeviceEventHandler SelectedDeviceChanged;
    }

    /// <summary>
    /// Receives the selected tree node, so handlers must read the device from the node.
    /// </summary>
    public delegate void SelectedDeviceEventHandler(TreeNode node);
}
