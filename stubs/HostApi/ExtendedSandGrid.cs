// Stand-in for the maker's wrapper of the grid control: the control, a text cell with an image,
// a text column, the renderer and the mouse edit mode, with only the members that the monitor
// uses.
using System.Drawing;
using System.Windows.Forms;
using Divelements.SandGrid;

namespace Vector.CANalyzer.ExtendedSandGrid
{
    public enum ExtendedMouseEditMode
    {
        Single
    }

    /// <summary>
    /// Draws the grid; the stand-in grid paints itself, so this only names the choice.
    /// </summary>
    public class GridExtendedRenderer
    {
    }

    public class ExtendedSandGrid : SandGrid
    {
        public ExtendedMouseEditMode ExtendedMouseEditMode { get; set; }

        public GridExtendedRenderer Renderer { get; set; }
    }

    public class GridExtendedColumn : GridColumn
    {
        public GridExtendedColumn()
        {
        }

        public GridExtendedColumn(string headerText) : base(headerText)
        {
        }
    }

    /// <summary>
    /// A text cell that can show an image before its text.
    /// </summary>
    public class GridExtendedCell : GridCell
    {
        private Image mImage;

        public GridExtendedCell()
        {
        }

        public GridExtendedCell(string text)
        {
            Text = text;
        }

        public Image Image
        {
            get { return mImage; }
            set
            {
                mImage = value;
                Invalidate();
            }
        }

        internal override void Paint(Graphics graphics, Rectangle bounds, Font font, Color foreColor)
        {
            if (Image != null)
            {
                graphics.DrawImage(Image, bounds.X + 2, bounds.Y + (bounds.Height - Image.Height) / 2, Image.Width, Image.Height);
                bounds = new Rectangle(bounds.X + Image.Width + 4, bounds.Y, bounds.Width - Image.Width - 4, bounds.Height);
            }
            base.Paint(graphics, bounds, font, foreColor);
        }
    }
}
