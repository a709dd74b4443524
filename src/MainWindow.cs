/*
 * Drives a control with three navigation trees (user views, system devices and FBlocks, function
 * catalog) beside a function grid, two tool strips and a status bar. Shared state lives in the
 * Core.Instance singleton: DisplayMode, the device, catalog and user view lists, column
 * configuration, font and measurement flags. The control subscribes to its events and writes
 * selections and settings back. A user action on a tree arms that tree's activation flag and sets
 * DisplayMode, PropertyView_Update rebuilds the grid, and ToolStrips_Update and StatusBar_Update
 * refresh the rest. InitializeComponent must run before Initialize, which creates the grid columns
 * before the sort presets that index them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Divelements.SandGrid;

using Vector.CANalyzer.ExtendedSandGrid;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    public partial class MainWindow : UserControl, IMainWindow
    {
        #region Attributes

        /// <summary>
        /// Activation flags, one per tree. Mouse presses, unmodified Up/Down and the Tab shortcuts
        /// set a flag. The first GotFocus or AfterSelect of that tree then sets DisplayMode to the
        /// tree's mode and clears the flag. When focus or a selection reaches a tree whose flag is
        /// not armed, those handlers leave DisplayMode unchanged.
        /// </summary>
        private bool mUserView_Activate = false;
        private bool mSystemView_Activate = false;
        private bool mFCatView_Activate = false;

        /// <summary>
        /// The sort state points at one of the two preset arrays below rather than at a copy.
        /// mPropertyViewGrid_ColumnHeaderClick compares arrays with Equals, which for arrays is
        /// reference equality, so the presets must be built once and reused.
        /// </summary>
        private GridColumn[] mCurrentSortColumns;
        private GridColumn[] mSortColumns_FBlock;
        private GridColumn[] mSortColumns_Function;
        /// <summary>
        /// Refers by reference to either mSortDirections_Ascending or mSortDirections_Descending; a
        /// header click toggles between those two objects.
        /// </summary>
        private ListSortDirection[] mCurrentSortDirections;
        private ListSortDirection[] mSortDirections_Ascending;
        private ListSortDirection[] mSortDirections_Descending;

        /// <summary>
        /// Directory of the last successful user view import or export. It stays null until the
        /// first success; after that, both file dialogs open there.
        /// </summary>
        private DirectoryInfo mLRUImportExportDir;

        /// <summary>
        /// Column indices into both mPropertyViewGrid.Columns and Core.Instance.ColumnConfigs. They
        /// must match the order in which PropertyView_Initialize adds the columns. PVC_Count is 10,
        /// the number of columns added there.
        /// </summary>
        public static int PVC_Supervise { get { return 0; } }
        public static int PVC_Get { get { return 1; } }
        public static int PVC_State { get { return 2; } }
        public static int PVC_FBlock { get { return 3; } }
        public static int PVC_Function { get { return 4; } }
        public static int PVC_Value { get { return 5; } }
        public static int PVC_Unit { get { return 6; } }
        public static int PVC_RawValue { get { return 7; } }
        public static int PVC_FktClassPropType { get { return 8; } }
        public static int PVC_TimeStamp { get { return 9; } }
        public static int PVC_Count { get { return 10; } }

        /// <summary>
        /// Press point of a pending drag, in grid-control coordinates. A negative value such as the
        /// starting (-100,-100) means no drag is armed. mPropertyViewGrid_MouseDown stores real
        /// coordinates only when a left press lands on a cell, and MouseMove resets the sentinel
        /// once it starts a drag.
        /// </summary>
        private Point mMouseDownPoint = new Point(-100, -100);
        /// <summary>
        /// Cached copies of the grid selection, recomputed in mPropertyViewGrid_SelectionChanged.
        /// Status bar hints, the row context menu, the drag start and deletion all read these
        /// caches instead of walking the grid again. When the caches are computed, at most one of
        /// the two lists is non-empty, because each property returns an empty list outside its own
        /// modes.
        /// </summary>
        private List<GUIDataClasses.GDCFunction> mPropertyView_SelectedFunctions
            = new List<GUIDataClasses.GDCFunction>();
        private List<GUIDataClasses.GDCFCatFunction> mPropertyView_SelectedFCatFunctions
            = new List<GUIDataClasses.GDCFCatFunction>();
        /// <summary>
        /// Each context menu is refilled right before it is shown by the matching
        /// ..._ConfigureCtxMnu method, which clears the old items first. The items therefore
        /// reflect the mode and selection at the time of the click.
        /// </summary>
        private ContextMenuStrip mPropertyView_CtxMnuColumns
            = new ContextMenuStrip();
        private ContextMenuStrip mPropertyView_CtxMnuRows
            = new ContextMenuStrip();
        private ContextMenuStrip mUserViews_CtxMnu
            = new ContextMenuStrip();
        private ContextMenuStrip mSystemView_CtxMnu
            = new ContextMenuStrip();
        #endregion

        #region Methods

        /// <summary>
        /// InitializeComponent creates the controls that Initialize wires up. Reversing the two
        /// calls would make every handler registration in Initialize work on null fields.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // Initialization called once.
            Initialize();
        }

        /// <summary>
        /// Re-entrancy guard. PropertyView_Update_ColumnWidths sets it while it writes column
        /// widths, so ColumnResized events raised by those writes return at once instead of
        /// recursing.
        /// </summary>
        private bool _UpdatingColumnProperties = false;

        /// <summary>
        /// Order matters here. PropertyView_Initialize creates the grid columns that
        /// Initialize_Sorting indexes, and UserView_Initialize fills the tree that
        /// Initialize_StartupDisplayMode selects from. TabControl_Initialize attaches the Selected
        /// handler before the startup tab switch, so that switch can update DisplayMode.
        /// Update_Font runs last, applying the configured font and a first status bar and grid
        /// refresh to the finished layout.
        /// </summary>
        private void Initialize()
        {
            this.Text = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.WindowTitle;

            // Callbacks set ...
            Core.Instance.ConfigChanged += new EventHandler(Update_ConfigChanged);
            // Update_Font is this event handler and is also called directly with null arguments at
            // the end of Initialize; it reads neither argument.
            Core.Instance.FontChanged += new EventHandler(Update_Font);
            // Pressing F1 inside the control opens the help page through
            // Core.Instance.ShowHelpPage.
            this.HelpRequested += new HelpEventHandler(MainWindow_HelpRequested);

            // Call initialization methods of the elements of the main window ...
            PropertyView_Initialize();
            SystemView_Initialize();
            // Filling the catalog tree also attaches its mouse, focus, selection and key handlers,
            // so this call also serves as the catalog tree's initializer.
            FCatView_Update();
            UserView_Initialize();
            TabControl_Initialize();
            ToolStrips_Initialize();
            StatusBar_Initialize();

            // decide wether we start with system view or f-cat view tab
            Initialize_StartupDisplayMode();

            // determine which combinations of columns to use as sort columns
            // all combinations start with the primary column
            Initialize_Sorting();

            Update_Font(this, null);
        }

        private void Initialize_StartupDisplayMode()
        {
            if (Core.Instance.MeasurementHasBeenStartetBefore)
            {
                // The designer leaves the System tab selected (SelectedIndex 0), so the guard in
                // TabControl_SwitchToTab makes this call change nothing. Only the catalog branch
                // actually switches tabs at startup.
                TabControl_SwitchToTab(DisplayMode.SystemView);
            }
            else
            {
                TabControl_SwitchToTab(DisplayMode.FCatView);
            }

            // select first user view that contains functions 
            // that's convenient because then the user can already use the program
            // for the visual evaluation
            bool started = false;
            // Armed before the selection below, so whichever of mUserViews_AfterSelect or
            // mUserViews_GotFocus runs first sets DisplayMode to UserView. Once one of them has
            // run, the tab chosen above decides only which tree is visible.
            mUserView_Activate = true;
            foreach (TreeNode node in mUserViews.Nodes)
            {
                // The cast relies on every node in mUserViews carrying a GDCUserView in its Tag.
                // Example: views holding 0, 3 and 5 functions select the second view.
                if (((GUIDataClasses.GDCUserView)node.Tag).FunctionList.Count > 0)
                {
                    mUserViews.SelectedNode = node;
                    started = true;
                    break;
                }
            }
            // if there is no user view with content, select the first one
            if (!started)
            {
                // Assumes at least one user view node exists. UserViews_DeleteSelectedView keeps
                // that true by creating a default view when the last one is deleted.
                mUserViews.SelectedNode = mUserViews.Nodes[0];
            }

            // give user views control the keyboard focus
            mUserViews.Focus();
        }

        /// <summary>
        /// Each preset is a two-key sort: the clicked column is the primary key and the other
        /// column breaks ties. Example: the FBlock preset orders rows by FBlock name, then orders
        /// rows of the same FBlock by function name. Both columns must be clickable, which
        /// PropertyView_Initialize arranges for exactly these two.
        /// </summary>
        private void Initialize_Sorting()
        {
            // selected columns as primary sort column
            // all columns that may serve as primary sort columns must be clickable!
            mSortColumns_FBlock = new GridColumn[2];
            mSortColumns_FBlock[0] = mPropertyViewGrid.Columns[PVC_FBlock];
            mSortColumns_FBlock[1] = mPropertyViewGrid.Columns[PVC_Function];

            mSortColumns_Function = new GridColumn[2];
            mSortColumns_Function[0] = mPropertyViewGrid.Columns[PVC_Function];
            mSortColumns_Function[1] = mPropertyViewGrid.Columns[PVC_FBlock];

            mSortDirections_Ascending = new ListSortDirection[2];
            mSortDirections_Ascending[0] = ListSortDirection.Ascending;
            mSortDirections_Ascending[1] = ListSortDirection.Ascending;

            mSortDirections_Descending = new ListSortDirection[2];
            mSortDirections_Descending[0] = ListSortDirection.Descending;
            mSortDirections_Descending[1] = ListSortDirection.Descending;

            // as initial sort columns use sort by fblock, because with initially not
            // checked fblock column there is no difference in function and fblock sorts
            // because of the tree view.
            mCurrentSortColumns = mSortColumns_FBlock;
            // These are the same array objects as the presets, not copies; the reference
            // comparison in mPropertyViewGrid_ColumnHeaderClick depends on that.
            mCurrentSortDirections = mSortDirections_Ascending;
        }

        /// <summary>
        /// Returning false stops the framework from scaling child controls on its own. The
        /// ScaleControl override below scales each direct child explicitly.
        /// </summary>
        protected override bool ScaleChildren
        {
            get { return false; }
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // If we do not have a parent we are in the Form designer! Do not scale.
            if (this.Parent != null)
            {
                // scale self (ourselves are a container so this will scale all children too)
                base.ScaleControl(factor, specified);

                // ensure that children are properly layoout out (toolstrips!)
                foreach (Control control in this.Controls)
                {
                    // Control.Scale multiplies the child's location and size by the factor.
                    // Example: 1.25 turns the 800-pixel-wide split container into 1000 pixels.
                    control.Scale(factor);
                }
            }
        }

        #region TabControl

        private void TabControl_Initialize()
        {
            mTabControl.Selected += new TabControlEventHandler(mTabControl_Selected);
        }

        /// <summary>
        /// Tab index 0 is the System tab and index 1 the FCat tab, in designer order. DisplayMode
        /// follows the tab only when it currently names the other tree. In UserView mode a tab
        /// change just swaps the visible tree and leaves DisplayMode at UserView. Clearing the
        /// target tree's activation flag stops its next GotFocus from setting DisplayMode a second
        /// time.
        /// </summary>
        private void mTabControl_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPageIndex == 0)
            {
                // The device list may have changed while another tab was shown.
                SystemView_Update();
                if (Core.Instance.DisplayMode == DisplayMode.FCatView)
                {
                    // set DisplayMode agreeing with content of selected TabPage
                    Core.Instance.DisplayMode = DisplayMode.SystemView;
                    mSystemView_Activate = false;
                }
            }
            else if (e.TabPageIndex == 1)
            {
                if (Core.Instance.DisplayMode == DisplayMode.SystemView)
                {
                    // set DisplayMode agreeing with content of selected TabPage
                    Core.Instance.DisplayMode = DisplayMode.FCatView;
                    mFCatView_Activate = false;
                }
            }
            // Both refreshes run for every tab change, whether or not DisplayMode changed. The
            // reason is that the RemoveInactive button depends on the visible tab and the hint
            // depends on the selection.
            ToolStrips_Update(this, null);
            StatusBar_Update(this, null);
        }

        /// <summary>
        /// Any other DisplayMode, such as UserView, is ignored. Because of the SelectedTab guard,
        /// nothing happens and no Selected event fires when the requested tab is already shown.
        /// </summary>
        public void TabControl_SwitchToTab(DisplayMode displayMode)
        {
            if (displayMode == DisplayMode.SystemView)
            {
                if (mTabControl.SelectedTab != mSystemTab)
                {
                    // causes mTabControl_Selected ... see above!
                    mTabControl.SelectedTab = mSystemTab;
                }
            }
            else if (displayMode == DisplayMode.FCatView)
            {
                if (mTabControl.SelectedTab != mFCatTab)
                {
                    // causes mTabControl_Selected ... see above!
                    mTabControl.SelectedTab = mFCatTab;
                }
            }
        }
        #endregion

        #region StatusBar

        private void StatusBar_Initialize()
        {
            // Lets Core request a status bar refresh. The control also calls StatusBar_Update
            // directly after most selection, focus and mode changes.
            Core.Instance.NeedsUpdate_StatusBar += new EventHandler(StatusBar_Update);
        }

        public void StatusBar_Update(object sender, EventArgs e)
        {
            // set hint text
            if (mPropertyView_SelectedFunctions.Count == 1)
            {
                // Hint precedence, in order: exactly one selected grid function, then exactly one
                // selected catalog function, then the selected FBlock node of the tree matching
                // DisplayMode, otherwise empty. Example: with two grid rows selected in System
                // mode and an FBlock node selected, neither count is 1, so the FBlock's hint is
                // shown.
                mStatusBar_Pane_Hint.Text = mPropertyView_SelectedFunctions[0].StatusBarHintText;
            }
            else if (mPropertyView_SelectedFCatFunctions.Count == 1)
            {
                mStatusBar_Pane_Hint.Text = mPropertyView_SelectedFCatFunctions[0].StatusBarHintText;
            }
            else if (Core.Instance.DisplayMode == DisplayMode.SystemView && mSystemView.SelectedNode != null
                && mSystemView.SelectedNode.Tag is GUIDataClasses.GDCFBlock)
            {
                mStatusBar_Pane_Hint.Text
                    = ((GUIDataClasses.GDCFBlock)mSystemView.SelectedNode.Tag).StatusBarHintText;
            }
            else if (Core.Instance.DisplayMode == DisplayMode.FCatView && mFCatView.SelectedNode != null
                && mFCatView.SelectedNode.Tag is GUIDataClasses.GDCFCatFBlock)
            {
                mStatusBar_Pane_Hint.Text
                    = ((GUIDataClasses.GDCFCatFBlock)mFCatView.SelectedNode.Tag).StatusBarHintText;
            }
            else
            {
                mStatusBar_Pane_Hint.Text = string.Empty;
            }
            // The hint pane always takes the user font; the other two panes choose their font per
            // branch below.
            mStatusBar_Pane_Hint.Font = Core.Instance.Font;


            // set channel number text
            if (Core.Instance.Channel == 0)
            {
                // Channel pane cases, in order: channel 0, an inactive channel, overload mode,
                // then normal operation. The first three show red bold text. Their bold font is a
                // new Font built from Core.Instance.Font with only the style changed.
                mStatusBar_Pane_Channel.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_DataCollector
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Inactive;
                mStatusBar_Pane_Channel.ForeColor = Color.Red;
                mStatusBar_Pane_Channel.Font
                    = new Font(
                    Core.Instance.Font.FontFamily,
                    Core.Instance.Font.Size,
                    FontStyle.Bold,
                    Core.Instance.Font.Unit,
                    Core.Instance.Font.GdiCharSet,
                    Core.Instance.Font.GdiVerticalFont);
            }
            else if (!Core.Instance.ChannelActive)
            {
                mStatusBar_Pane_Channel.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_DataCollector
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Channel
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Inactive;
                mStatusBar_Pane_Channel.ForeColor = Color.Red;
                mStatusBar_Pane_Channel.Font
                    = new Font(
                    Core.Instance.Font.FontFamily,
                    Core.Instance.Font.Size,
                    FontStyle.Bold,
                    Core.Instance.Font.Unit,
                    Core.Instance.Font.GdiCharSet,
                    Core.Instance.Font.GdiVerticalFont);
            }
            else if ( Core.Instance.OverloadMode )
            {
                // Overload is reported only when the channel is nonzero and active, because the
                // two earlier branches take precedence.
                mStatusBar_Pane_Channel.Text = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_DataCollector + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_OverloadMode;

                mStatusBar_Pane_Channel.ForeColor = Color.Red;
                mStatusBar_Pane_Channel.Font = new Font(
                                                Core.Instance.Font.FontFamily,
                                                Core.Instance.Font.Size,
                                                FontStyle.Bold,
                                                Core.Instance.Font.Unit,
                                                Core.Instance.Font.GdiCharSet,
                                                Core.Instance.Font.GdiVerticalFont
                                                );
            }
            else
            {
                // Normal case. Example: channel 2 gives the data collector text followed by " MOST
                // 2", in the window text color and the user font.
                mStatusBar_Pane_Channel.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_DataCollector
                    + " MOST " + Core.Instance.Channel.ToString();
                mStatusBar_Pane_Channel.ForeColor = SystemColors.WindowText;
                mStatusBar_Pane_Channel.Font = Core.Instance.Font;
            }

            // set spy active information text
            if (!Core.Instance.SpyActive)
            {
                // Spy pane: red bold inactive text when Core reports no active spy; otherwise the
                // active text in the normal color and font.
                mStatusBar_Pane_SpyActive.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Spy
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Inactive;
                mStatusBar_Pane_SpyActive.ForeColor = Color.Red;
                mStatusBar_Pane_SpyActive.Font
                    = new Font(
                    Core.Instance.Font.FontFamily,
                    Core.Instance.Font.Size,
                    FontStyle.Bold,
                    Core.Instance.Font.Unit,
                    Core.Instance.Font.GdiCharSet,
                    Core.Instance.Font.GdiVerticalFont);
            }
            else
            {
                mStatusBar_Pane_SpyActive.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Spy
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.InfoString_Active;
                mStatusBar_Pane_SpyActive.ForeColor = SystemColors.WindowText;
                mStatusBar_Pane_SpyActive.Font = Core.Instance.Font;
            }
        }

        private void mStatusBar_SizeChanged(object sender, EventArgs e)
        {
            // make mSplitContainer fill all area except space needed for statusbar
            mSplitContainer.Height = this.Height - mStatusBar.Height;
            // Example: with the control at 800x600 and the 22 px status bar, the split container
            // becomes 800x578. This matches the designer layout, where the status bar sits at y
            // 578. Both are direct children, so this handler keeps their heights adding up to the
            // control's height when the status bar resizes.
            mSplitContainer.Width = this.Width;
        }
        #endregion

        public void Update_ConfigChanged(object sender, EventArgs e)
        {
            // Configuration changes rebuild the catalog tree first, then the grid and the status
            // bar, so the grid and the hint see the new catalog. The switch to the FCat tab
            // happens only before the first measurement start; afterwards the current view is
            // kept.
            FCatView_Update();
            PropertyView_Update(this, null);
            StatusBar_Update(this, null);

            // due to hotkey do not change view if there was already any mess within the same measurement
            if (Core.Instance.MeasurementHasBeenStartetBefore) return;

            // every time a configuration is selected switch to fcat view
            TabControl_SwitchToTab(DisplayMode.FCatView);
            // When DisplayMode is UserView, the tab switch above does not change it and this
            // branch is skipped, so the user view stays in the grid.
            if (Core.Instance.DisplayMode == DisplayMode.FCatView)
            {
                // causes full update and grid reset ...
                // leads to reselection of function cat item description ...
                Core.Instance.DisplayMode = DisplayMode.FCatView;
            }
        }

        public void Update_Font(object sender, EventArgs e)
        {
            // Core.Instance.Font is read once. Every control below gets that same instance, except
            // the info label, which gets a bold copy.
            Font font = Core.Instance.Font;

            // apply it to all affected controls
            this.mPropertyViewGrid.Font = font;
            this.mTabControl.Font = font;
            this.mUserViews.Font = font;
            // toolstrip2 info string always bold
            this.mToolStrip2_InfoString.Font
                = new Font(font.FontFamily, font.Size, FontStyle.Bold, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
            // The status bar applies the font to its panes itself, so it is refreshed here rather
            // than assigned a font directly.
            StatusBar_Update(this, null);
            // just to update grid font sizes and hence the rows and columns
            PropertyView_Update(this, null);     
        }

        /// <summary>
        /// Moves keyboard focus to the tree that matches DisplayMode; any other mode leaves focus
        /// where it is. It arms no activation flag itself.
        /// </summary>
        public void SetFocusToCurrentView()
        {
            if (Core.Instance.DisplayMode == DisplayMode.FCatView)
            {
                mFCatView.Focus();
            }
            else if (Core.Instance.DisplayMode == DisplayMode.SystemView)
            {
                mSystemView.Focus();
            }
            else if (Core.Instance.DisplayMode == DisplayMode.UserView)
            {
                mUserViews.Focus();
            }
        }

        private void MainWindow_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            Core.Instance.ShowHelpPage();
        }

        #region FCatView

        public void FCatView_Update()
        {
            // Clears the catalog tree and re-adds each catalog's own TreeNode object from
            // Core.Instance.FCatList, so node identity comes from the catalog objects. It then
            // selects the first root when there is one.
            mFCatView.Nodes.Clear();
            foreach (GUIDataClasses.GDCFCat fCat in Core.Instance.FCatList)
            {
                mFCatView.Nodes.Add(fCat.TreeNode);
            }
            if (mFCatView.Nodes.Count > 0)
            {
                // The selection happens before the handlers are re-attached. On the first call no
                // handler exists yet to see it; on later calls the handler attached by the
                // previous call is still in place.
                mFCatView.SelectedNode = mFCatView.Nodes[0];
            }
            // Each configuration change calls this again, so the handlers are detached before
            // they are attached, and run once an event.
            mFCatView.MouseDown -= new MouseEventHandler(mFCatView_MouseDown);
            mFCatView.GotFocus -= new EventHandler(mFCatView_GotFocus);
            mFCatView.AfterSelect -= new TreeViewEventHandler(mFCatView_AfterSelect);
            mFCatView.KeyDown -= new KeyEventHandler(mFCatView_KeyDown);
            mFCatView.MouseDown += new MouseEventHandler(mFCatView_MouseDown);
            mFCatView.GotFocus += new EventHandler(mFCatView_GotFocus);
            mFCatView.AfterSelect += new TreeViewEventHandler(mFCatView_AfterSelect);
            mFCatView.KeyDown += new KeyEventHandler(mFCatView_KeyDown);
        }

        private void mFCatView_GotFocus(object sender, EventArgs e)
        {
            // When focus arrives with no selection, the first root is picked, so the status bar
            // and info string have a node to describe whenever catalogs exist.
            if (mFCatView.SelectedNode == null && mFCatView.Nodes.Count > 0)
            {
                mFCatView.SelectedNode = mFCatView.Nodes[0];
            }
            if (mFCatView.SelectedNode != null)
            {
                mFCatView.SelectedNode.EnsureVisible();
            }

            // Only an armed flag switches DisplayMode here; reaching the tree by other means
            // leaves DisplayMode as it is.
            if (mFCatView_Activate)
            {
                Core.Instance.DisplayMode = DisplayMode.FCatView;
                mFCatView_Activate = false;
            }

            StatusBar_Update(this, null);
        }

        /// <summary>
        /// This handler does not call PropertyView_Update itself. Besides refreshing the status
        /// bar, its only effect is the DisplayMode assignment when the flag is armed.
        /// </summary>
        private void mFCatView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (mFCatView_Activate)
            {
                Core.Instance.DisplayMode = DisplayMode.FCatView;
                mFCatView_Activate = false;
            }

            StatusBar_Update(this, null);
        }

        private void mFCatView_MouseDown(object sender, MouseEventArgs e)
        {
            // Left and right presses switch DisplayMode at once and leave the flag armed. The
            // GotFocus or AfterSelect that follows the click then sets the same mode again and
            // disarms the flag. Other buttons only move the selection.
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                mFCatView_Activate = true;
                Core.Instance.DisplayMode = DisplayMode.FCatView;
            }

            // Selects the node under the cursor for any button, including a right press, which a
            // TreeView does not select on its own.
            TreeNode node = mFCatView.GetNodeAt(e.Location);
            if (node != null)
            {
                mFCatView.SelectedNode = node;
            }
        }

        void mFCatView_KeyDown(object sender, KeyEventArgs e)
        {
            // Unmodified Up/Down arm the flag, so the selection the key is about to make switches
            // DisplayMode to this tree. Tab goes to the grid, Shift+Tab to the user view tree and
            // Ctrl+Tab to the system tree. The last two arm the target tree's flag, so its
            // GotFocus switches DisplayMode.
            if (e.Modifiers == Keys.None && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                mFCatView_Activate = true;
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.None)
            {
                mPropertyViewGrid.Focus();
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Shift)
            {
                mUserView_Activate = true;
                mUserViews.Focus();
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Control)
            {
                mSystemView_Activate = true;
                mSystemView.Focus();
            }
        }
        #endregion

        #region SystenView

        private void SystemView_Initialize()
        {
            // Registers the System tree's handlers plus two Core events. A changed device list
            // triggers a merge into the tree, and a selected-device notification moves the tree
            // selection.
            mSystemView.GotFocus += new EventHandler(mSystemView_GotFocus);
            mSystemView.MouseDown += new MouseEventHandler(mSystemView_MouseDown);
            mSystemView.KeyDown += new KeyEventHandler(mSystemView_KeyDown);
            mSystemView.AfterSelect += new TreeViewEventHandler(mSystemView_AfterSelect);
            Core.Instance.DeviceListChanged += new EventHandler(SystemView_OnDeviceListChanged);
            Core.Instance.SelectedDeviceChanged += new SelectedDeviceEventHandler(SystemView_OnSelectedDeviceChanged);
        }

        /// <summary>
        /// On AddRow: Inserting device trees via 'Insert' keeps selection of previously selected items.
        /// On AddRow: Inserting device trees via 'Add' looses selection of previously selected items.
        /// </summary>
        public void SystemView_Update()
        {
            // Merges Core.Instance.DeviceList into the root nodes without rebuilding them, so
            // surviving nodes keep their expansion. Both sequences must be sorted by ascending
            // DeviceAdr. Example: nodes [1,3,5] and devices [1,2,5,7]. Node 1 matches; node 3 is
            // greater than device 2, so 2 is inserted before it; node 3 is less than device 5, so
            // node 3 is removed; 5 matches; the tail loop appends 7, giving [1,2,5,7]. BeginUpdate
            // and EndUpdate suppress repainting between these steps.
            mSystemView.BeginUpdate();

            int iNodes = 0;
            int iDevices = 0;

            TreeNodeCollection tNodes = mSystemView.Nodes;
            List<GUIDataClasses.GDCDevice> tList = Core.Instance.DeviceList;
            GUIDataClasses.GDCDevice tDevice = null;
            while (iNodes < tNodes.Count && iDevices < tList.Count)
            {
                // Each root node's Tag must be a GDCDevice. FBlock nodes sit below the device
                // nodes and are not visited.
                tDevice = (GUIDataClasses.GDCDevice)tNodes[iNodes].Tag;
                if (tDevice.DeviceAdr < tList[iDevices].DeviceAdr)
                {
                    // A smaller address on the node side means that device is no longer in the
                    // list. After the removal the next node slides into index iNodes, so neither
                    // index advances.
                    tNodes.Remove(tNodes[iNodes]);      // remove ... don't change iNodes !
                }
                else if (tDevice.DeviceAdr == tList[iDevices].DeviceAdr)
                {
                    iNodes++;
                    iDevices++;
                }
                else
                {
                    // The device is new. Its node goes in front of the current node, and both
                    // indices advance, so the same old node is compared with the next device.
                    tNodes.Insert(iNodes, tList[iDevices].TreeNode);
                    iNodes++;
                    iDevices++;
                }
            }
            // Nodes still left once the list is exhausted belong to devices that are no longer
            // listed.
            while (iNodes < tNodes.Count)
            {
                tNodes.Remove(tNodes[iNodes]);
            }
            // Devices still left have addresses above every remaining node, so they are appended
            // in order.
            for (; iDevices < tList.Count; iDevices++)
            {
                tNodes.Add(tList[iDevices].TreeNode);
            }

            mSystemView.EndUpdate();
        }

        private void SystemView_ConfigureCtxMnu()
        {
            // Rebuilt on each right click. A device node, or no FBlock selection, leaves the menu
            // empty. An FBlock node gets one item whose text, tooltip and enabled state come from
            // Helpers.Send_FktIDsGet; the item gets a click handler only when enabled.
            mSystemView_CtxMnu.Items.Clear();

            ToolStripMenuItem CtxMnuItem = null;
            if (this.SystemView_SelectedDevice != null)
            {
                return;
            }
            else if (this.SystemView_SelectedFBlock != null)
            {
                CtxMnuItem = new ToolStripMenuItem();
                string s1 = null, s2 = null;
                bool bEnabled = Helpers.Send_FktIDsGet(
                    this.SystemView_SelectedFBlock, out s1, out s2);
                CtxMnuItem.Text = s1;
                CtxMnuItem.ToolTipText = s2;
                if (bEnabled)
                {
                    CtxMnuItem.Click += new EventHandler(mSystemView_CtxMnu_Item_Click);
                }
                else
                {
                    CtxMnuItem.Enabled = false;
                }
                mSystemView_CtxMnu.Items.Add(CtxMnuItem);
            }
        }

        public GUIDataClasses.GDCFBlock SystemView_SelectedFBlock
        {
            // Null when nothing is selected or when the selected node's Tag is not a GDCFBlock,
            // for example a device node.
            get
            {
                if (mSystemView.SelectedNode != null && mSystemView.SelectedNode.Tag is GUIDataClasses.GDCFBlock)
                {
                    return (GUIDataClasses.GDCFBlock)mSystemView.SelectedNode.Tag;
                }
                return null;
            }
        }

        public GUIDataClasses.GDCDevice SystemView_SelectedDevice
        {
            // System tree counterpart for device nodes. It is null for FBlock nodes and when
            // nothing is selected.
            get
            {
                if (mSystemView.SelectedNode != null && mSystemView.SelectedNode.Tag is GUIDataClasses.GDCDevice)
                {
                    return (GUIDataClasses.GDCDevice)mSystemView.SelectedNode.Tag;
                }
                return null;
            }
        }

        private void SystemView_OnDeviceListChanged(object sender, EventArgs e)
        {
            // The tree is rebuilt only while its tab is shown. mTabControl_Selected rebuilds it
            // when the tab is shown again.
            if (mTabControl.SelectedTab == mSystemTab)
            {
                SystemView_Update();
            }
        }

        private void mSystemView_GotFocus(object sender, EventArgs e)
        {
            // Same focus rule as the catalog tree: if nothing is selected, the first device is
            // picked, and the selection is scrolled into view.
            if (mSystemView.SelectedNode == null && mSystemView.Nodes.Count > 0)
            {
                mSystemView.SelectedNode = mSystemView.Nodes[0];
            }
            if (mSystemView.SelectedNode != null)
            {
                mSystemView.SelectedNode.EnsureVisible();
            }

            if (mSystemView_Activate)
            {
                Core.Instance.DisplayMode = DisplayMode.SystemView;
                mSystemView_Activate = false;
            }

            StatusBar_Update(this, null);
        }

        private void mSystemView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // With an armed flag, the selection only switches DisplayMode. Without one, a
            // selection change while DisplayMode is already SystemView rebuilds the grid directly,
            // so moving between devices and FBlocks updates the displayed functions.
            if (mSystemView_Activate)
            {
                Core.Instance.DisplayMode = DisplayMode.SystemView;
                mSystemView_Activate = false;
            }
            else if (Core.Instance.DisplayMode == DisplayMode.SystemView)
            {
                PropertyView_Update(this, null);
            }

            StatusBar_Update(this, null);
        }

        private void mSystemView_MouseDown(object sender, MouseEventArgs e)
        {
            // Same press rule as the catalog tree. A right press also opens the context menu for
            // the node just selected, at the click point converted to screen coordinates.
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                mSystemView_Activate = true;
                Core.Instance.DisplayMode = DisplayMode.SystemView;
            }

            TreeNode node = mSystemView.GetNodeAt(e.Location);
            if (node != null)
            {
                mSystemView.SelectedNode = node;
            }

            // Requires a selected node, so a right press on empty space with no earlier selection
            // opens no menu.
            if (e.Button == MouseButtons.Right && mSystemView.SelectedNode != null)
            {
                Point p = new Point(e.X, e.Y);

                SystemView_ConfigureCtxMnu();
                mSystemView_CtxMnu.Show(mSystemView.PointToScreen(p));
            }
        }

        void mSystemView_KeyDown(object sender, KeyEventArgs e)
        {
            // Mirrors the catalog tree's keys, except that Ctrl+Tab goes to the catalog tree
            // instead.
            if (e.Modifiers == Keys.None && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                mSystemView_Activate = true;
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.None)
            {
                mPropertyViewGrid.Focus();
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Shift)
            {
                mUserView_Activate = true;
                mUserViews.Focus();
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Control)
            {
                mFCatView_Activate = true;
                mFCatView.Focus();
            }
        }

        private void mSystemView_CtxMnu_Item_Click(object sender, EventArgs e)
        {
            // Nothing is sent unless a measurement is running and Core can send messages at the
            // moment of the click.
            if (Core.Instance.MeasurementIsRunning && Core.Instance.CanSendMessages)
            {
                if (SystemView_SelectedDevice != null)
                {
                }
                else if (SystemView_SelectedFBlock != null)
                {
                    // Asks the selected FBlock's shadow to request its function list.
                    SystemView_SelectedFBlock.FBlockShadow.RequestFunctionList();
                }
            }
        }

        private void SystemView_OnSelectedDeviceChanged(TreeNode node)
        {
            // Only root (device) nodes are compared, by reference. A node not among them, such as
            // an FBlock node, leaves the selection unchanged.
            foreach (TreeNode thisnode in  mSystemView.Nodes) 
            {                                
                if(thisnode == node) 
                {
                    mSystemView.SelectedNode = node;
                    return;
                }
            }            
        }

        #endregion

        #region PropertyView

        private void PropertyView_Initialize()
        {
            // columns empty!
            mPropertyViewGrid.Columns.Add(new GridCheckBoxColumn());
            mPropertyViewGrid.Columns.Add(new GridButtonColumn(""));
            mPropertyViewGrid.Columns.Add(new GridExtendedColumn());
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FBlockName));
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FunctionName));
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Value));
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Unit));
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_RawValue));
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FunctionClass));
            mPropertyViewGrid.Columns.Add(
                new GridExtendedColumn(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_TimeStamp));

            // Bounded by both counts so the grid is never indexed past its last column.
            // ColumnConfigs must still hold an entry for every index the loop visits.
            for (int i = 0; i < PVC_Count && i < mPropertyViewGrid.Columns.Count; i++)
            {
                mPropertyViewGrid.Columns[i].AllowReorder = false;
                mPropertyViewGrid.Columns[i].AllowWrap = false;
                mPropertyViewGrid.Columns[i].MinimumWidth = Core.Instance.ColumnConfigs[i].MinWidth;
                // the function column needs some 'magic' minimum value because
                // otherwise the user had to increase the width svery often
                if (i == PVC_Function)
                {
                    // Example: a configured minimum of 40 px becomes 61 px, for the function
                    // column only.
                    mPropertyViewGrid.Columns[i].MinimumWidth += 21;
                }
                // this columns are the only clickable ones ...
                if (i == PVC_FBlock || i == PVC_Function)
                {
                    mPropertyViewGrid.Columns[i].Clickable = true;
                    // AutoSortType None stops the grid from sorting on header clicks by itself;
                    // mPropertyViewGrid_ColumnHeaderClick applies the two-key presets instead.
                    mPropertyViewGrid.Columns[i].AutoSortType = ColumnAutoSortType.None;
                }
                else
                {
                    mPropertyViewGrid.Columns[i].Clickable = false;
                }


                // do not resize the 'supervise' and 'state' columns
                if (i == PVC_Supervise || i == PVC_State)
                {
                    mPropertyViewGrid.Columns[i].ResizeBehavior
                        = ElementResizeBehavior.None;
                }
                else
                {
                    mPropertyViewGrid.Columns[i].ResizeBehavior
                        = ElementResizeBehavior.AutoGrow;
                }

                // only the 'Get' column will be resized according to it's content
                // all other columns are resized manually.
                if (i == PVC_Get)
                {
                    // The Get column's width follows its content. For that reason
                    // PropertyView_Update_ColumnProperties and PropertyView_Update_ColumnWidths
                    // skip it when copying configured widths.
                    mPropertyViewGrid.Columns[i].AutoSize
                        = ColumnAutoSizeMode.TextAndButtonsAndImage;
                }
                else
                {
                    mPropertyViewGrid.Columns[i].AutoSize
                        = ColumnAutoSizeMode.None;
                }
            }

            // First click or Left or Right cursor key presses select a cell in the primary column ...
            mPropertyViewGrid.PrimaryColumn = mPropertyViewGrid.Columns[PVC_Function];

            // set Indentation Size to 0 because we don't want to see the tree's root
            // ... oterwise the tool tip in this area will be too strange!
            mPropertyViewGrid.IndentationSize = 0;

            // Applies configured visibility and widths before ColumnResized is subscribed below,
            // so these initial widths are not written back into ColumnConfigs.
            PropertyView_Update_ColumnProperties();

            // configure events
            mPropertyViewGrid.GotFocus += new EventHandler(mPropertyViewGrid_GotFocus);
            mPropertyViewGrid.ColumnResized
                += new GridColumnEventHandler(mPropertyViewGrid_ColumnResized);
            mPropertyViewGrid.KeyDown += new KeyEventHandler(mPropertyViewGrid_KeyDown);
            mPropertyViewGrid.MouseDown += new MouseEventHandler(mPropertyViewGrid_MouseDown);
            mPropertyViewGrid.MouseMove += new MouseEventHandler(mPropertyViewGrid_MouseMove);
            mPropertyViewGrid.ColumnHeaderClick += new GridColumnEventHandler(mPropertyViewGrid_ColumnHeaderClick);
            mPropertyViewGrid.SelectionChanged += new Divelements.SandGrid.SelectionChangedEventHandler(mPropertyViewGrid_SelectionChanged);

            // A changed function list refreshes the grid through the same method that mode and
            // selection changes use.
            Core.Instance.FunctionListChanged += new EventHandler(PropertyView_Update);
        }

        public void PropertyView_Update(object sender, EventArgs e)
        {
            // Rebuilds the grid for the current DisplayMode. It first copies visibility and width
            // from ColumnConfigs onto every column, then overrides visibility per mode.
            // Mode-specific hiding is therefore reapplied on each call and is not stored in the
            // configuration by this method. System and user view modes merge rows incrementally,
            // while catalog mode clears and refills them. The tool strips are refreshed last
            // because their buttons depend on the new mode and selection.
            PropertyView_Update_ColumnProperties();

            GridColumnCollection columns = mPropertyViewGrid.Columns;

            if (Core.Instance.DisplayMode == DisplayMode.SystemView)
            {
                // True only when the selected node's Tag is a GDCDevice; FBlock nodes and an empty
                // selection give false.
                bool DeviceSelected = mSystemView.SelectedNode != null
                    && mSystemView.SelectedNode.Tag is GUIDataClasses.GDCDevice;

                // Supervise does not make any sense in SystemView
                // because there is no controlling there!
                columns[PVC_Supervise].Visible = false;
                columns[PVC_Get].Visible = true;
                columns[PVC_State].Visible = true;
                // Example: with UseDeviceNodeLikeUserView on and a device selected, the FBlock
                // column keeps its configured visibility. With an FBlock node selected it is
                // hidden, because every row would show the same FBlock.
                if (!Core.Instance.UseDeviceNodeLikeUserView || !DeviceSelected)
                {
                    // if a fblock node is selected, do not display the fblock
                    // column because it contains always the same entry.
                    columns[PVC_FBlock].Visible = false;
                }
                columns[PVC_Function].Visible = true;

                // group by fblock only if a device node is selected that is
                // handled like a user view
                if ((DeviceSelected) && Core.Instance.GroupByFBlock && (Core.Instance.UseDeviceNodeLikeUserView))
                {
                    // Grouping by FBlock needs all three conditions; otherwise grouping is
                    // removed. Switching from a grouped device to an FBlock node therefore
                    // ungroups the rows.
                    mPropertyViewGrid.GroupColumn
                        = mPropertyViewGrid.Columns[PVC_FBlock];
                }
                else
                {
                    mPropertyViewGrid.GroupColumn = null;
                }

                // reset sort order hint
                mPropertyViewGrid.PrimaryGrid.SetSort(
                    mCurrentSortColumns, mCurrentSortDirections);
                // ensure proper grouping display
                mPropertyViewGrid.ShowTreeLines = true;

                // With neither a device nor an FBlock selected, the grid is emptied instead of
                // merged.
                if (SystemView_SelectedDevice != null
                    || SystemView_SelectedFBlock != null)
                {
                    IncrementalUpdateRows();
                }
                else
                {
                    mPropertyViewGrid.Rows.Clear();
                }
            }
            else if (Core.Instance.DisplayMode == DisplayMode.FCatView)
            {
                // Catalog rows are not merged. The grid is cleared and refilled from the selected
                // catalog FBlock, and stays empty when a catalog node or nothing is selected.
                mPropertyViewGrid.Rows.Clear();

                columns[PVC_Supervise].Visible = false;
                columns[PVC_Get].Visible = false;
                columns[PVC_State].Visible = false;
                columns[PVC_FBlock].Visible = false;
                columns[PVC_Function].Visible = true;
                columns[PVC_Value].Visible = false;
                columns[PVC_Unit].Visible = false;
                columns[PVC_RawValue].Visible = false;
                columns[PVC_TimeStamp].Visible = false;

                mPropertyViewGrid.GroupColumn = null;
                mPropertyViewGrid.PrimaryGrid.SetSort(
                    mCurrentSortColumns, mCurrentSortDirections);
                mPropertyViewGrid.ShowTreeLines = false;

                // ToolStrips_Update at the end of this method sets these button states again,
                // recomputing them from DisplayMode and the selection.
                bool bEnabled
                    = Core.Instance.CanSendMessages
                    && Core.Instance.MeasurementIsRunning;
                mToolStrip1_CentralRegistryGet.Enabled = bEnabled;
                mToolStrip1_RemoveInactive.Visible = false;
                mToolStrip2_CollapseAll.Visible = false;
                mToolStrip2_ExpandAll.Visible = false;
                mToolStrip2_Separator1.Visible = false;
                mToolStrip2_FunctionIDsGet.Enabled = bEnabled;
                mToolStrip2_FunctionIDsGet.Visible = false;
                mToolStrip2_Separator2.Visible = false;

                if (mFCatView.SelectedNode != null
                    && mFCatView.SelectedNode.Tag is GUIDataClasses.GDCFCatFBlock)
                {
                    List<GUIDataClasses.GDCFCatFunction> functionList
                        = ((GUIDataClasses.GDCFCatFBlock)mFCatView.SelectedNode.Tag).FunctionList;

                    foreach (GUIDataClasses.GDCFCatFunction function in functionList)
                    {
                        // Each catalog function supplies its own GridRow object, and the rows are
                        // appended in list order.
                        mPropertyViewGrid.Rows.Add(function.GridRow);
                    }
                }
            }
            else if (Core.Instance.DisplayMode == DisplayMode.UserView)
            {
                // The FBlock column is not set here, so in user view mode it keeps the visibility
                // copied from ColumnConfigs at the top of the method.
                columns[PVC_Supervise].Visible = true;
                columns[PVC_Get].Visible = true;
                columns[PVC_State].Visible = true;
                columns[PVC_Function].Visible = true;
                if (Core.Instance.GroupByFBlock)
                {
                    mPropertyViewGrid.GroupColumn
                        = mPropertyViewGrid.Columns[PVC_FBlock];
                }
                else
                {
                    mPropertyViewGrid.GroupColumn = null;
                }

                // reset sort order hint
                mPropertyViewGrid.PrimaryGrid.SetSort(
                    mCurrentSortColumns, mCurrentSortDirections);
                // ensure proper grouping display
                mPropertyViewGrid.ShowTreeLines = true;

                // see above
                if (mUserViews.SelectedNode != null)
                {
                    // Rows are merged whenever a user view is selected, using the same incremental
                    // path as the System tree.
                    IncrementalUpdateRows();
                }
                else
                {
                    mPropertyViewGrid.Rows.Clear();
                }
            }

            ToolStrips_Update(this, null);
        }

        private void IncrementalUpdateRows()
        {
            // Merges Core.Instance.FunctionList into the grid in three passes. First it drops rows
            // whose function is gone or filtered out, then refreshes the rows that stay, then
            // appends functions that have no row yet. Existing GridRow objects stay in place
            // instead of the grid being cleared. Each pass compares every row with every function,
            // so the cost grows with rows times functions.
            List<GUIDataClasses.GDCFunction> functionList = Core.Instance.FunctionList;

            // check for removed elements in the configuration

            // remove any row for which there is no function in the method's argument
            List<GridRow> removeRows = new List<GridRow>();
            // Rows to drop are gathered first and removed in a second loop, so the row collection
            // is not changed while it is being enumerated.
            GridRowCollection rows = mPropertyViewGrid.Rows;

            bool found;
            foreach (GridRow row in rows)
            {
                found = false;

                foreach (GUIDataClasses.GDCFunction function in functionList)
                {
                    // A row survives only if its function is still listed and passes the
                    // evaluable-only filter. Example: with the tool strip filter checked, a row
                    // whose function is not an evaluable property is removed even though the
                    // function is still listed.
                    if (
                        function.Equals(row.Tag as GUIDataClasses.GDCFunction) 
                        && (function.IsEvaluableProperty
                            || !mToolStrip2_ShowEvaluablePropertiesOnly.Checked)
                        )
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    removeRows.Add(row);
                }
            }
            foreach (GridRow row in removeRows)
            {
                mPropertyViewGrid.Rows.Remove(row);
            }
            removeRows.Clear();
            // END of remove

            // if there is still an item in the update grid and already in the display grid
            // only update it to see the actual content
            rows = mPropertyViewGrid.Rows;
            List<GUIDataClasses.GDCFunction> updateFunctions = new List<GUIDataClasses.GDCFunction>();
            foreach (GridRow row in rows)
            {
                GUIDataClasses.GDCFunction function = row.Tag as GUIDataClasses.GDCFunction;
                if (function != null)
                {
                    updateFunctions.Add(function);
                }
            }
            // Refreshes the content of every row that survived the first pass by calling
            // MarkForUpdate and then Update on its function.
            foreach (GUIDataClasses.GDCFunction function in updateFunctions)
            {
                function.MarkForUpdate();
                function.Update();
            }
            updateFunctions.Clear();
            // End of update

            // add new elements in the configuration ... take first matching element if any
            foreach (GUIDataClasses.GDCFunction function in functionList)
            {
                // Example: functions [A,B,C] and rows [A,D]. D is removed in the first pass, A is
                // refreshed, and B and C are appended. With the filter checked and C not
                // evaluable, only B is appended.
                found = false;
                rows = mPropertyViewGrid.Rows;
                foreach (GridRow row in rows)
                {
                    if (
                        function.Equals(row.Tag as GUIDataClasses.GDCFunction)
                        )
                    {
                        found = true;
                        break;
                    }
                }
                if (!found
                    && (!mToolStrip2_ShowEvaluablePropertiesOnly.Checked || function.IsEvaluableProperty))
                {
                    // The row added is the function's own GridRow. The found check above keeps a
                    // function that already has a row from being added again.
                    mPropertyViewGrid.Rows.Add(function.GridRow);
                }
            }
            // END of add
        }

        private void PropertyView_ConfigureCtxMnu_Columns()
        {
            // Rebuilt on each right click on the header. The group-by and FBlock column items
            // appear in user view mode and for a device node handled like a user view. The Value,
            // Unit, raw value and time stamp items appear in user view and System modes, and the
            // function class item in all three modes. Each item's Name identifies it in
            // mPropertyView_CtxMnuColumns_CheckStateChanged.
            mPropertyView_CtxMnuColumns.Items.Clear();

            ToolStripMenuItem CtxMnuItem = null;

            // header for function size columns ... maybe not at this place!
            DisplayMode DisplayMode = Core.Instance.DisplayMode;
            if (DisplayMode == DisplayMode.UserView
                || (Core.Instance.UseDeviceNodeLikeUserView
                    && DisplayMode == DisplayMode.SystemView
                    && SystemView_SelectedDevice != null)
                )
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_GroupByFBlock;
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_GroupByFBlock;
                // CheckOnClick flips the check mark on each click, which raises CheckStateChanged
                // with the new state. The starting state comes from Core, so the menu shows the
                // current setting.
                CtxMnuItem.Checked = Core.Instance.GroupByFBlock;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);
                mPropertyView_CtxMnuColumns.Items.Add(new ToolStripSeparator());
            }

            if (DisplayMode == DisplayMode.UserView
                || (Core.Instance.UseDeviceNodeLikeUserView
                    && DisplayMode == DisplayMode.SystemView
                    && SystemView_SelectedDevice != null)
                )
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_Column
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FBlockName;
                // The Name is the same resource string as the column's header title, and the
                // check-state handler compares against it.
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FBlockName;
                CtxMnuItem.Checked = Core.Instance.ColumnConfigs[PVC_FBlock].Visible;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);

            }
            if (DisplayMode == DisplayMode.UserView || DisplayMode == DisplayMode.SystemView)
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_Column
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Value;
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Value;
                CtxMnuItem.Checked = Core.Instance.ColumnConfigs[PVC_Value].Visible;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);
            }
            if (DisplayMode == DisplayMode.UserView || DisplayMode == DisplayMode.SystemView)
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_Column
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Unit;
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Unit;
                CtxMnuItem.Checked = Core.Instance.ColumnConfigs[PVC_Unit].Visible;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);
            }
            if (DisplayMode == DisplayMode.UserView || DisplayMode == DisplayMode.SystemView)
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_Column
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_RawValue;
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_RawValue;
                CtxMnuItem.Checked = Core.Instance.ColumnConfigs[PVC_RawValue].Visible;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);
            }
            if (DisplayMode == DisplayMode.UserView || DisplayMode == DisplayMode.SystemView || DisplayMode == DisplayMode.FCatView)
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_Column
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FunctionClass;
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FunctionClass;
                CtxMnuItem.Checked = Core.Instance.ColumnConfigs[PVC_FktClassPropType].Visible;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);
            }
            if (DisplayMode == DisplayMode.UserView || DisplayMode == DisplayMode.SystemView)
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_Column
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_TimeStamp;
                CtxMnuItem.Name
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_TimeStamp;
                CtxMnuItem.Checked = Core.Instance.ColumnConfigs[PVC_TimeStamp].Visible;
                CtxMnuItem.CheckOnClick = true;
                CtxMnuItem.CheckStateChanged
                    += new EventHandler(mPropertyView_CtxMnuColumns_CheckStateChanged);
                mPropertyView_CtxMnuColumns.Items.Add(CtxMnuItem);
            }
        }

        private void PropertyView_ConfigureCtxMnu_Rows()
        {
            // Rebuilt before each showing over the grid body. It lists one add item per user view,
            // followed in user view mode by a remove item for the selected view.
            mPropertyView_CtxMnuRows.Items.Clear();

            ToolStripMenuItem CtxMnuItem = null;

            var DisplayMode = Core.Instance.DisplayMode;
            var selectedView = this.UserViews_SelectedView;

            // now the 'add to view' entries ...
            foreach (GUIDataClasses.GDCUserView userView in Core.Instance.UserViews)
            {
                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text =
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_FunctionView_Add + " "
                    + userView.Name;
                CtxMnuItem.Name = userView.Name; // needed to determine selected usre view
                // mPropertyView_CtxMnuRows_Add_Click finds the target node by comparing node Text
                // with this Name. Two views with the same name therefore resolve to the first
                // matching node.
                CtxMnuItem.Click += new EventHandler(mPropertyView_CtxMnuRows_Add_Click);
                // disable the selected user view itself if there is a selection of function cat or user view items ...
                if ((DisplayMode == DisplayMode.UserView)
                    && (selectedView == userView))
                {
                    // The entry for the view currently displayed is disabled; in other modes every
                    // view can be chosen.
                    CtxMnuItem.Enabled = false;
                }
                mPropertyView_CtxMnuRows.Items.Add(CtxMnuItem);
            }

            // finaly an entry to remove functions from user view, only in user view
            if (Core.Instance.DisplayMode == DisplayMode.UserView
                && this.UserViews_SelectedView != null)
            {
                mPropertyView_CtxMnuRows.Items.Add(new ToolStripSeparator());

                CtxMnuItem = new ToolStripMenuItem();
                CtxMnuItem.Text
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_FunctionView_Delete;
                CtxMnuItem.Click
                    += new EventHandler(mPropertyView_CtxMnuRows_Remove_Click);
                mPropertyView_CtxMnuRows.Items.Add(CtxMnuItem);
            }
        }

        private List<GUIDataClasses.GDCFunction> PropertyView_SelectedFunctions
        {
            get
            {
                // Collects the distinct functions behind the grid selection in user view and
                // System modes; other modes return an empty list. With cell granularity, selecting
                // the Value and Unit cells of one row yields two elements but one function,
                // because cells are deduplicated by FBlockID, InstID and FunctionID. Whole-row
                // elements are added without that check.
                List<GUIDataClasses.GDCFunction> list = new List<GUIDataClasses.GDCFunction>();

                if (Core.Instance.DisplayMode == DisplayMode.UserView || Core.Instance.DisplayMode == DisplayMode.SystemView)
                {
                    GridRow row = null;
                    GUIDataClasses.GDCFunction function = null;
                    foreach (GridElement element in mPropertyViewGrid.SelectedElements)    
                    {

                        if (element is GridCell)
                        {
                            row = ((GridCell)element).ParentRow;
                            if (row.Tag is GUIDataClasses.GDCFunction)
                            {
                                function = (GUIDataClasses.GDCFunction)row.Tag;

                                bool exists = false;
                                foreach (GUIDataClasses.GDCFunction existing in list)
                                {
                                    if (function.FBlockID == existing.FBlockID
                                        && function.InstID == existing.InstID
                                        && function.FunctionID == existing.FunctionID)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                {
                                    list.Add(function);
                                }
                            }
                        }
                        else if (element is GridRow)
                        {
                            row = (GridRow)element;
                            if (row.Tag is GUIDataClasses.GDCFunction)
                            {
                                list.Add((GUIDataClasses.GDCFunction)row.Tag);
                            }
                        }
                    }
                }

                return list;
            }
        }

        private List<GUIDataClasses.GDCFCatFunction> PropertyView_SelectedFCatFunctions
        {
            get
            {
                // Catalog counterpart, active only in FCat mode. Catalog functions are
                // deduplicated by FBlockID and FunctionID, with no instance ID.
                List<GUIDataClasses.GDCFCatFunction> list = new List<GUIDataClasses.GDCFCatFunction>();

                if (Core.Instance.DisplayMode == DisplayMode.FCatView)
                {
                    GridRow row = null;
                    GUIDataClasses.GDCFCatFunction function = null;
                    foreach (GridElement element in mPropertyViewGrid.SelectedElements)
                    {
                        if (element is GridCell)
                        {
                            row = ((GridCell)element).ParentRow;
                            if (row.Tag is GUIDataClasses.GDCFCatFunction)
                            {
                                function = (GUIDataClasses.GDCFCatFunction)row.Tag;

                                bool exists = false;
                                foreach (GUIDataClasses.GDCFCatFunction existing in list)
                                {
                                    if (function.FBlockID == existing.FBlockID
                                        && function.FunctionID == existing.FunctionID)
                                    {
                                        exists = true;
                                        break;
                                    }
                                }
                                if (!exists)
                                {
                                    list.Add(function);
                                }
                            }
                        }
                        else if (element is GridRow)
                        {
                            row = (GridRow)element;
                            if (row.Tag is GUIDataClasses.GDCFCatFunction)
                            {
                                list.Add((GUIDataClasses.GDCFCatFunction)row.Tag);
                            }
                        }
                    }
                }

                return list;
            }
        }

        private void PropertyView_Update_ColumnProperties()
        {
            // Copies visibility and width from ColumnConfigs to the main grid. It then asks the
            // function cache to apply the same properties to nested grids.
            List<GUIDataClasses.GDCColumnConfig> columnConfigs = Core.Instance.ColumnConfigs;
            GridColumnCollection columns = mPropertyViewGrid.Columns;

            // set visibility of columns
            for (int i = PVC_Supervise; i < columns.Count; i++)
            {
                // PVC_Supervise is 0, so every column takes its visibility from its config entry;
                // ColumnConfigs needs one entry per grid column.
                columns[i].Visible = columnConfigs[i].Visible;
            }

            // width of columns
            for (int i = 0; i < columns.Count; i++)
            {
                // the 'Get' column is sized according to its content
                if (i != PVC_Get)
                {
                    columns[i].Width = columnConfigs[i].Width;
                }
            }

            // update nested grids
            Core.Instance.FunctionCache.Update_NestedGridColumnProperties();
        }

        private void PropertyView_Update_ColumnWidths()
        {
            // Reapplies configured widths to every main-grid column except Get while the guard is
            // raised, then updates nested grids. mPropertyViewGrid_ColumnResized calls it after
            // each user resize.
            _UpdatingColumnProperties = true;

            foreach (GridColumn column in mPropertyViewGrid.Columns)
            {
                if (column.Index != PVC_Get)
                {
                    column.Width = Core.Instance.ColumnConfigs[column.Index].Width;
                }
            }

            // update nested grids
            Core.Instance.FunctionCache.Update_NestedGridColumnProperties();

            _UpdatingColumnProperties = false;
        }

        private void mPropertyViewGrid_GotFocus(object sender, EventArgs e)
        {
            // The status bar hint depends on the grid selection, so it is refreshed when the grid
            // gains focus.
            StatusBar_Update(this, null);
        }

        private void mPropertyViewGrid_ColumnResized(object sender, GridColumnEventArgs e)
        {
            // avoid infinite recursion ...
            if (_UpdatingColumnProperties)
                return;

            // avoid very large columns ... these might cause sizing problems in nested grids ...
            // to reproduce set this value larger and drag the *setting* column width from left to
            // right while you switch to grid 'Function' ... all views!
            if (e.GridColumn.Width > 5000)
            {
                // Example: a column dragged to 6200 px is cut back to 5000 px before the width is
                // stored.
                e.GridColumn.Width = 5000;
            }

            // Stores a user resize in ColumnConfigs and pushes it back to the main grid, so a
            // column resized in a nested grid also resizes the matching main-grid column.
            // Nested-grid columns index ColumnConfigs by the same index, so nested grids share the
            // PVC column order.
            bool inNested = e.GridColumn.Grid.IsNested;
            bool isFunctionColumn = e.GridColumn.Index == PVC_Function;

            Core.Instance.ColumnConfigs[e.GridColumn.Index].Width = e.GridColumn.Width;
            // increase parents grid column size by 21 px to avoid show of per row
            // additional scroll bars ...
            // ok a little bit 'magic', but 16px of scroll bar plus 5px 'magic pixels'
            // of another nasty bug in sand grid where the main grid does not leave the
            // width for its columns that we specified ... so there are really 21px of
            // scroll bar width ... otherwise each and every row of an expanded function
            // will show it's own little horizontal 16px wide scroll bar!
            if (inNested)
            {
                if (isFunctionColumn)
                {
                    // Example: the Function column of a nested grid resized to 300 px stores 321
                    // px, which the main grid then receives.
                    Core.Instance.ColumnConfigs[e.GridColumn.Index].Width += 21;
                }
            }

            // Runs even when nothing was adjusted, so the main grid and nested grids converge on
            // the stored width. The guard keeps the resize events this raises from coming back
            // here.
            PropertyView_Update_ColumnWidths();
        }

        private void mPropertyViewGrid_ColumnHeaderClick(object sender, GridColumnEventArgs e)
        {
            if (e.GridColumn.Index != PVC_FBlock && e.GridColumn.Index != PVC_Function)
                return;

            // Only the FBlock and Function headers sort. Clicking a header that picks the current
            // preset while it is ascending flips it to descending; any other click selects that
            // header's preset in ascending order. While rows are grouped, both headers choose the
            // FBlock preset.
            GridColumn[] oldSortColumns = mCurrentSortColumns;

            // choose the sort columns according to the clicked column head
            if (e.GridColumn.Index == PVC_FBlock || mPropertyViewGrid.GroupColumn != null)
            {
                mCurrentSortColumns = mSortColumns_FBlock;
            }
            else if (e.GridColumn.Index == PVC_Function)
            {
                mCurrentSortColumns = mSortColumns_Function;
            }

            // inversion of direction if click inverted columns and direction as before!
            if ((oldSortColumns.Equals(mCurrentSortColumns))
                && (mCurrentSortDirections.Equals(mSortDirections_Ascending)))
            {
                // Example: with FBlock ascending, clicking FBlock gives FBlock descending, and
                // clicking it again gives ascending. Clicking Function then gives Function
                // ascending.
                mCurrentSortDirections = mSortDirections_Descending;
            }
            else
            {
                mCurrentSortDirections = mSortDirections_Ascending;
            }

            mPropertyViewGrid.PrimaryGrid.SetSort(
                mCurrentSortColumns, mCurrentSortDirections);
        }

        private void mPropertyViewGrid_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Every left press first disarms any pending drag, so a press outside a cell
                // cannot start one.
                mMouseDownPoint.X = -100;
                mMouseDownPoint.Y = -100;

                // PointToGrid converts coordinates for hit testing only. The stored press point
                // stays in control coordinates, the same space as MouseMove's e.X and e.Y.
                Point location_=mPropertyViewGrid.PointToGrid(e.Location);
                GridElement element = mPropertyViewGrid.GetElementAt(location_);
                if (element is GridCell)
                {
                    // MouseMove will check for any difference ... if an event yields > 3px
                    // from this point, a drag operation will be started if there is any
                    // 'function' data
                    mMouseDownPoint.X = e.X;
                    mMouseDownPoint.Y = e.Y;
                    return;
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                Point p = new System.Drawing.Point(e.X, e.Y);
                Point p_ =mPropertyViewGrid.PointToGrid(p);
                GridElement element = mPropertyViewGrid.GetElementAt(p_);
                if (element is GridColumn)
                {
                    // show columns context menu, if right click within grid header
                    PropertyView_ConfigureCtxMnu_Columns();
                    mPropertyView_CtxMnuColumns.Show(mPropertyViewGrid.PointToScreen(p));
                    return;
                }
                else
                {
                    // Uses the cached selection from the last SelectionChanged; with nothing
                    // selected, no row menu appears.
                    if ((mPropertyView_SelectedFunctions.Count > 0)
                        || (mPropertyView_SelectedFCatFunctions.Count > 0))
                    {
                        // show rows context menu, if right clicked within content
                        // and any function selected
                        PropertyView_ConfigureCtxMnu_Rows();
                        mPropertyView_CtxMnuRows.Show(mPropertyViewGrid.PointToScreen(p));
                    }
                }
            }
        }

        private void mPropertyViewGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // start drag and drop operation if the function cell was hovered
            // with the left mouse button. A rectanglw of 3x3 px will be used
            // to determine the drag start point.
            if (e.Button != MouseButtons.Left)
                return;

            // A negative coordinate is the disarmed sentinel set by mPropertyViewGrid_MouseDown.
            if (mMouseDownPoint.X < 0 || mMouseDownPoint.Y < 0)
                return;

            // The drag starts once X or Y differs from the press point by at least 3 px.
            if (Math.Abs(e.X - mMouseDownPoint.X) < 3 && Math.Abs(e.Y - mMouseDownPoint.Y) < 3)
                return;

            // Disarmed before DoDragDrop, so one press starts at most one drag even if further
            // moves arrive.
            mMouseDownPoint.X = -100;
            mMouseDownPoint.Y = -100;

            if (mPropertyView_SelectedFunctions.Count > 0)
            {
                // DoDragDrop blocks until the drop completes or is cancelled, and the user view
                // tree is tinted for that span. The payload is the cached list object itself,
                // which mUserViews_DragOver and mUserViews_DragDrop match by type. Grid functions
                // take precedence over catalog functions.
                mUserViews.BackColor = SystemColors.Info;

                DoDragDrop(mPropertyView_SelectedFunctions, DragDropEffects.Copy);

                mUserViews.BackColor = SystemColors.Window;
            }
            else if (mPropertyView_SelectedFCatFunctions.Count > 0)
            {
                mUserViews.BackColor = SystemColors.Info;

                DoDragDrop(mPropertyView_SelectedFCatFunctions, DragDropEffects.Copy);

                mUserViews.BackColor = SystemColors.Window;
            }
        }

        private void mPropertyViewGrid_SelectionChanged(object sender, Divelements.SandGrid.SelectionChangedEventArgs e)
        {
            // Both caches are replaced, not updated, and the status bar hint is then recomputed
            // from them.
            mPropertyView_SelectedFunctions = PropertyView_SelectedFunctions;
            mPropertyView_SelectedFCatFunctions = PropertyView_SelectedFCatFunctions;

            StatusBar_Update(this, null);
        }

        void mPropertyViewGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // remove selected function fom user view if delete was hit ...
            if (e.KeyValue == 46 && e.Modifiers == Keys.None
                && DisplayMode.UserView == Core.Instance.DisplayMode
                && UserViews_SelectedView != null
                && mPropertyViewGrid.SelectedElements.Count > 0
                )
            {
                // Each selected function is removed from the selected user view through
                // UserView_RemoveFunction, which may also stop its supervision; the grid is then
                // rebuilt once. In this mode the catalog cache is empty, so only grid functions
                // are involved.
                foreach (GUIDataClasses.GDCFunction function in mPropertyView_SelectedFunctions)
                {
                    UserView_RemoveFunction(function);
                }

                PropertyView_Update(this, null);   
            }
        }

        private void mPropertyView_CtxMnuColumns_CheckStateChanged(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                // Dispatches on the item's Name. Each branch writes both the grid column and
                // ColumnConfigs. PropertyView_Update, called at the end, copies ColumnConfigs onto
                // the grid, so a change made only on the grid would be undone.
                ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
                if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.CtxMnu_GroupByFBlock)
                {
                    // Turning grouping on also forces the FBlock sort preset and hides the FBlock
                    // column in both grid and config. Turning it off shows the column again.
                    Core.Instance.GroupByFBlock = menuItem.Checked;
                    if (Core.Instance.GroupByFBlock)
                    {
                        mPropertyViewGrid.GroupColumn = mPropertyViewGrid.Columns[PVC_FBlock];
                        mCurrentSortColumns = mSortColumns_FBlock;
                        // note: it seems to be a bug in sandgrid that displaying a grouped
                        // column also breaks ungroupability ...
                        mPropertyViewGrid.Columns[PVC_FBlock].Visible = false;
                        Core.Instance.ColumnConfigs[PVC_FBlock].Visible = false;
                    }
                    else
                    {
                        mPropertyViewGrid.GroupColumn = null;
                        mPropertyViewGrid.Columns[PVC_FBlock].Visible = true;
                        Core.Instance.ColumnConfigs[PVC_FBlock].Visible = true;
                    }

                    // reset sort order hint because here we have to display all columns that
                    // might be influenced by the sort order (group)
                    mPropertyViewGrid.PrimaryGrid.SetSort(
                        mCurrentSortColumns, mCurrentSortDirections);
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FBlockName)
                {
                    mPropertyViewGrid.Columns[PVC_FBlock].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_FBlock].Visible = menuItem.Checked;
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FunctionName)
                {
                    mPropertyViewGrid.Columns[PVC_Function].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_Function].Visible = menuItem.Checked;
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Value)
                {
                    mPropertyViewGrid.Columns[PVC_Value].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_Value].Visible = menuItem.Checked;
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_Unit)
                {
                    mPropertyViewGrid.Columns[PVC_Unit].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_Unit].Visible = menuItem.Checked;
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_RawValue)
                {
                    mPropertyViewGrid.Columns[PVC_RawValue].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_RawValue].Visible = menuItem.Checked;
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_FunctionClass)
                {
                    mPropertyViewGrid.Columns[PVC_FktClassPropType].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_FktClassPropType].Visible = menuItem.Checked;
                }
                else if (menuItem.Name
                    == Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.GridCol_TimeStamp)
                {
                    mPropertyViewGrid.Columns[PVC_TimeStamp].Visible = menuItem.Checked;
                    Core.Instance.ColumnConfigs[PVC_TimeStamp].Visible = menuItem.Checked;
                }

                // update nested grids
                Core.Instance.FunctionCache.Update_NestedGridColumnProperties();

                PropertyView_Update(this, new EventArgs());
            }
        }

        private void mPropertyView_CtxMnuRows_Add_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                // Adds the selected functions to the user view named by the clicked item. Grid
                // functions are added directly; catalog functions are first converted with
                // Helpers.GetFunctionListFromFCatFunctionList. Outside user view mode, the target
                // view's node is then selected. That changes DisplayMode only if
                // mUserView_Activate is already armed.
                ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;

                // check for existing userview
                TreeNode userviewNode = null;
                foreach (TreeNode node in mUserViews.Nodes)
                {
                    // Matches node Text against the item Name; with no match, nothing is added.
                    if (node.Text.Equals(menuItem.Name))
                    {
                        userviewNode = node;
                        break;
                    }
                }
            
                // do not even add anything if userview specified does not exist          
                if (userviewNode != null)
                {            
                    if (mPropertyView_SelectedFunctions.Count > 0)
                    {
                        foreach (GUIDataClasses.GDCFunction function in mPropertyView_SelectedFunctions)
                        {
                            ((GUIDataClasses.GDCUserView)userviewNode.Tag).AddFunction(function);
                        }

                        if (Core.Instance.DisplayMode != DisplayMode.UserView)
                        {
                            mUserViews.SelectedNode = userviewNode;
                        }
                    }
                    else if (mPropertyView_SelectedFCatFunctions.Count > 0)
                    {
                        List<GUIDataClasses.GDCFunction>
                            functionList = Helpers.GetFunctionListFromFCatFunctionList(
                            mPropertyView_SelectedFCatFunctions);
                        foreach (GUIDataClasses.GDCFunction function in functionList)
                        {
                            ((GUIDataClasses.GDCUserView)userviewNode.Tag).AddFunction(function);
                        }

                        if (Core.Instance.DisplayMode != DisplayMode.UserView)
                        {
                            mUserViews.SelectedNode = userviewNode;
                        }
                    }
                }
            }
        }

        private void mPropertyView_CtxMnuRows_Remove_Click(object sender, EventArgs e)
        {
            // Removes the cached grid functions from the selected view and clears the cache, so
            // later menus, drags or deletes do not reuse them. It then sets DisplayMode to
            // UserView.
            GUIDataClasses.GDCUserView selectedUserView = UserViews_SelectedView;
            if (selectedUserView != null)
            {
                foreach (GUIDataClasses.GDCFunction function in mPropertyView_SelectedFunctions)
                {
                    UserView_RemoveFunction(function);
                }
                mPropertyView_SelectedFunctions.Clear();

                // and switch to display user views (not necessary for user views)
                Core.Instance.DisplayMode = DisplayMode.UserView;
            }
        }
        #endregion

        #region ToolStrips

        public void ToolStrips_Initialize()
        {
            Core.Instance.NeedsUpdate_ToolStrips += new EventHandler(ToolStrips_Update);
        }

        /// <summary>
        /// Recomputes both tool strips from DisplayMode, the selection and Core's measurement
        /// flags. It is also a Core event handler, so Core can request this refresh.
        /// </summary>
        public void ToolStrips_Update(object sender, EventArgs e)
        {
            ToolStrip1_Update();
            ToolStrip2_Update();
        }

        private void ToolStrip1_Update()
        {
            // The Central Registry button's tooltip explains why it is disabled. A stopped
            // measurement is reported before a node configuration that cannot send, and the normal
            // tooltip appears only when both allow sending.
            mToolStrip1_CollapseAll.Visible = true;
            mToolStrip1_CollapseAll.Enabled = true;
            mToolStrip1_CollapseAll.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_CollapseAll;

            mToolStrip1_ExpandAll.Visible = true;
            mToolStrip1_ExpandAll.Enabled = true;
            mToolStrip1_ExpandAll.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_ExpandAll;

            mToolStrip1_Separator1.Visible = true;

            mToolStrip1_CentralRegistryGet.Visible = true;
            mToolStrip1_CentralRegistryGet.Enabled = 
                Core.Instance.MeasurementIsRunning && Core.Instance.CanSendMessages;
            if (!Core.Instance.MeasurementIsRunning)
            {
                mToolStrip1_CentralRegistryGet.ToolTipText
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_SendingNotPossible
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_MeasurementNotRunning;
            }
            else if (!Core.Instance.CanSendMessages)
            {
                mToolStrip1_CentralRegistryGet.ToolTipText
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_SendingNotPossible
                    + " " + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_NodeConfiguration;
            }
            else
            {
                mToolStrip1_CentralRegistryGet.ToolTipText
                    = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_CentralRegistryGet;
            }

            // The remove-inactive button is shown only while the System tab is visible, whatever
            // DisplayMode is.
            mToolStrip1_RemoveInactive.Visible = (mTabControl.SelectedTab == mSystemTab);
            mToolStrip1_RemoveInactive.Enabled = true;
            mToolStrip1_RemoveInactive.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_RemoveInactive;

            // font button is always visible and enabled ...
            mToolStrip1_Font.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_Font;
        }

        private void mToolStrip1_CollapseAll_Click(object sender, EventArgs e)
        {
            // Collapsing hides child nodes, so the selection is first lifted to its root. A device
            // or catalog node is kept, and an FBlock node is replaced by its parent; a node with
            // any other Tag leaves the selection to the TreeView. After collapsing, the root is
            // reselected. If that tree drives the grid, the grid is rebuilt for it. Focus then
            // moves to the tool strip.
            TreeNode tempSelectedNode = null;

            if (mTabControl.SelectedTab == mSystemTab)
            {
                if (mSystemView.SelectedNode != null)
                {
                    if (mSystemView.SelectedNode.Tag is GUIDataClasses.GDCDevice)
                    {
                        tempSelectedNode = mSystemView.SelectedNode ;
                    }
                    else if (mSystemView.SelectedNode.Tag is GUIDataClasses.GDCFBlock)
                    {
                        tempSelectedNode = mSystemView.SelectedNode.Parent;
                    }
                }

                mSystemView.CollapseAll();

                if (tempSelectedNode != null)
                {
                    mSystemView.SelectedNode = tempSelectedNode;
                }

                // FBlock selected?
                if (Core.Instance.DisplayMode == DisplayMode.SystemView)
                {
                    PropertyView_Update(this, null);
                }
            }
            else if (mTabControl.SelectedTab == mFCatTab)
            {
                if (mFCatView.SelectedNode != null)
                {
                    if (mFCatView.SelectedNode.Tag is GUIDataClasses.GDCFCat)
                    {
                        tempSelectedNode = mFCatView.SelectedNode;
                    }
                    else if (mFCatView.SelectedNode.Tag is GUIDataClasses.GDCFCatFBlock)
                    {
                        tempSelectedNode = mFCatView.SelectedNode.Parent;
                    }
                }

                mFCatView.CollapseAll();

                if (tempSelectedNode != null)
                {
                    mFCatView.SelectedNode = tempSelectedNode;
                }

                // FBlock selected?
                if (Core.Instance.DisplayMode == DisplayMode.FCatView)
                {
                    PropertyView_Update(this, null);
                }
            }

            mToolStrip1.Focus();
        }

        private void mToolStrip1_ExpandAll_Click(object sender, EventArgs e)
        {
            // Expands every node of the visible tree without touching the selection or
            // DisplayMode. Focus then moves to the tool strip, as after collapsing.
            if (mTabControl.SelectedTab == mSystemTab)
            {
                mSystemView.ExpandAll();
            }
            else if (mTabControl.SelectedTab == mFCatTab)
            {
                mFCatView.ExpandAll();
            }

            mToolStrip1.Focus();
        }

        private void mToolStrip1_RemoveInactive_Click(object sender, EventArgs e)
        {
            Core.Instance.DeviceListRemoveInactive();
        }

        private void mToolStrip1_CentralRegistryGet_Click(object sender, EventArgs e)
        {
            // Asks Core's shadow service for the FBlock list. ToolStrip1_Update enables this
            // button only while a measurement runs and Core can send messages.
            Core.Instance.ShadowService.RequestFBlockList();
        }

        private void mToolStrip1_Font_Click(object sender, EventArgs e)
        {
            // A fresh dialog is created on each click and disposed after it is closed.
            FontDialog fd = new FontDialog();
            // The dialog starts from the current font, and any font chosen is stored in Core with
            // its style forced to Regular. Example: Arial 10 pt Bold Italic becomes Arial 10 pt
            // Regular. Any exception while showing the dialog or building the font is reported as
            // a warning instead of propagating.
            fd.Font = Core.Instance.Font;
            try
            {
                if (DialogResult.OK == fd.ShowDialog())
                {
                    Core.Instance.Font = new System.Drawing.Font(
                        fd.Font.FontFamily,
                        fd.Font.Size, FontStyle.Regular,
                        fd.Font.Unit, fd.Font.GdiCharSet,
                        fd.Font.GdiVerticalFont);
                }
            }
            catch(Exception)
            {
                MessageBox.Show(Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_Font,
                                Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning
                                );
            }
            // Reached after either outcome, because the catch above handles every exception.
            fd.Dispose();
        }

        private void ToolStrip2_Update()
        {
            // In catalog mode every button is hidden; the function ID request button is shown only
            // in System mode.
            mToolStrip2_CollapseAll.Visible
                = !(Core.Instance.DisplayMode == DisplayMode.FCatView);
            mToolStrip2_CollapseAll.Enabled = true;
            mToolStrip2_CollapseAll.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_CollapseAll;

            mToolStrip2_ExpandAll.Visible
                = !(Core.Instance.DisplayMode == DisplayMode.FCatView);
            mToolStrip2_ExpandAll.Enabled = true;
            mToolStrip2_ExpandAll.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_ExpandAll;

            mToolStrip2_Separator1.Visible
                = !(Core.Instance.DisplayMode == DisplayMode.FCatView);

            mToolStrip2_FunctionIDsGet.Visible
                = Core.Instance.DisplayMode == DisplayMode.SystemView;
            string name = null, toolTip = null;
            // Helpers.Send_FktIDsGet is called even when no FBlock is selected, receiving null in
            // that case. It must return a non-null toolTip, because its Length is tested next; an
            // empty tooltip falls back to the returned name.
            bool bEnabled = Helpers.Send_FktIDsGet(
                this.SystemView_SelectedFBlock, out name, out toolTip);
            mToolStrip2_FunctionIDsGet.Enabled = bEnabled;
            mToolStrip2_FunctionIDsGet.ToolTipText
                = toolTip.Length > 0 ? toolTip : name;

            mToolStrip2_ShowEvaluablePropertiesOnly.Visible
                = !(Core.Instance.DisplayMode == DisplayMode.FCatView);
            mToolStrip2_ShowEvaluablePropertiesOnly.ToolTipText
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Tooltip_BTN_ShowEvaluableProperiesOnly;


            mToolStrip2_Separator2.Visible
                 = !(Core.Instance.DisplayMode == DisplayMode.FCatView);

            ToolStrip2_InfoString_Update();
        }

        private void ToolStrip2_InfoString_Update()
        {
            // Shows a short description of the selection in the second tool strip. In System mode,
            // devices and FBlocks turn red when their state is anything but Available. Catalog
            // items and user view names use the normal color in every branch. A selected node with
            // any other Tag type leaves the previous text in place.
            if (Core.Instance.DisplayMode == DisplayMode.SystemView)
            {
                if (mSystemView.SelectedNode != null)
                {
                    if (mSystemView.SelectedNode.Tag is GUIDataClasses.GDCDevice)
                    {
                        GUIDataClasses.GDCDevice selectedDevice
                            = (GUIDataClasses.GDCDevice)mSystemView.SelectedNode.Tag;
                        mToolStrip2_InfoString.Text = selectedDevice.InfoString;
                        // Anything but Available is shown in red.
                        if (selectedDevice.DeviceState != FBlockState.Available )
                        {
                            mToolStrip2_InfoString.ForeColor = Color.Red;
                        }
                        else
                        {
                            mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                        }
                    }
                    else if (mSystemView.SelectedNode.Tag is GUIDataClasses.GDCFBlock)
                    {
                        GUIDataClasses.GDCFBlock selectedFBlock
                            = (GUIDataClasses.GDCFBlock)mSystemView.SelectedNode.Tag;
                        mToolStrip2_InfoString.Text = selectedFBlock.InfoString;
                        if (selectedFBlock.FBlockState != FBlockState.Available )
                        {
                            mToolStrip2_InfoString.ForeColor = Color.Red;
                        }
                        else
                        {
                            mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                        }
                    }
                }
                else
                {
                    mToolStrip2_InfoString.Text
                        = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_NoFBlockSelected;
                    mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                }
            }
            else if (Core.Instance.DisplayMode == DisplayMode.FCatView)
            {
                if (mFCatView.SelectedNode != null)
                {
                    if (mFCatView.SelectedNode.Tag is GUIDataClasses.GDCFCat)
                    {
                        GUIDataClasses.GDCFCat selectedFCat
                            = (GUIDataClasses.GDCFCat)mFCatView.SelectedNode.Tag;
                        mToolStrip2_InfoString.Text = selectedFCat.InfoString;
                        mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                    }
                    else if (mFCatView.SelectedNode.Tag is GUIDataClasses.GDCFCatFBlock)
                    {
                        GUIDataClasses.GDCFCatFBlock selectedFCatFBlock
                            = (GUIDataClasses.GDCFCatFBlock)mFCatView.SelectedNode.Tag;
                        mToolStrip2_InfoString.Text = selectedFCatFBlock.InfoString;
                        mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                    }
                }
                else
                {
                    mToolStrip2_InfoString.Text
                        = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_NoFBlockSelected;
                    mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                }
            }
            else if (Core.Instance.DisplayMode == DisplayMode.UserView)
            {
                if (this.UserViews_SelectedView != null)
                {
                    mToolStrip2_InfoString.Text = this.UserViews_SelectedView.Name;
                    mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                }
                else
                {
                    mToolStrip2_InfoString.Text
                        = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_NoUserViewSelected;
                    mToolStrip2_InfoString.ForeColor = SystemColors.WindowText;
                }
            }
        }

        private void mToolStrip2_CollapseAll_Click(object sender, EventArgs e)
        {
            // Only the top-level rows of the main grid are changed; rows inside nested grids are
            // not touched.
            foreach (GridRow row in mPropertyViewGrid.Rows)
            {
                row.Expanded = false;
            }
        }

        private void mToolStrip2_ExpandAll_Click(object sender, EventArgs e)
        {
            foreach (GridRow row in mPropertyViewGrid.Rows)
            {
                row.Expanded = true;
            }
        }

        private void mToolStrip2_FunctionIDsGet_Click(object sender, EventArgs e)
        {
            // Requests the function list of the selected FBlock; with a device or nothing
            // selected, the click does nothing.
            if (this.SystemView_SelectedFBlock != null)
            {
                this.SystemView_SelectedFBlock.FBlockShadow.RequestFunctionList();
            }
        }

        private void mToolStrip2_ShowEvaluablePropertiesOnly_Click(object sender, EventArgs e)
        {
            // The designer does not set CheckOnClick on this button, so the handler flips Checked
            // itself. IncrementalUpdateRows reads the new state during the rebuild.
            mToolStrip2_ShowEvaluablePropertiesOnly.Checked
                = !mToolStrip2_ShowEvaluablePropertiesOnly.Checked;
            PropertyView_Update(this, null);
        }
        #endregion

        #region UserView

        private void UserView_Initialize()
        {
            // fill with existing user views ...
            foreach (GUIDataClasses.GDCUserView userView in Core.Instance.UserViews)
            {
                // Adds each user view's own TreeNode, so node Tag and text come from the view
                // objects. The DragOver and DragDrop handlers below work together with the
                // AllowDrop set in the designer.
                mUserViews.Nodes.Add(userView.TreeNode);
            }

            // configure potential events ...
            mUserViews.MouseDown += new MouseEventHandler(mUserViews_MouseDown);
            mUserViews.AfterLabelEdit += new NodeLabelEditEventHandler(mUserViews_AfterLabelEdit);
            mUserViews.GotFocus += new EventHandler(mUserViews_GotFocus);
            mUserViews.KeyDown += new KeyEventHandler(mUserViews_KeyDown);
            mUserViews.AfterSelect += new TreeViewEventHandler(mUserViews_AfterSelect);

            mUserViews.DragOver += new DragEventHandler(mUserViews_DragOver);
            mUserViews.DragDrop += new DragEventHandler(mUserViews_DragDrop);
        }

        public GUIDataClasses.GDCUserView UserViews_SelectedView
        {
            get
            {
                // Casts the selected node's Tag, so every node in the tree must carry a
                // GDCUserView.
                if (mUserViews.SelectedNode != null)
                {
                    return (GUIDataClasses.GDCUserView)mUserViews.SelectedNode.Tag;
                }
                return null;
            }
        }

        private void UserViews_DeleteSelectedView()
        {
            // remove node and correpsonding object
            List<GUIDataClasses.GDCUserView> userViewList = Core.Instance.UserViews;

            // Removes the selected view from Core's list and from the tree. When the tree becomes
            // empty it adds a fresh default view, so at least one view remains. If the selection
            // was lost it reselects the first node, and finally it marks the configuration
            // modified.
            userViewList.Remove(UserViews_SelectedView);

            // tricky deleting a node invalidates the reference pointed at
            // there so it's important to get the new reference in one way or another to
            // mUserViewSelected ... as with SystemView also with UserView
            mUserViews.Nodes.Remove(mUserViews.SelectedNode);

            // create at least one userview ...
            if (mUserViews.Nodes.Count == 0)
            {
                // userViewList[0] is the new view when Core's list emptied together with the tree.
                userViewList.Add(new GUIDataClasses.GDCUserView());
                mUserViews.Nodes.Add(userViewList[0].TreeNode);
            }

            // select first userview ...
            if (UserViews_SelectedView == null)
            {                      
            mUserViews.SelectedNode = mUserViews.Nodes[0];
            }

            // set modified, all done so far!
            Core.Instance.SetModified();
        }

        private void UserView_ConfigureCtxMnu()
        {
            // Rebuilt on each right click. Add is always enabled, while rename, delete, export and
            // import are disabled when no user view is selected. Each item's Name carries its
            // resource text, and UserViews_CtxMnu_Click dispatches on it.
            mUserViews_CtxMnu.Items.Clear();

            ToolStripMenuItem CtxMnuItem = null;

            // add an item for new user view
            CtxMnuItem = new ToolStripMenuItem();
            CtxMnuItem.Text
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Add;
            CtxMnuItem.Name
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Add;
            CtxMnuItem.Click
                += new EventHandler(UserViews_CtxMnu_Click);
            mUserViews_CtxMnu.Items.Add(CtxMnuItem);
        
            // add an item for renaming a user view
            CtxMnuItem = new ToolStripMenuItem();
            CtxMnuItem.Text
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Rename;
            CtxMnuItem.Name  // mandatory for Context Menu!
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Rename;
            CtxMnuItem.Click
                += new EventHandler(UserViews_CtxMnu_Click);
            if (UserViews_SelectedView == null)
            {
                CtxMnuItem.Enabled = false;
            }
            mUserViews_CtxMnu.Items.Add(CtxMnuItem);

            // add an item for deleting an exiting user view
            CtxMnuItem = new ToolStripMenuItem();
            CtxMnuItem.Text
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Delete;
            CtxMnuItem.Name  // mandatory for Context Menu!
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Delete;
            CtxMnuItem.Click
                += new EventHandler(UserViews_CtxMnu_Click);
            if (UserViews_SelectedView == null)
            {
                CtxMnuItem.Enabled = false;
            }
            mUserViews_CtxMnu.Items.Add(CtxMnuItem);

            // separator before export/import ...
            mUserViews_CtxMnu.Items.Add(new ToolStripSeparator());

            // add an item for exporting an userview
            CtxMnuItem = new ToolStripMenuItem();
            CtxMnuItem.Text
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Export;
            CtxMnuItem.Name  // mandatory for Context Menu!
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Export;
            CtxMnuItem.Click
                += new EventHandler(UserViews_CtxMnu_Click);
            if (UserViews_SelectedView == null)
            {
                CtxMnuItem.Enabled = false;
            }
            mUserViews_CtxMnu.Items.Add(CtxMnuItem);

            // add an item for importing a user view
            CtxMnuItem = new ToolStripMenuItem();
            CtxMnuItem.Text
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Import;
            CtxMnuItem.Name  // mandatory for Context Menu!
                = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Import;
            CtxMnuItem.Click
                += new EventHandler(UserViews_CtxMnu_Click);
            if (UserViews_SelectedView == null)
            {
                CtxMnuItem.Enabled = false;
            }
            mUserViews_CtxMnu.Items.Add(CtxMnuItem);
        }

        private void UserView_RemoveFunction(GUIDataClasses.GDCFunction function)
        {
            // Does nothing when no view is selected. Supervision is switched off only when no
            // other user view still contains the function, so other views keep supervising it. The
            // removal itself affects the selected view only.
            if (UserViews_SelectedView == null)
            {
                return;
            }

            if (!function.IsContainedInOtherUserViewThanSelected())
            {
                // disable supervision of the function ...
                // and tell it to remove ... see comment there!
                function.Supervise = false;
            }

            // remove from user view only
            UserViews_SelectedView.RemoveFunction(function);
        }

        private void UserViews_ExportView(GUIDataClasses.GDCUserView viewToExport)
        {
            if (viewToExport == null)
            {
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FileFilter_UserView
                + "|" + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FileFilter_All;
            dialog.FilterIndex = 0;
            if (mLRUImportExportDir != null)
            {
                dialog.InitialDirectory = mLRUImportExportDir.FullName;
            }
            dialog.OverwritePrompt = true;
            // Proposes the view name plus the user view extension as the file name and starts in
            // the remembered directory. The directory is updated only after the export succeeds,
            // so a failed write does not move it.
            dialog.FileName = viewToExport.Name
                + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FileExtension_UserView;
            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                if (UserViews_ExportView(viewToExport, dialog.FileName))
                {
                    mLRUImportExportDir = new DirectoryInfo(
                        Path.GetDirectoryName(dialog.FileName));
                }
            }
        }

        private bool UserViews_ExportView(GUIDataClasses.GDCUserView viewToExport, string fileName)
        {
            try
            {
                // Serializes the view with TextFormatter into a file that FileMode.Create creates
                // or overwrites. A failure while opening or writing is shown as a warning with the
                // exception message and reported as false.
                TextFormatter formatter
                    = new TextFormatter();
                using (FileStream stream = new FileStream(
                    fileName, FileMode.Create, FileAccess.Write))
                {
                    formatter.Serialize(stream, viewToExport);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_UserViews_Export,
                    viewToExport.Name)
                    + Environment.NewLine + Environment.NewLine + ex.Message,
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }

            return false;
        }

        private void UserViews_ImportView()
        {
            // Same dialog setup as export. The remembered directory changes only after a
            // successful import.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FileFilter_UserView
                + "|" + Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.FileFilter_All;
            dialog.FilterIndex = 0;
            if (mLRUImportExportDir != null)
            {
                dialog.InitialDirectory = mLRUImportExportDir.FullName;
            }
            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                if (UserViews_ImportView(dialog.FileName))
                {
                    mLRUImportExportDir = new DirectoryInfo(
                        Path.GetDirectoryName(dialog.FileName));
                }
            }
        }

        private bool UserViews_ImportView(string fileName)
        {
            try
            {
                // Reads a view with TextFormatter and names it after the file, replacing any name
                // stored in it; a file named Engine with any extension gives the name Engine. The
                // view is then added to Core, shadows are created, and its node is added and
                // selected before a full update is queued. A null result is turned into an
                // exception so it shares the warning path with read and cast failures, and the
                // method returns false.
                TextFormatter formatter
                    = new TextFormatter();
                GUIDataClasses.GDCUserView viewToImport = null;
                using (FileStream stream = new FileStream(
                    fileName, FileMode.Open, FileAccess.Read))
                {
                    viewToImport = (GUIDataClasses.GDCUserView)formatter.Deserialize(stream);
                }
                if (viewToImport != null)
                {                    
                    viewToImport.Name = Path.GetFileNameWithoutExtension(fileName);
                    Core.Instance.UserViews.Add(viewToImport);
                    // do not care about max count of handles here, because we must allow
                    // create one more user view shadow if mUserView_Count == mUserViewShadows.Length.
                    // callback will automatically care for expansion of the array of shadows
                    Core.Instance.SetModified();
                    Core.Instance.CreateUserViewsFunctionShadows();
                    mUserViews.Nodes.Add(viewToImport.TreeNode);
                    mUserViews.SelectedNode = viewToImport.TreeNode;

                    // update grids ...
                    Core.Instance.AddUpdateMatter(UpdateMatter.UM_All);
                    return true;
                }
                else
                {
                    throw new Exception();
                }
            }
            catch ( Exception ex )
            {
                string name =  Path.GetFileNameWithoutExtension(fileName);

                MessageBox.Show(string.Format(
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error_UserViews_Import,
                    name)
                    + Environment.NewLine + Environment.NewLine + ex.Message,
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.Error,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            
            return false;
        }

        private void mUserViews_GotFocus(object sender, EventArgs e)
        {
            // Same focus rule as the other trees: if nothing is selected, the first view is
            // picked, and the selection is scrolled into view.
            if (mUserViews.SelectedNode == null && mUserViews.Nodes.Count > 0)
            {
                mUserViews.SelectedNode = mUserViews.Nodes[0];
            }
            if (mUserViews.SelectedNode != null)
            {
                mUserViews.SelectedNode.EnsureVisible();
            }

            if (mUserView_Activate)
            {
                Core.Instance.DisplayMode = DisplayMode.UserView;
                mUserView_Activate = false;
            }

            StatusBar_Update(this, null);
        }

        private void mUserViews_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Apart from the status bar, a user view selection matters only when the flag is
            // armed; it then switches DisplayMode to UserView.
            if (mUserView_Activate)
            {
                Core.Instance.DisplayMode = DisplayMode.UserView;
                mUserView_Activate = false;
            }
            StatusBar_Update(this, null);
        }

        private void mUserViews_MouseDown(object sender, MouseEventArgs e)
        {
            // Left and right presses behave as in the other trees.
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                mUserView_Activate = true;
                Core.Instance.DisplayMode = DisplayMode.UserView;
            }

            TreeNode node = mUserViews.GetNodeAt(e.Location);
            if (node != null)
            {
                mUserViews.SelectedNode = node;
            }

            // A right press opens the menu even over empty space, so a new view can be added
            // without any selection.
            if (e.Button == MouseButtons.Right)
            {
                UserView_ConfigureCtxMnu();
                mUserViews_CtxMnu.Show(mUserViews.PointToScreen(new System.Drawing.Point(e.X, e.Y)));
            }
        }

        private void mUserViews_DragOver(object sender, DragEventArgs e)
        {
            // The effect starts as None, so unsupported data or a missing target view shows the
            // no-drop cursor. Only the two list types dragged from the grid are accepted.
            e.Effect = DragDropEffects.None;
            if (UserViews_SelectedView == null)
            {
                return;
            }
            if (!e.Data.GetDataPresent(typeof(List<GUIDataClasses.GDCFunction>))
                && !e.Data.GetDataPresent(typeof(List<GUIDataClasses.GDCFCatFunction>)))
            {
                return;
            }

            e.Effect = DragDropEffects.Copy;

            Point position = mUserViews.PointToClient(new System.Drawing.Point(e.X, e.Y));
            TreeViewHitTestInfo destination = mUserViews.HitTest(position.X, position.Y);
            // it's necessary to carry mouse pointer above an item to get the add drag cursor instead
            // of the no drop cursor ...
            if (destination.Node != null)
            {
                // Hovering selects the node under the cursor, so the drop goes to whichever view
                // was last hovered.
                mUserViews.SelectedNode = destination.Node;
            }
        }

        private void mUserViews_DragDrop(object sender, DragEventArgs e)
        {
            // Clears the tint set in mPropertyViewGrid_MouseMove as soon as the drop is handled,
            // before DoDragDrop returns there.
            mUserViews.BackColor = SystemColors.Window;

            if (UserViews_SelectedView == null)
            {
                return;
            }

            // Grid functions take precedence. Catalog functions are converted with
            // Helpers.GetFunctionListFromFCatFunctionList before being added to the selected view.
            if (e.Data.GetDataPresent(typeof(List<GUIDataClasses.GDCFunction>)))
            {
                List<GUIDataClasses.GDCFunction> droppedFunctions
                    = (List<GUIDataClasses.GDCFunction>)e.Data.GetData(typeof(List<GUIDataClasses.GDCFunction>));
                foreach (GUIDataClasses.GDCFunction function in droppedFunctions)
                {
                    UserViews_SelectedView.AddFunction(function);
                }
            }
            else if (e.Data.GetDataPresent(typeof(List<GUIDataClasses.GDCFCatFunction>)))
            {
                List<GUIDataClasses.GDCFCatFunction> droppedFunctions
                    = (List<GUIDataClasses.GDCFCatFunction>)e.Data.GetData(typeof(List<GUIDataClasses.GDCFCatFunction>));
                List<GUIDataClasses.GDCFunction> functionList
                    = Helpers.GetFunctionListFromFCatFunctionList(droppedFunctions);
                foreach (GUIDataClasses.GDCFunction function in functionList)
                {
                    UserViews_SelectedView.AddFunction(function);
                }
            }
        }

        private void mUserViews_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // reset label edit state of user views tree view
            mUserViews.LabelEdit = false;

            // renaming was cancelled?
            if (e.CancelEdit)
            {
                // LabelEdit is switched on only by a rename from the context menu and switched off
                // again above, so clicks do not start editing.
                return;
            }

            if ( e.Label == null )
	        {                    
                // A null Label means the text was left unchanged, so nothing is renamed.
                e.CancelEdit = true;
                return;
            }

            ((GUIDataClasses.GDCUserView)e.Node.Tag).Name = e.Label;
            ToolStrip2_InfoString_Update();

            Core.Instance.SetModified();
            // Set after the view is renamed and the configuration marked modified, so the TreeView
            // discards its own edited text. The Name assignment above is this method's only write
            // of the new label.
            e.CancelEdit = true;
        }

        private void UserViews_CtxMnu_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem CtxMnu_Item = (ToolStripMenuItem)sender;
                // Dispatches on the item Name set in UserView_ConfigureCtxMnu. Add appends a new
                // default view to Core and the tree without selecting it.
                if (CtxMnu_Item.Name.Equals(
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Add))
                {
                    GUIDataClasses.GDCUserView userView = new GUIDataClasses.GDCUserView();
                    Core.Instance.UserViews.Add(userView);
                    mUserViews.Nodes.Add(userView.TreeNode);
                    Core.Instance.SetModified();
                }
                else if (CtxMnu_Item.Name.Equals(
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Rename))
                {
                    // Rename enables label editing and opens an editor on the selected node. The
                    // item is disabled when no view is selected, so SelectedNode is set here.
                    mUserViews.LabelEdit = true;
                    mUserViews.SelectedNode.BeginEdit();
                }
                else if (CtxMnu_Item.Name.Equals(
                 Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Delete))
                {
                    UserViews_DeleteSelectedView();
                }
                else if (CtxMnu_Item.Name.Equals(
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Export))
                {
                    UserViews_ExportView(UserViews_SelectedView);
                }
                else if (CtxMnu_Item.Name.Equals(
                    Vector.CANalyzer.MOST.FBlockMonitor.Properties.Resources.UserViews_CtxMnu_Import))
                {
                    UserViews_ImportView();
                }
            }
        }

        void mUserViews_KeyDown(object sender, KeyEventArgs e)
        {
            // Delete removes the selected view at once, without confirmation.
            if (e.Modifiers == Keys.None && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                mUserView_Activate = true;
            }
            else if (e.Modifiers == Keys.None && e.KeyCode == Keys.Delete)
            {
                UserViews_DeleteSelectedView();
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.None)
            {
                mPropertyViewGrid.Focus();
            }
            else if (e.KeyCode == Keys.Tab && e.Modifiers == Keys.Shift)
            {
                // Shift+Tab goes to whichever of the System or catalog trees is on the visible tab
                // and arms that tree's flag.
                if (mTabControl.SelectedTab == mFCatTab)
                {
                    mFCatView_Activate = true;
                    mFCatView.Focus();
                }
                else if (mTabControl.SelectedTab == mSystemTab)
                {
                    mSystemView_Activate = true;
                    mSystemView.Focus();
                }
            }
        }
        #endregion

        #endregion
    }
}
