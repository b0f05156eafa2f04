/*
 * A notification window that grows and shrinks at the bottom right of the primary screen's working
 * area, driven by one WinForms timer through three stages. Show stores the texts and times, places
 * a window one step high and starts ticks every 10 ms. Each Appearing tick adds step pixels until
 * the full image height is reached. A single long tick then covers the stay. Hiding ticks remove
 * step pixels until the height is 1, and then the timer stops and the window hides. The bottom
 * edge stays fixed while the top moves, and the background image loaded in the constructor sets
 * the window's size.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AgentFacade
{
    /// <summary>
    /// The toast: a small borderless, topmost window that rises from the bottom right of the working
    /// area, stays, then sinks away. A click on it raises ContentClick.
    /// </summary>
    public class TaskbarNotifier : Form
    {
        /// <summary>
        /// The tick length in ms while the window grows or shrinks; StepFor scales the pixel step
        /// to it.
        /// </summary>
        private const int STEP_MSECS = 10;
        private enum Stage { Appearing, Staying, Hiding }

        public event EventHandler ContentClick;

        /// <summary>
        /// Loaded once from the images folder beside the program. Its size sets the window's width
        /// and full height, and the Bitmap constructor throws if the file is missing.
        /// </summary>
        private Bitmap background;
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer ();
        private Stage stage;
        private string title = "";
        private string content = "";
        private int timeToStay;
        private int timeToHide;
        /// <summary>
        /// Pixels added or removed per tick. Show sets it for appearing, and it is recomputed for
        /// hiding when the stay ends.
        /// </summary>
        private int step;

        public TaskbarNotifier ()
        {
            background = new Bitmap (Path.Combine (Application.StartupPath, Path.Combine ("images", "toast.png")));
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            this.Size = background.Size;
            timer.Tick += new EventHandler (timer_Tick);
        }

        /// <summary>
        /// Appears over timeToShow ms, stays timeToStay ms and leaves over timeToHide ms; plays
        /// images\ZalsaLin.wav when playSound is set.
        /// </summary>
        public void Show (string title, string content, int timeToShow, int timeToStay, int timeToHide, bool playSound)
        {
            this.title = title;
            this.content = content;
            this.timeToStay = timeToStay;
            this.timeToHide = timeToHide;
            // Example: a 100-pixel-high image with timeToShow 500 gives 100 * 10 / 500 = 2 pixels
            // per tick, so about 50 ticks, or 500 ms.
            step = StepFor (timeToShow);
            stage = Stage.Appearing;
            // The window is sized before it is shown, so it first appears one step high at the
            // bottom rather than at full size.
            SetHeight (step);
            // This call takes no arguments, so it is Form.Show, not the six-argument overload
            // above.
            Show ();
            timer.Interval = STEP_MSECS;
            timer.Start ();

            if (playSound)
                AgentWindow.PlaySound (Path.Combine (Application.StartupPath, Path.Combine ("images", "ZalsaLin.wav")), IntPtr.Zero, 0x00020001);
        }

        // The height change of one timer step, so that the whole height takes the given time.
        private int StepFor (int msecs)
        {
            // Integer division rounds down, and both Max calls keep the divisor and the result at
            // least 1. Example: a 100-pixel image over 2000 ms gives 1000 / 2000 = 0, which is
            // raised to 1, so the change takes 100 ticks.
            return Math.Max (1, background.Height * STEP_MSECS / Math.Max (1, msecs));
        }

        private void SetHeight (int height)
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // The height is clamped to 1 through the image height, so a last step cannot overshoot
            // the full size or reach zero.
            height = Math.Max (1, Math.Min (height, background.Height));
            // The window is aligned to the working area's right and bottom, so its bottom edge
            // stays put while its top moves with each height change.
            SetBounds (area.Right - background.Width, area.Bottom - height, background.Width, height);
        }

        private void timer_Tick (object sender, EventArgs e)
        {
            if (stage == Stage.Appearing)
            {
                SetHeight (Height + step);
                // SetHeight clamps the height, so the full height is reached exactly even when
                // step does not divide it.
                if (Height >= background.Height)
                {
                    stage = Stage.Staying;
                    // The whole stay is one tick, and the next tick only switches to Hiding. A
                    // stay of 0 becomes 1 ms because a timer interval must be positive.
                    timer.Interval = Math.Max (1, timeToStay);
                }
            }
            else if (stage == Stage.Staying)
            {
                stage = Stage.Hiding;
                step = StepFor (timeToHide);
                timer.Interval = STEP_MSECS;
            }
            else
            {
                SetHeight (Height - step);
                // SetHeight never goes below 1, so the end of hiding is tested as <= 1, not 0.
                if (Height <= 1)
                {
                    timer.Stop ();
                    Hide ();
                }
            }
        }

        protected override void OnPaint (PaintEventArgs e)
        {
            e.Graphics.DrawImage (background, 0, 0, background.Width, background.Height);
            // The title is drawn bold at the top left. The content wraps inside a rectangle inset
            // 8 pixels from each side, starting below the title.
            e.Graphics.DrawString (title, new Font (Font, FontStyle.Bold), Brushes.Black, 8, 8);
            e.Graphics.DrawString (content, Font, Brushes.Black, new RectangleF (8, 28, background.Width - 16, background.Height - 36));
        }

        protected override void OnClick (EventArgs e)
        {
            // ContentClick is raised after base.OnClick, so ordinary Click handlers run first;
            // with no handler attached nothing more happens.
            base.OnClick (e);
            if (ContentClick != null)
                ContentClick (this, e);
        }
    }
}
