using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Divelements.SandGrid;

using Vector.CANalyzer.ExtendedSandGrid;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    public partial class MainWindow : UserControl, IMainWindow
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainWindow));
            this.mSplitContainer = new SplitContainer();
            this.mUserViews = new TreeView();
            this.mTabControl = new TabControl();
            this.mSystemTab = new TabPage();
            this.mSystemView = new TreeView();
            this.mFCatTab = new TabPage();
            this.mFCatView = new TreeView();
            this.mToolStrip1 = new ToolStrip();
            this.mToolStrip1_CollapseAll = new ToolStripButton();
            this.mToolStrip1_ExpandAll = new ToolStripButton();
            this.mToolStrip1_Separator1 = new ToolStripSeparator();
            this.mToolStrip1_CentralRegistryGet = new ToolStripButton();
            this.mToolStrip1_RemoveInactive = new ToolStripButton();
            this.mToolStrip1_Separator2 = new ToolStripSeparator();
            this.mToolStrip1_Font = new ToolStripButton();
            this.mToolStrip2 = new ToolStrip();
            this.mToolStrip2_CollapseAll = new ToolStripButton();
            this.mToolStrip2_ExpandAll = new ToolStripButton();
            this.mToolStrip2_Separator1 = new ToolStripSeparator();
            this.mToolStrip2_FunctionIDsGet = new ToolStripButton();
            this.mToolStrip2_ShowEvaluablePropertiesOnly = new ToolStripButton();
            this.mToolStrip2_Separator2 = new ToolStripSeparator();
            this.mToolStrip2_InfoString = new ToolStripLabel();
            this.mStatusBar = new StatusStrip();
            this.mStatusBar_Pane_Hint = new ToolStripStatusLabel();
            this.mStatusBar_Pane_Channel = new ToolStripStatusLabel();
            this.mStatusBar_Pane_SpyActive = new ToolStripStatusLabel();
            this.mPropertyViewGrid = new MyGrid();
            this.mSplitContainer.Panel1.SuspendLayout();
            this.mSplitContainer.Panel2.SuspendLayout();
            this.mSplitContainer.SuspendLayout();
            this.mTabControl.SuspendLayout();
            this.mSystemTab.SuspendLayout();
            this.mFCatTab.SuspendLayout();
            this.mToolStrip1.SuspendLayout();
            this.mToolStrip2.SuspendLayout();
            this.mStatusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // mSplitContainer
            // 
            this.mSplitContainer.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.mSplitContainer.BorderStyle = BorderStyle.FixedSingle;
            this.mSplitContainer.FixedPanel = FixedPanel.Panel1;
            this.mSplitContainer.Location = new Point(0, 0);
            this.mSplitContainer.Name = "mSplitContainer";
            // 
            // mSplitContainer.Panel1
            // 
            this.mSplitContainer.Panel1.Controls.Add(this.mUserViews);
            this.mSplitContainer.Panel1.Controls.Add(this.mTabControl);
            this.mSplitContainer.Panel1.Controls.Add(this.mToolStrip1);
            this.mSplitContainer.Panel1MinSize = 0;
            // 
            // mSplitContainer.Panel2
            // 
            this.mSplitContainer.Panel2.Controls.Add(this.mPropertyViewGrid);
            this.mSplitContainer.Panel2.Controls.Add(this.mToolStrip2);
            this.mSplitContainer.Size = new Size(800, 578);
            this.mSplitContainer.SplitterDistance = 200;
            this.mSplitContainer.TabIndex = 0;
            // 
            // mUserViews
            // 
            this.mUserViews.AllowDrop = true;
            this.mUserViews.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) 
                        | AnchorStyles.Right)));
            this.mUserViews.HideSelection = false;
            this.mUserViews.HotTracking = true;
            this.mUserViews.Location = new Point(0, 25);
            this.mUserViews.Name = "mUserViews";
            this.mUserViews.ShowPlusMinus = false;
            this.mUserViews.ShowRootLines = false;
            this.mUserViews.Size = new Size(198, 75);
            this.mUserViews.TabIndex = 0;
            // 
            // mTabControl
            // 
            this.mTabControl.Alignment = TabAlignment.Bottom;
            this.mTabControl.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
                        | AnchorStyles.Left)
                        | AnchorStyles.Right)));
            this.mTabControl.Controls.Add(this.mSystemTab);
            this.mTabControl.Controls.Add(this.mFCatTab);
            this.mTabControl.Location = new Point(0, 99);
            this.mTabControl.Name = "mTabControl";
            this.mTabControl.SelectedIndex = 0;
            this.mTabControl.Size = new Size(200, 477);
            this.mTabControl.TabIndex = 2;
            // 
            // mSystemTab
            // 
            this.mSystemTab.Controls.Add(this.mSystemView);
            this.mSystemTab.Location = new Point(4, 4);
            this.mSystemTab.Name = "mSystemTab";
            this.mSystemTab.Padding = new Padding(3);
            this.mSystemTab.Size = new Size(192, 451);
            this.mSystemTab.TabIndex = 0;
            this.mSystemTab.Text = "System";
            this.mSystemTab.UseVisualStyleBackColor = true;
            // 
            // mSystemView
            // 
            this.mSystemView.Dock = DockStyle.Fill;
            this.mSystemView.HideSelection = false;
            this.mSystemView.HotTracking = true;
            this.mSystemView.Location = new Point(3, 3);
            this.mSystemView.Name = "mSystemView";
            this.mSystemView.Size = new Size(186, 445);
            this.mSystemView.TabIndex = 1;
            // 
            // mFCatTab
            // 
            this.mFCatTab.Controls.Add(this.mFCatView);
            this.mFCatTab.Location = new Point(4, 4);
            this.mFCatTab.Name = "mFCatTab";
            this.mFCatTab.Padding = new Padding(3);
            this.mFCatTab.Size = new Size(192, 451);
            this.mFCatTab.TabIndex = 1;
            this.mFCatTab.Text = "FCat";
            this.mFCatTab.UseVisualStyleBackColor = true;
            // 
            // mFCatView
            // 
            this.mFCatView.Dock = DockStyle.Fill;
            this.mFCatView.HideSelection = false;
            this.mFCatView.HotTracking = true;
            this.mFCatView.Location = new Point(3, 3);
            this.mFCatView.Name = "mFCatView";
            this.mFCatView.Size = new Size(186, 445);
            this.mFCatView.TabIndex = 1;
            // 
            // mToolStrip1
            // 
            this.mToolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.mToolStrip1.Items.AddRange(new ToolStripItem[] {
            this.mToolStrip1_CollapseAll,
            this.mToolStrip1_ExpandAll,
            this.mToolStrip1_Separator1,
            this.mToolStrip1_CentralRegistryGet,
            this.mToolStrip1_RemoveInactive,
            this.mToolStrip1_Separator2,
            this.mToolStrip1_Font});
            this.mToolStrip1.Location = new Point(0, 0);
            this.mToolStrip1.Name = "mToolStrip1";
            this.mToolStrip1.Size = new Size(198, 25);
            this.mToolStrip1.TabIndex = 0;
            this.mToolStrip1.Text = "toolStrip1";
            // 
            // mToolStrip1_CollapseAll
            // 
            this.mToolStrip1_CollapseAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip1_CollapseAll.Image = (Image)resources.GetObject("mToolStrip1_CollapseAll.Image");
            this.mToolStrip1_CollapseAll.ImageTransparentColor = Color.Magenta;
            this.mToolStrip1_CollapseAll.Name = "mToolStrip1_CollapseAll";
            this.mToolStrip1_CollapseAll.Size = new Size(23, 22);
            this.mToolStrip1_CollapseAll.Text = "^";
            this.mToolStrip1_CollapseAll.Click += new EventHandler(this.mToolStrip1_CollapseAll_Click);
            // 
            // mToolStrip1_ExpandAll
            // 
            this.mToolStrip1_ExpandAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip1_ExpandAll.Image = (Image)resources.GetObject("mToolStrip1_ExpandAll.Image");
            this.mToolStrip1_ExpandAll.ImageTransparentColor = Color.Magenta;
            this.mToolStrip1_ExpandAll.Name = "mToolStrip1_ExpandAll";
            this.mToolStrip1_ExpandAll.Size = new Size(23, 22);
            this.mToolStrip1_ExpandAll.Text = "v";
            this.mToolStrip1_ExpandAll.Click += new EventHandler(this.mToolStrip1_ExpandAll_Click);
            // 
            // mToolStrip1_Separator1
            // 
            this.mToolStrip1_Separator1.Name = "mToolStrip1_Separator1";
            this.mToolStrip1_Separator1.Size = new Size(6, 25);
            // 
            // mToolStrip1_CentralRegistryGet
            // 
            this.mToolStrip1_CentralRegistryGet.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip1_CentralRegistryGet.Image = (Image)resources.GetObject("mToolStrip1_CentralRegistryGet.Image");
            this.mToolStrip1_CentralRegistryGet.ImageTransparentColor = Color.Magenta;
            this.mToolStrip1_CentralRegistryGet.Name = "mToolStrip1_CentralRegistryGet";
            this.mToolStrip1_CentralRegistryGet.Size = new Size(23, 22);
            this.mToolStrip1_CentralRegistryGet.Text = "get";
            this.mToolStrip1_CentralRegistryGet.Click += new EventHandler(this.mToolStrip1_CentralRegistryGet_Click);
            // 
            // mToolStrip1_RemoveInactive
            // 
            this.mToolStrip1_RemoveInactive.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip1_RemoveInactive.Image = (Image)resources.GetObject("mToolStrip1_RemoveInactive.Image");
            this.mToolStrip1_RemoveInactive.ImageTransparentColor = Color.Magenta;
            this.mToolStrip1_RemoveInactive.Name = "mToolStrip1_RemoveInactive";
            this.mToolStrip1_RemoveInactive.Size = new Size(23, 22);
            this.mToolStrip1_RemoveInactive.Text = "x";
            this.mToolStrip1_RemoveInactive.Visible = false;
            this.mToolStrip1_RemoveInactive.Click += new EventHandler(this.mToolStrip1_RemoveInactive_Click);
            // 
            // mToolStrip1_Separator2
            // 
            this.mToolStrip1_Separator2.Name = "mToolStrip1_Separator2";
            this.mToolStrip1_Separator2.Size = new Size(6, 25);
            // 
            // mToolStrip1_Font
            // 
            this.mToolStrip1_Font.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip1_Font.Image = (Image)resources.GetObject("mToolStrip1_Font.Image");
            this.mToolStrip1_Font.ImageTransparentColor = Color.Magenta;
            this.mToolStrip1_Font.Name = "mToolStrip1_Font";
            this.mToolStrip1_Font.Size = new Size(23, 22);
            this.mToolStrip1_Font.Text = "Font ...";
            this.mToolStrip1_Font.Click += new EventHandler(this.mToolStrip1_Font_Click);
            // 
            // mToolStrip2
            // 
            this.mToolStrip2.GripStyle = ToolStripGripStyle.Hidden;
            this.mToolStrip2.Items.AddRange(new ToolStripItem[] {
            this.mToolStrip2_CollapseAll,
            this.mToolStrip2_ExpandAll,
            this.mToolStrip2_Separator1,
            this.mToolStrip2_FunctionIDsGet,
            this.mToolStrip2_ShowEvaluablePropertiesOnly,
            this.mToolStrip2_Separator2,
            this.mToolStrip2_InfoString});
            this.mToolStrip2.Location = new Point(0, 0);
            this.mToolStrip2.Name = "mToolStrip2";
            this.mToolStrip2.Size = new Size(594, 25);
            this.mToolStrip2.TabIndex = 0;
            this.mToolStrip2.Text = "toolStrip2";
            // 
            // mToolStrip2_CollapseAll
            // 
            this.mToolStrip2_CollapseAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip2_CollapseAll.Image = (Image)resources.GetObject("mToolStrip2_CollapseAll.Image");
            this.mToolStrip2_CollapseAll.ImageTransparentColor = Color.Magenta;
            this.mToolStrip2_CollapseAll.Name = "mToolStrip2_CollapseAll";
            this.mToolStrip2_CollapseAll.Size = new Size(23, 22);
            this.mToolStrip2_CollapseAll.Text = "^";
            this.mToolStrip2_CollapseAll.Click += new EventHandler(this.mToolStrip2_CollapseAll_Click);
            // 
            // mToolStrip2_ExpandAll
            // 
            this.mToolStrip2_ExpandAll.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip2_ExpandAll.Image = (Image)resources.GetObject("mToolStrip2_ExpandAll.Image");
            this.mToolStrip2_ExpandAll.ImageTransparentColor = Color.Magenta;
            this.mToolStrip2_ExpandAll.Name = "mToolStrip2_ExpandAll";
            this.mToolStrip2_ExpandAll.Size = new Size(23, 22);
            this.mToolStrip2_ExpandAll.Text = "v";
            this.mToolStrip2_ExpandAll.Click += new EventHandler(this.mToolStrip2_ExpandAll_Click);
            // 
            // mToolStrip2_Separator1
            // 
            this.mToolStrip2_Separator1.Name = "mToolStrip2_Separator1";
            this.mToolStrip2_Separator1.Size = new Size(6, 25);
            // 
            // mToolStrip2_FunctionIDsGet
            // 
            this.mToolStrip2_FunctionIDsGet.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip2_FunctionIDsGet.Image = (Image)resources.GetObject("mToolStrip2_FunctionIDsGet.Image");
            this.mToolStrip2_FunctionIDsGet.ImageTransparentColor = Color.Magenta;
            this.mToolStrip2_FunctionIDsGet.Name = "mToolStrip2_FunctionIDsGet";
            this.mToolStrip2_FunctionIDsGet.Size = new Size(23, 22);
            this.mToolStrip2_FunctionIDsGet.Text = "get";
            this.mToolStrip2_FunctionIDsGet.Click += new EventHandler(this.mToolStrip2_FunctionIDsGet_Click);
            // 
            // mToolStrip2_ShowEvaluablePropertiesOnly
            // 
            this.mToolStrip2_ShowEvaluablePropertiesOnly.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mToolStrip2_ShowEvaluablePropertiesOnly.Image = (Image)resources.GetObject("mToolStrip2_ShowEvaluablePropertiesOnly.Image");
            this.mToolStrip2_ShowEvaluablePropertiesOnly.ImageTransparentColor = Color.Magenta;
            this.mToolStrip2_ShowEvaluablePropertiesOnly.Name = "mToolStrip2_ShowEvaluablePropertiesOnly";
            this.mToolStrip2_ShowEvaluablePropertiesOnly.Size = new Size(23, 22);
            this.mToolStrip2_ShowEvaluablePropertiesOnly.Text = "show";
            this.mToolStrip2_ShowEvaluablePropertiesOnly.Click += new EventHandler(this.mToolStrip2_ShowEvaluablePropertiesOnly_Click);
            // 
            // mToolStrip2_Separator2
            // 
            this.mToolStrip2_Separator2.Name = "mToolStrip2_Separator2";
            this.mToolStrip2_Separator2.Size = new Size(6, 25);
            // 
            // mToolStrip2_InfoString
            // 
            this.mToolStrip2_InfoString.Name = "mToolStrip2_InfoString";
            this.mToolStrip2_InfoString.Size = new Size(58, 22);
            this.mToolStrip2_InfoString.Text = "Info String";
            // 
            // mStatusBar
            // 
            this.mStatusBar.Items.AddRange(new ToolStripItem[] {
            this.mStatusBar_Pane_Hint,
            this.mStatusBar_Pane_Channel,
            this.mStatusBar_Pane_SpyActive});
            this.mStatusBar.Location = new Point(0, 578);
            this.mStatusBar.Name = "mStatusBar";
            this.mStatusBar.Size = new Size(800, 22);
            this.mStatusBar.SizingGrip = false;
            this.mStatusBar.TabIndex = 1;
            this.mStatusBar.Text = "statusStrip1";
            this.mStatusBar.SizeChanged += new EventHandler(this.mStatusBar_SizeChanged);
            // 
            // mStatusBar_Pane_Hint
            // 
            this.mStatusBar_Pane_Hint.BackColor = Color.Transparent;
            this.mStatusBar_Pane_Hint.BorderSides = ((ToolStripStatusLabelBorderSides)(ToolStripStatusLabelBorderSides.Right));
            this.mStatusBar_Pane_Hint.BorderStyle = Border3DStyle.Etched;
            this.mStatusBar_Pane_Hint.Name = "mStatusBar_Pane_Hint";
            this.mStatusBar_Pane_Hint.Size = new Size(676, 17);
            this.mStatusBar_Pane_Hint.Spring = true;
            this.mStatusBar_Pane_Hint.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // mStatusBar_Pane_Channel
            // 
            this.mStatusBar_Pane_Channel.BackColor = Color.Transparent;
            this.mStatusBar_Pane_Channel.BorderSides = ((ToolStripStatusLabelBorderSides)(ToolStripStatusLabelBorderSides.Right));
            this.mStatusBar_Pane_Channel.BorderStyle = Border3DStyle.Etched;
            this.mStatusBar_Pane_Channel.Name = "mStatusBar_Pane_Channel";
            this.mStatusBar_Pane_Channel.Size = new Size(50, 17);
            this.mStatusBar_Pane_Channel.Text = "Channel";
            this.mStatusBar_Pane_Channel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // mStatusBar_Pane_SpyActive
            // 
            this.mStatusBar_Pane_SpyActive.BackColor = Color.Transparent;
            this.mStatusBar_Pane_SpyActive.BorderSides = ((ToolStripStatusLabelBorderSides)(ToolStripStatusLabelBorderSides.Right));
            this.mStatusBar_Pane_SpyActive.BorderStyle = Border3DStyle.Etched;
            this.mStatusBar_Pane_SpyActive.Name = "mStatusBar_Pane_SpyActive";
            this.mStatusBar_Pane_SpyActive.Size = new Size(59, 17);
            this.mStatusBar_Pane_SpyActive.Text = "SpyActive";
            this.mStatusBar_Pane_SpyActive.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // mPropertyViewGrid
            // 
            this.mPropertyViewGrid.CellDragBehavior = Divelements.SandGrid.CellDragBehavior.DragAndDrop;
            this.mPropertyViewGrid.Dock = DockStyle.Fill;
            this.mPropertyViewGrid.EnableBands = false;
            this.mPropertyViewGrid.EnableSpanningHeader = false;
            this.mPropertyViewGrid.ExtendedMouseEditMode = Vector.CANalyzer.ExtendedSandGrid.ExtendedMouseEditMode.Single;
            this.mPropertyViewGrid.GridLines = Divelements.SandGrid.GridLinesDisplayType.Horizontal;
            this.mPropertyViewGrid.GroupHeadingClickBehavior = Divelements.SandGrid.GroupHeadingClickBehavior.SelectGroupDetail;
            this.mPropertyViewGrid.ImageTextSeparation = 5;
            this.mPropertyViewGrid.LiveResize = true;
            this.mPropertyViewGrid.Location = new Point(0, 25);
            this.mPropertyViewGrid.Name = "mPropertyViewGrid";
            this.mPropertyViewGrid.Renderer = new Vector.CANalyzer.ExtendedSandGrid.GridExtendedRenderer();
            this.mPropertyViewGrid.RowDragBehavior = Divelements.SandGrid.RowDragBehavior.DragAndDrop;
            this.mPropertyViewGrid.RowHighlightType = Divelements.SandGrid.RowHighlightType.Fill;
            this.mPropertyViewGrid.SelectionGranularity = Divelements.SandGrid.SelectionGranularity.Cell;
            this.mPropertyViewGrid.ShowTreeButtons = true;
            this.mPropertyViewGrid.Size = new Size(594, 551);
            this.mPropertyViewGrid.TabIndex = 2;
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.mStatusBar);
            this.Controls.Add(this.mSplitContainer);
            this.Name = "MainWindow";
            this.Size = new Size(800, 600);
            this.mSplitContainer.Panel1.ResumeLayout(false);
            this.mSplitContainer.Panel1.PerformLayout();
            this.mSplitContainer.Panel2.ResumeLayout(false);
            this.mSplitContainer.Panel2.PerformLayout();
            this.mSplitContainer.ResumeLayout(false);
            this.mTabControl.ResumeLayout(false);
            this.mSystemTab.ResumeLayout(false);
            this.mFCatTab.ResumeLayout(false);
            this.mToolStrip1.ResumeLayout(false);
            this.mToolStrip1.PerformLayout();
            this.mToolStrip2.ResumeLayout(false);
            this.mToolStrip2.PerformLayout();
            this.mStatusBar.ResumeLayout(false);
            this.mStatusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private SplitContainer mSplitContainer;
        private TabControl mTabControl;
        private TabPage mSystemTab;
        private TabPage mFCatTab;
        private ToolStrip mToolStrip1;
        private ToolStrip mToolStrip2;
        private TreeView mSystemView;
        private ToolStripButton mToolStrip1_CollapseAll;
        private ToolStripButton mToolStrip1_ExpandAll;
        private ToolStripLabel mToolStrip2_InfoString;
        private ToolStripSeparator mToolStrip1_Separator1;
        private ToolStripButton mToolStrip1_RemoveInactive;
        private ToolStripButton mToolStrip2_CollapseAll;
        private ToolStripButton mToolStrip2_ExpandAll;
        private ToolStripSeparator mToolStrip2_Separator1;
        private TreeView mUserViews;
        private ToolStripButton mToolStrip2_FunctionIDsGet;
        private ToolStripSeparator mToolStrip2_Separator2;
        private TreeView mFCatView;
        private ToolStripButton mToolStrip1_CentralRegistryGet;
        private MyGrid mPropertyViewGrid;
        private StatusStrip mStatusBar;
        private ToolStripStatusLabel mStatusBar_Pane_Channel;
        private ToolStripStatusLabel mStatusBar_Pane_SpyActive;
        private ToolStripStatusLabel mStatusBar_Pane_Hint;
        private ToolStripButton mToolStrip2_ShowEvaluablePropertiesOnly;
        private ToolStripSeparator mToolStrip1_Separator2;
        private ToolStripButton mToolStrip1_Font;
    }
}
