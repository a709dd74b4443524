// Stand-in for the commercial grid control Divelements.SandGrid: columns, rows with nested rows
// and nested grids, cells (text, check box, button), sorting, grouping, plain GDI+ painting and
// the mouse handling (selection, check boxes, buttons, header clicks, tree buttons, column
// resizing), with only the members that the monitor uses.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Divelements.SandGrid
{
    public enum GridLinesDisplayType { None, Horizontal, Both }

    public enum RowHighlightType { Native, Fill }

    public enum ElementResizeBehavior { None, Interactive, AutoGrow }

    public enum ColumnAutoSortType { None }

    public enum ColumnAutoSizeMode { None, TextAndButtonsAndImage }

    public enum CellDragBehavior { None, DragAndDrop }

    public enum RowDragBehavior { None, DragAndDrop }

    public enum GroupHeadingClickBehavior { None, SelectGroupDetail }

    public enum SelectionGranularity { Row, Cell }

    public delegate void GridColumnEventHandler(object sender, GridColumnEventArgs e);

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class GridColumnEventArgs : EventArgs
    {
        public GridColumnEventArgs(GridColumn gridColumn)
        {
            GridColumn = gridColumn;
        }

        public GridColumn GridColumn { get; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A column, row or cell: what GetElementAt finds and SelectedElements holds.
    /// </summary>
    public abstract class GridElement
    {
    }

    public class GridColumn : GridElement
    {
        private int mWidth = 50;
        private int mMinimumWidth = 10;

        public GridColumn() : this(string.Empty)
        {
        }

        public GridColumn(string headerText)
        {
            HeaderText = headerText;
            Visible = true;
        }

        public string HeaderText { get; set; }

        /// <summary>
        /// The grid that the column belongs to.
        /// </summary>
        public GridBase Grid { get; internal set; }

        public int Index
        {
            get { return Grid == null ? -1 : Grid.Columns.IndexOf(this); }
        }

        public bool Visible { get; set; }

        public bool Clickable { get; set; }

        public bool AllowReorder { get; set; }

        public bool AllowWrap { get; set; }

        public ElementResizeBehavior ResizeBehavior { get; set; }

        public ColumnAutoSortType AutoSortType { get; set; }

        public ColumnAutoSizeMode AutoSize { get; set; }

        public int MinimumWidth
        {
            get { return mMinimumWidth; }
            set
            {
                mMinimumWidth = value;
                if (mWidth < value)
                {
                    Width = value;
                }
            }
        }

        /// <summary>
        /// Never below MinimumWidth; a change raises the control's ColumnResized.
        /// </summary>
        public int Width
        {
            get { return mWidth; }
            set
            {
                int width = Math.Max(value, mMinimumWidth);
                if (width != mWidth)
                {
                    mWidth = width;
                    Grid?.Control?.OnColumnResized(this);
                }
            }
        }
    }

    public class GridCheckBoxColumn : GridColumn
    {
    }

    public class GridButtonColumn : GridColumn
    {
        public GridButtonColumn()
        {
        }

        public GridButtonColumn(string headerText) : base(headerText)
        {
        }
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        private readonly GridBase mGrid;

        internal GridColumnCollection(GridBase grid)
        {
            mGrid = grid;
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.Grid = mGrid;
            base.InsertItem(index, item);
        }
    }

    public class GridRow : GridElement
    {
        private bool mExpanded;

        public GridRow()
        {
            Cells = new GridCellCollection(this);
            NestedRows = new GridRowCollection(null, this);
        }

        public GridCellCollection Cells { get; }

        /// <summary>
        /// The child rows, shown indented under this row while it is expanded.
        /// </summary>
        public GridRowCollection NestedRows { get; }

        public object Tag { get; set; }

        public int Height { get; set; }

        public Font Font { get; set; }

        public bool Expanded
        {
            get { return mExpanded; }
            set
            {
                mExpanded = value;
                Grid?.Control?.Invalidate();
            }
        }

        internal GridRowCollection ParentCollection { get; set; }

        internal GridBase Grid
        {
            get { return ParentCollection?.Grid; }
        }
    }

    /// <summary>
    /// A row that shows a grid of its own.
    /// </summary>
    public class NestedGridRow : GridRow
    {
        public NestedGridRow()
        {
            NestedGrid = new InnerGrid(this);
        }

        public InnerGrid NestedGrid { get; }
    }

    public class GridRowCollection : Collection<GridRow>
    {
        private readonly GridBase mGrid;
        private readonly GridRow mParentRow;

        internal GridRowCollection(GridBase grid, GridRow parentRow)
        {
            mGrid = grid;
            mParentRow = parentRow;
        }

        internal GridBase Grid
        {
            get { return mGrid ?? mParentRow.Grid; }
        }

        /// <summary>
        /// A row added to a sorted grid goes to its place in the sort order, after its equals.
        /// </summary>
        protected override void InsertItem(int index, GridRow item)
        {
            item.ParentCollection = this;
            if (mGrid is PrimaryGrid primaryGrid && primaryGrid.IsSorted)
            {
                index = 0;
                while (index < Count && primaryGrid.Compare(this[index], item) <= 0)
                {
                    index++;
                }
            }
            base.InsertItem(index, item);
            Grid?.Control?.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            Grid?.Control?.Invalidate();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            Grid?.Control?.Invalidate();
        }

        internal void Sort(Comparison<GridRow> comparison)
        {
            List<GridRow> sorted = Items.OrderBy(row => row, Comparer<GridRow>.Create(comparison)).ToList();
            Items.Clear();
            sorted.ForEach(Items.Add);
        }
    }

    public class GridCellCollection : Collection<GridCell>
    {
        private readonly GridRow mRow;

        internal GridCellCollection(GridRow row)
        {
            mRow = row;
        }

        protected override void InsertItem(int index, GridCell item)
        {
            item.ParentRow = mRow;
            base.InsertItem(index, item);
        }
    }

    public class GridCell : GridElement
    {
        private string mText = string.Empty;

        public virtual string Text
        {
            get { return mText; }
            set
            {
                mText = value ?? string.Empty;
                Invalidate();
            }
        }

        public GridRow ParentRow { get; internal set; }

        /// <summary>
        /// Repaints the control that shows the cell, so that a changed cell is seen.
        /// </summary>
        protected void Invalidate()
        {
            ParentRow?.Grid?.Control?.Invalidate();
        }

        internal virtual void Paint(Graphics graphics, Rectangle bounds, Font font, Color foreColor)
        {
            TextRenderer.DrawText(graphics, Text, font, bounds, foreColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }

        internal virtual void OnClick()
        {
        }
    }

    public class GridCheckBoxCell : GridCell
    {
        private bool mValue;

        public GridCheckBoxCell()
        {
            Enabled = true;
        }

        public bool Value
        {
            get { return mValue; }
            set
            {
                mValue = value;
                Invalidate();
            }
        }

        public bool Enabled { get; set; }

        /// <summary>
        /// Raised when a click toggles the check box.
        /// </summary>
        public event EventHandler CheckedChanged;

        internal override void Paint(Graphics graphics, Rectangle bounds, Font font, Color foreColor)
        {
            Rectangle box = new Rectangle(bounds.X + (bounds.Width - 13) / 2, bounds.Y + (bounds.Height - 13) / 2, 13, 13);
            ControlPaint.DrawCheckBox(graphics, box,
                (Value ? ButtonState.Checked : ButtonState.Normal) | (Enabled ? ButtonState.Normal : ButtonState.Inactive));
        }

        internal override void OnClick()
        {
            if (Enabled)
            {
                Value = !Value;
                CheckedChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class GridButtonCell : GridCell
    {
        public GridButtonCell()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public event EventHandler Click;

        internal override void Paint(Graphics graphics, Rectangle bounds, Font font, Color foreColor)
        {
            Rectangle button = Rectangle.Inflate(bounds, -1, -1);
            ControlPaint.DrawButton(graphics, button, Enabled ? ButtonState.Normal : ButtonState.Inactive);
            TextRenderer.DrawText(graphics, Text, font, button, Enabled ? SystemColors.ControlText : SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        internal override void OnClick()
        {
            if (Enabled)
            {
                Click?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The columns and rows of the control itself or of a nested grid.
    /// </summary>
    public abstract class GridBase
    {
        protected GridBase()
        {
            Columns = new GridColumnCollection(this);
            Rows = new GridRowCollection(this, null);
        }

        public GridColumnCollection Columns { get; }

        public GridRowCollection Rows { get; }

        /// <summary>
        /// The column that shows the tree buttons.
        /// </summary>
        public GridColumn PrimaryColumn { get; set; }

        public bool ShowTreeButtons { get; set; }

        public bool ShowTreeLines { get; set; }

        public bool ShowRowHeaders { get; set; }

        public GridLinesDisplayType GridLines { get; set; }

        public RowHighlightType RowHighlightType { get; set; }

        public bool LiveResize { get; set; }

        public abstract bool IsNested { get; }

        /// <summary>
        /// The control that shows the grid, null while it is shown nowhere.
        /// </summary>
        internal abstract SandGrid Control { get; }
    }

    /// <summary>
    /// The top-level grid of the control; it keeps its rows in the sort order.
    /// </summary>
    public class PrimaryGrid : GridBase
    {
        private readonly SandGrid mControl;
        private GridColumn[] mSortColumns = new GridColumn[0];
        private ListSortDirection[] mSortDirections = new ListSortDirection[0];

        internal PrimaryGrid(SandGrid control)
        {
            mControl = control;
        }

        public override bool IsNested
        {
            get { return false; }
        }

        internal override SandGrid Control
        {
            get { return mControl; }
        }

        internal bool IsSorted
        {
            get { return mSortColumns.Length > 0; }
        }

        /// <summary>
        /// Orders the rows by the cell texts of the columns, the first column first.
        /// </summary>
        public void SetSort(GridColumn[] columns, ListSortDirection[] directions)
        {
            mSortColumns = columns;
            mSortDirections = directions;
            Rows.Sort(Compare);
            mControl.Invalidate();
        }

        internal int Compare(GridRow x, GridRow y)
        {
            for (int i = 0; i < mSortColumns.Length; i++)
            {
                int result = string.Compare(SandGrid.CellText(x, mSortColumns[i].Index), SandGrid.CellText(y, mSortColumns[i].Index),
                    StringComparison.CurrentCultureIgnoreCase);
                if (result != 0)
                {
                    return mSortDirections[i] == ListSortDirection.Descending ? -result : result;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// The grid of a NestedGridRow.
    /// </summary>
    public class InnerGrid : GridBase
    {
        private readonly NestedGridRow mOwnerRow;

        internal InnerGrid(NestedGridRow ownerRow)
        {
            mOwnerRow = ownerRow;
        }

        public override bool IsNested
        {
            get { return true; }
        }

        internal override SandGrid Control
        {
            get { return mOwnerRow.Grid?.Control; }
        }
    }

    /// <summary>
    /// The grid control. Its Columns and Rows are those of its PrimaryGrid.
    /// </summary>
    public class SandGrid : ScrollableControl
    {
        private const int Indent = 16;
        private const int TreeButtonWidth = 14;
        private const int ResizeBorder = 4;

        private readonly List<GridElement> mSelectedElements = new List<GridElement>();
        private GridColumn mGroupColumn;
        private GridColumn mResizingColumn;
        private GridCell mPendingSelection;
        private int mResizeStartX;
        private int mResizeStartWidth;

        public SandGrid()
        {
            PrimaryGrid = new PrimaryGrid(this);
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = SystemColors.Window;
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
        }

        #region properties

        public PrimaryGrid PrimaryGrid { get; }

        public GridColumnCollection Columns
        {
            get { return PrimaryGrid.Columns; }
        }

        public GridRowCollection Rows
        {
            get { return PrimaryGrid.Rows; }
        }

        public GridColumn PrimaryColumn
        {
            get { return PrimaryGrid.PrimaryColumn; }
            set { PrimaryGrid.PrimaryColumn = value; }
        }

        public bool ShowTreeButtons
        {
            get { return PrimaryGrid.ShowTreeButtons; }
            set { PrimaryGrid.ShowTreeButtons = value; }
        }

        public bool ShowTreeLines
        {
            get { return PrimaryGrid.ShowTreeLines; }
            set { PrimaryGrid.ShowTreeLines = value; }
        }

        public GridLinesDisplayType GridLines
        {
            get { return PrimaryGrid.GridLines; }
            set { PrimaryGrid.GridLines = value; }
        }

        /// <summary>
        /// Rows are shown under one heading per distinct text of this column; null shows no groups.
        /// </summary>
        public GridColumn GroupColumn
        {
            get { return mGroupColumn; }
            set
            {
                mGroupColumn = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The selected cells, in the order they were selected.
        /// </summary>
        public List<GridElement> SelectedElements
        {
            get { return mSelectedElements; }
        }

        public int IndentationSize { get; set; }

        public bool EnableBands { get; set; }

        public bool EnableSpanningHeader { get; set; }

        public bool LiveResize { get; set; }

        public int ImageTextSeparation { get; set; }

        public CellDragBehavior CellDragBehavior { get; set; }

        public RowDragBehavior RowDragBehavior { get; set; }

        public GroupHeadingClickBehavior GroupHeadingClickBehavior { get; set; }

        public RowHighlightType RowHighlightType { get; set; }

        public SelectionGranularity SelectionGranularity { get; set; }

        #endregion

        #region events

        public event GridColumnEventHandler ColumnResized;

        public event GridColumnEventHandler ColumnHeaderClick;

        public event SelectionChangedEventHandler SelectionChanged;

        internal void OnColumnResized(GridColumn column)
        {
            ColumnResized?.Invoke(this, new GridColumnEventArgs(column));
            Invalidate();
        }

        #endregion

        #region hit testing

        /// <summary>
        /// One line of the display: a header (Row and GroupText null), a group heading or a row.
        /// </summary>
        private class Line
        {
            public GridBase Grid;
            public GridRow Row;
            public string GroupText;
            public int X;
            public int Y;
            public int Height;
        }

        private class Hit
        {
            public Line Line;
            public GridColumn Column;
            public Rectangle Bounds;
            public GridElement Element;
        }

        /// <summary>
        /// Converts a client point into the grid's coordinates, which do not scroll.
        /// </summary>
        public Point PointToGrid(Point point)
        {
            return new Point(point.X - AutoScrollPosition.X, point.Y - AutoScrollPosition.Y);
        }

        /// <summary>
        /// The column (in a header), cell or row at a point in grid coordinates, or null.
        /// </summary>
        public GridElement GetElementAt(Point point)
        {
            return HitTest(point)?.Element;
        }

        internal static string CellText(GridRow row, int index)
        {
            return index >= 0 && index < row.Cells.Count ? row.Cells[index].Text : string.Empty;
        }

        private List<Line> LayoutLines()
        {
            List<Line> lines = new List<Line>();
            int y = 0;
            AddLine(lines, PrimaryGrid, null, null, 0, ref y);
            IEnumerable<GridRow> rows = Rows;
            if (mGroupColumn != null)
            {
                rows = Rows.GroupBy(row => CellText(row, mGroupColumn.Index)).SelectMany(group => group);
            }
            string groupText = null;
            foreach (GridRow row in rows)
            {
                if (mGroupColumn != null && CellText(row, mGroupColumn.Index) != groupText)
                {
                    groupText = CellText(row, mGroupColumn.Index);
                    AddLine(lines, PrimaryGrid, null, groupText, 0, ref y);
                }
                AddRow(lines, PrimaryGrid, row, 0, ref y);
            }

            Size size = new Size(Columns.Where(column => column.Visible).Sum(column => column.Width), y);
            if (AutoScrollMinSize != size)
            {
                AutoScrollMinSize = size;
            }
            return lines;
        }

        private void AddRow(List<Line> lines, GridBase grid, GridRow row, int x, ref int y)
        {
            if (row is NestedGridRow nestedGridRow)
            {
                AddLine(lines, nestedGridRow.NestedGrid, null, null, x, ref y);
                foreach (GridRow innerRow in nestedGridRow.NestedGrid.Rows)
                {
                    AddRow(lines, nestedGridRow.NestedGrid, innerRow, x, ref y);
                }
                return;
            }

            AddLine(lines, grid, row, null, x, ref y);
            if (row.Expanded)
            {
                foreach (GridRow nestedRow in row.NestedRows)
                {
                    AddRow(lines, grid, nestedRow, x + Indent, ref y);
                }
            }
        }

        private void AddLine(List<Line> lines, GridBase grid, GridRow row, string groupText, int x, ref int y)
        {
            int height = row != null && row.Height > 0 ? row.Height : Font.Height + 6;
            lines.Add(new Line { Grid = grid, Row = row, GroupText = groupText, X = x, Y = y, Height = height });
            y += height;
        }

        private Hit HitTest(Point point)
        {
            foreach (Line line in LayoutLines())
            {
                if (point.Y < line.Y || point.Y >= line.Y + line.Height || line.GroupText != null)
                {
                    continue;
                }
                int x = line.X;
                foreach (GridColumn column in line.Grid.Columns.Where(column => column.Visible))
                {
                    if (point.X >= x && point.X < x + column.Width)
                    {
                        GridElement element = column;
                        if (line.Row != null)
                        {
                            element = column.Index < line.Row.Cells.Count ? line.Row.Cells[column.Index] : (GridElement)line.Row;
                        }
                        return new Hit { Line = line, Column = column, Bounds = new Rectangle(x, line.Y, column.Width, line.Height), Element = element };
                    }
                    x += column.Width;
                }
                return line.Row == null ? null : new Hit { Line = line, Element = line.Row };
            }
            return null;
        }

        private static bool HasTreeButton(Line line, GridColumn column)
        {
            return line.Row != null && column == line.Grid.PrimaryColumn && line.Grid.ShowTreeButtons && line.Row.NestedRows.Count > 0;
        }

        #endregion

        #region mouse

        protected override void OnMouseDown(MouseEventArgs e)
        {
            mPendingSelection = null;
            Focus();
            Point point = PointToGrid(e.Location);
            Hit hit = HitTest(point);
            if (hit != null && e.Button == MouseButtons.Left)
            {
                if (hit.Element is GridColumn column)
                {
                    if (point.X >= hit.Bounds.Right - ResizeBorder && column.ResizeBehavior != ElementResizeBehavior.None)
                    {
                        mResizingColumn = column;
                        mResizeStartX = point.X;
                        mResizeStartWidth = column.Width;
                    }
                    else if (column.Clickable)
                    {
                        ColumnHeaderClick?.Invoke(this, new GridColumnEventArgs(column));
                    }
                }
                else if (HasTreeButton(hit.Line, hit.Column) && point.X < hit.Bounds.X + TreeButtonWidth)
                {
                    hit.Line.Row.Expanded = !hit.Line.Row.Expanded;
                }
                else if (hit.Element is GridCell cell)
                {
                    // A press on a selected cell keeps the selection for a drag; the release
                    // selects the cell alone.
                    if (ModifierKeys != Keys.Control && mSelectedElements.Contains(cell))
                    {
                        mPendingSelection = cell;
                    }
                    else
                    {
                        Select(cell, ModifierKeys == Keys.Control);
                    }
                    cell.OnClick();
                }
            }
            else if (hit != null && e.Button == MouseButtons.Right && hit.Element is GridCell cell && !mSelectedElements.Contains(cell))
            {
                Select(cell, false);
            }
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point point = PointToGrid(e.Location);
            if (mResizingColumn != null)
            {
                mResizingColumn.Width = mResizeStartWidth + point.X - mResizeStartX;
            }
            else
            {
                Hit hit = HitTest(point);
                bool onBorder = hit != null && hit.Element is GridColumn column && column.ResizeBehavior != ElementResizeBehavior.None
                    && point.X >= hit.Bounds.Right - ResizeBorder;
                Cursor = onBorder ? Cursors.VSplit : Cursors.Default;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (mPendingSelection != null)
            {
                Select(mPendingSelection, false);
                mPendingSelection = null;
            }
            mResizingColumn = null;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Selects the cell alone, or with toggle adds it to the selection or takes it out.
        /// </summary>
        private void Select(GridCell cell, bool toggle)
        {
            if (!toggle)
            {
                mSelectedElements.Clear();
                mSelectedElements.Add(cell);
            }
            else if (!mSelectedElements.Remove(cell))
            {
                mSelectedElements.Add(cell);
            }
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
        }

        #endregion

        #region painting

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;
            graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            foreach (Line line in LayoutLines())
            {
                if (line.GroupText != null)
                {
                    Rectangle heading = new Rectangle(0, line.Y, Math.Max(ClientSize.Width, AutoScrollMinSize.Width), line.Height);
                    graphics.FillRectangle(SystemBrushes.ControlLight, heading);
                    using (Font bold = new Font(Font, FontStyle.Bold))
                    {
                        TextRenderer.DrawText(graphics, mGroupColumn.HeaderText + ": " + line.GroupText, bold, heading, SystemColors.ControlText,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
                    }
                    continue;
                }

                int x = line.X;
                foreach (GridColumn column in line.Grid.Columns.Where(column => column.Visible))
                {
                    Rectangle bounds = new Rectangle(x, line.Y, column.Width, line.Height);
                    if (line.Row == null)
                    {
                        ControlPaint.DrawButton(graphics, bounds, ButtonState.Normal);
                        TextRenderer.DrawText(graphics, column.HeaderText, Font, bounds, SystemColors.ControlText,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
                    }
                    else
                    {
                        PaintCell(graphics, line, column, bounds);
                    }
                    x += column.Width;
                }
            }
        }

        private void PaintCell(Graphics graphics, Line line, GridColumn column, Rectangle bounds)
        {
            GridCell cell = column.Index < line.Row.Cells.Count ? line.Row.Cells[column.Index] : null;
            Color foreColor = SystemColors.WindowText;
            if (cell != null && mSelectedElements.Contains(cell))
            {
                graphics.FillRectangle(SystemBrushes.Highlight, bounds);
                foreColor = SystemColors.HighlightText;
            }
            if (line.Grid.GridLines != GridLinesDisplayType.None)
            {
                graphics.DrawLine(SystemPens.ControlLight, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
            }
            if (HasTreeButton(line, column))
            {
                Rectangle button = new Rectangle(bounds.X + 2, bounds.Y + (bounds.Height - 9) / 2, 8, 8);
                graphics.DrawRectangle(SystemPens.GrayText, button);
                graphics.DrawLine(SystemPens.WindowText, button.X + 2, button.Y + 4, button.Right - 2, button.Y + 4);
                if (!line.Row.Expanded)
                {
                    graphics.DrawLine(SystemPens.WindowText, button.X + 4, button.Y + 2, button.X + 4, button.Bottom - 2);
                }
                bounds = new Rectangle(bounds.X + TreeButtonWidth, bounds.Y, bounds.Width - TreeButtonWidth, bounds.Height);
            }
            cell?.Paint(graphics, bounds, line.Row.Font ?? Font, foreColor);
        }

        #endregion
    }
}
