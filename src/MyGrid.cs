/*
 * A grid that routes painting through Invoke and filters keys. Tab and Shift+Tab hand focus to the
 * main window's current view, and clipboard shortcuts never reach the base grid.
 */
using System.Windows.Forms;
using Divelements.SandGrid;

namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    class MyGrid : Vector.CANalyzer.ExtendedSandGrid.ExtendedSandGrid
    {
        public delegate void myOnPaintDelegate(PaintEventArgs e);
        myOnPaintDelegate myOnPaint;

        public MyGrid()
            :base()
        {
            myOnPaint = new myOnPaintDelegate(DoPaint);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Invoke runs DoPaint on the thread that owns the control's handle, and DoPaint calls
            // the base painting.
            this.Invoke(myOnPaint, new object[] { e });
        }

        private void DoPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Core.Instance.MainWindow != null)
            {
                // tab key
                if (e.KeyCode == Keys.Tab && (e.Modifiers == 0 || e.Modifiers == Keys.Shift))
                {
                    // Only plain Tab or Shift+Tab. With no main window, Tab falls through to the
                    // checks below.
                    Core.Instance.MainWindow.SetFocusToCurrentView();
                    return;
                }
            }

            // cut/copy/paste shortcuts are ignored
            // cut: [Ctrl+x], [Shift+Del]
            // copy: [Ctrl+c], [Ctrl+Ins]
            // paste: [Ctrl+v], [Shift+Ins]
            if ((e.KeyCode == Keys.X || e.KeyCode == Keys.C || e.KeyCode == Keys.V || e.KeyCode == Keys.Insert || e.KeyCode == Keys.Delete) && 
                (e.Modifiers == Keys.Control || e.Modifiers == Keys.Shift))
            {
                // Any of X, C, V, Insert or Delete pressed with Ctrl alone or Shift alone is
                // dropped, so combinations such as Shift+C are ignored too.
                return;
            }
            else
            {
                base.OnKeyDown(e);
            }
            
        }

    }
}
