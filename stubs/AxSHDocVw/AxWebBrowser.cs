// Stand-in for Internet Explorer's WebBrowser ActiveX control (AxSHDocVw.AxWebBrowser), a renderer
// and COM, neither of which is here. It renders no page: it keeps the last URL it was sent to as its
// Text and paints it, raises DocumentComplete after each navigation, and hands a right click to the
// registered IDocHostUIHandler's ShowContextMenu.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using mshtminterop;

namespace AxSHDocVw
{
    public class DWebBrowserEvents2_DocumentCompleteEvent : EventArgs { }

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);

    public class AxWebBrowser : Control, ISupportInitialize, ICustomDoc
    {
        private IDocHostUIHandler uiHandler;

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

        public AxHost.State OcxState { get; set; }

        public object Document
        {
            get { return this; }
        }

        public void BeginInit() { }

        public void EndInit() { }

        public void SetUIHandler(IDocHostUIHandler pUIHandler)
        {
            uiHandler = pUIHandler;
        }

        public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Text = URL;
            Invalidate();
            if (DocumentComplete != null)
                DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent());
        }

        public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
        {
            Navigate((string)URL, ref Flags, ref TargetFrameName, ref PostData, ref Headers);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
            e.Graphics.DrawString(Text, Font, Brushes.Black, new RectangleF(4, 4, Width - 8, Height - 8));
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if ((e.Button != MouseButtons.Right) || (uiHandler == null))
                return;
            Point screen = PointToScreen(e.Location);
            tagPOINT pt = new tagPOINT();
            pt.x = screen.X;
            pt.y = screen.Y;
            try
            {
                uiHandler.ShowContextMenu(0, ref pt, null, null);
            }
            catch (COMException)
            {
                // S_OK: the host showed its own menu. The stand-in has no default menu to show.
            }
        }
    }
}
