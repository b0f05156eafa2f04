/*
 * Hosts a borderless, bitmap-shaped window that starts hidden in the system tray and shows two
 * embedded browser panes filled by the agent component. The main pane steps through service items,
 * and the lower pane rotates sponsored items, each for its own duration. Timers drive the
 * background work: a one-shot startup check, a per-minute connection check that sets the tray
 * icon, and a content check that runs only while the window is hidden and starts the tray icon
 * flashing when new data arrives. Opening the window asks the agent to load its service, and the
 * agent's ready event comes back on a worker thread and is marshalled to the form thread before
 * either pane navigates. Skin buttons are built from SkinDetails and call methods on this form by
 * reflection, and the form also serves as each loaded document's UI handler to replace the
 * browser's context menu and frame styling.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using mshtminterop;

namespace AgentFacade
{
    /// <summary>
    /// Registered with every document the panes load so the browser asks this form about menus,
    /// keys and frame styling. Closing the form ends the application through window_Disposed, while
    /// minimizing it only hides it into the tray.
    /// </summary>
    public class AgentWindow : Form, IDocHostUIHandler
    {
        private const int SW_NORMAL = 1;
        private const int SW_RESTORE = 9;
        /// <summary>
        /// Used as the connection-check period and as the fallback content-check period when the
        /// agent gives no next check time.
        /// </summary>
        private const int MSECS_PER_MIN = 60000;
        /// <summary>
        /// Both HRESULTs are returned to the browser by throwing a COMException carrying them,
        /// because the interop interface methods return void.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        /// <summary>
        /// OR-ed into the host info in GetHostInfo so the documents render as dialogs with no 3D
        /// border and no scroll bars.
        /// </summary>
        private const uint DOCHOSTUIFLAG_DIALOG = 0x1;
        private const uint DOCHOSTUIFLAG_NO3DBORDER = 0x4;
        private const uint DOCHOSTUIFLAG_SCROLL_NO = 0x8;

        /// <summary>
        /// Called only from agent_ChangeContent, when new data arrives with sound enabled but the
        /// toast disabled.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern bool PlaySound(
            string filename, // sound file name
            IntPtr hmodule, // Handle can be set null
            int dword      //  SND_FILENAME,SND_SYNC Bitwise
            );
        /// <summary>
        /// FindWindow, GetWindowPlacement, SetWindowPlacement and SetForegroundWindow together
        /// restore and raise the already visible window from the tray handlers.
        /// </summary>
        [DllImport("User32")]
        static extern IntPtr FindWindow(string className, string windowName);
        [DllImport("User32")]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("User32")]
        static extern bool SetWindowPlacement(IntPtr hWnd, [In]ref WINDOWPLACEMENT lpwndpl);
        [DllImport("User32")]
        static extern bool GetWindowPlacement(IntPtr hWnd, [In]ref WINDOWPLACEMENT lpwndpl);
        /// <summary>
        /// The timers and the toast are static, so they are shared by the type and exist before any
        /// constructor runs.
        /// </summary>
        private static TaskbarNotifier tn = new TaskbarNotifier();
        private static System.Windows.Forms.Timer contentChecker = new System.Windows.Forms.Timer();
        private static System.Windows.Forms.Timer iconChanger = new System.Windows.Forms.Timer();
        /// <summary>
        /// A System.Timers timer whose Elapsed handler is marshalled to the form thread through
        /// SynchronizingObject, which the constructor sets. It drives the lower pane's rotation.
        /// </summary>
        private static System.Timers.Timer contentChanger = new System.Timers.Timer();
        private static System.Windows.Forms.Timer connectionTimer = new System.Windows.Forms.Timer();
        private static System.Windows.Forms.Timer startupTimer = new System.Windows.Forms.Timer();
        private System.Windows.Forms.Timer contentChanger2;
        private System.Windows.Forms.NotifyIcon sysTray;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set by a press on the form and cleared on release. While it is set, MouseMove drags the
        /// window.
        /// </summary>
        private bool mouseDown;
        /// <summary>
        /// Index into agent.serviceContent of the item the main pane last showed; next and previous
        /// step from it.
        /// </summary>
        private static int currentMainContent = 0;
        /// <summary>
        /// Index into agent.adContent of the sponsored item the lower pane shows.
        /// </summary>
        private static int currentLowerContent = 0;
        /// <summary>
        /// Guards MouseMove against running again while SetDesktopLocation is moving the window.
        /// </summary>
        private bool processingEvent;
        /// <summary>
        /// True after Minimize(), so the Resize handler leaves the window minimized on the taskbar
        /// instead of hiding it. hideToSysTray clears it.
        /// </summary>
        private bool minimize;
        /// <summary>
        /// Set when a content check reports new data. iconChanger flashes the tray icon only while
        /// this is set.
        /// </summary>
        private bool isContentUpdated;
        /// <summary>
        /// Records a left press on the tray icon so MouseUp acts only on a completed left click.
        /// </summary>
        private bool sysTrayDown;
        /// <summary>
        /// Either 0 or 1, selecting the current entry of iconNames.
        /// </summary>
        private static int currentSysTrayIndex = 0;
        private System.Windows.Forms.ContextMenu cmMain;
        private ArrayList iconNames;
        private FirstRun fr;
        private AgentTranslation.AgentComponent agent;
        public SkinDetails sd;
        private AxSHDocVw.AxWebBrowser axWebLower;
        private AxSHDocVw.AxWebBrowser axWebMain;
        protected Bitmap BackgroundBitmap;
        /// <summary>
        /// Client coordinates of the press that started a drag.
        /// </summary>
        private static Point mousePoint = new Point();
        private static Point currPoint = new Point();

        /// <summary>
        /// Matches the Win32 POINT layout, so it can sit inside WINDOWPLACEMENT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct POINTAPI
        {
	        public int x;
	        public int y;
        }

        /// <summary>
        /// Matches the Win32 RECT layout used for the normal window position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct RECT
        {
	        public int left;
	        public int top;
	        public int right;
	        public int bottom;
        }

        /// <summary>
        /// Matches the Win32 WINDOWPLACEMENT layout. length must hold the struct's size before
        /// GetWindowPlacement is called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WINDOWPLACEMENT
        {
	        public int length;
	        public int flags;
	        public int showCmd;
	        public POINTAPI ptMinPosition;
	        public POINTAPI ptMaxPosition;
	        public RECT rcNormalPosition;
        }

        public AgentWindow()
        {
            InitializeComponent();
            // The skin is laid out in the background bitmap's pixels, so no font scaling on load.
            this.AutoScaleMode = AutoScaleMode.None;
            // The size and shape come from the background before anything can paint.
            SetBackgroundBitmap(Path.Combine(Application.StartupPath, Path.Combine("images", "background.png")), this.TransparencyKey);

            // Until the user completes first run, the agent has no program ID.
            agent = new AgentTranslation.AgentComponent();
            if (agent.ProgramID == "")
            {
                // FirstRun stores the program ID it gets; a new agent reads it back.
                FirstRun();
                agent = new AgentTranslation.AgentComponent();
            }
            // The agent's events are set up before this form subscribes to them.
            agent.initEvents();
            agent.ChangeContent += new AgentTranslation.DoAgentItem(agent_ChangeContent);
            // Wired through the worker-thread wrapper rather than directly, because the form's
            // controls may only be touched on their own thread.
            agent.ContentDisplayReady += new AgentTranslation.ContentReady(agent_ContentDisplayReadyOnWorker);
            tn.ContentClick += new EventHandler(tn_ContentClick);

            // One-shot: its handler stops it after the first tick.
            startupTimer.Interval = 1000;
            startupTimer.Tick += new EventHandler(startupTimer_Tick);
            connectionTimer.Interval = MSECS_PER_MIN;
            connectionTimer.Tick += new EventHandler(connectionTimer_Tick);
            contentChecker.Interval = MSECS_PER_MIN;
            contentChecker.Tick += new EventHandler(contentChecker_Tick);
            // Every 500 ms the tray icon alternates between the two entries of iconNames.
            iconChanger.Interval = 500;
            iconChanger.Tick += new EventHandler(iconChanger_Tick);
            contentChanger.SynchronizingObject = this;
            contentChanger.Elapsed += new System.Timers.ElapsedEventHandler(contentChanger_Elapsed);
            // The order matters: index 0 is the plain icon and index 1 the new-content icon, and
            // iconChanger flips between them with Math.Abs(i - 1).
            iconNames = new ArrayList(new string[] { "chest.ico", "chest_new.ico" });

            sysTray.Icon = new Icon(Application.StartupPath + "\\images\\chest.ico");
            sysTray.MouseDown += new MouseEventHandler(sysTray_MouseDown);
            sysTray.MouseUp += new MouseEventHandler(sysTray_MouseUp);
            sysTray.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem("Open", new EventHandler(miOpen_Click)),
                new MenuItem("Options", new EventHandler(miOptions_Click)),
                new MenuItem("About", new EventHandler(miAbout_Click)),
                new MenuItem("Exit", new EventHandler(miExit_Click)) });
            // Shown by ShowContextMenu in place of the browser's own menu when a pane is
            // right-clicked.
            cmMain = new ContextMenu(new MenuItem[] {
                new MenuItem("Home", new EventHandler(miMainHome_Click)),
                new MenuItem("Refresh", new EventHandler(miMainRefresh_Click)),
                new MenuItem("Close", new EventHandler(miMainClose_Click)),
                new MenuItem("Options", new EventHandler(miMainOptions_Click)),
                new MenuItem("About", new EventHandler(miMainAbout_Click)),
                new MenuItem("Exit", new EventHandler(miMainExit_Click)) });

            // Skin buttons are added after the designer's browser controls.
            processSkinDetails();
            // Each completed document has to be given the UI handler again, because the handler
            // belongs to the document and not to the browser control.
            axWebMain.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(axWeb_DocumentComplete);
            axWebLower.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(axWeb_DocumentComplete);

            // The handle exists before the window first shows, so that loadService's callback can
            // always be handed to this thread. The program starts in the tray.
            CreateHandle();
            hideToSysTray();
            startupTimer.Start();
            connectionTimer.Start();
        }

        [STAThread]
        static void Main()
        {
            // The service calls wait on this thread for replies that Mono's HTTP client posts to the
            // thread's synchronization context: a Windows Forms one would never deliver them.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            // The window starts hidden, so the loop runs without a main form and ends when the
            // window is closed (Exit) or on Application.Exit.
            AgentWindow window = new AgentWindow();
            // With no main form passed to Application.Run, disposing this window is what ends the
            // message loop.
            window.Disposed += new EventHandler(window_Disposed);
            Application.Run();
        }

        private static void window_Disposed(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Casts the newly loaded document to ICustomDoc and makes this form its UI handler, so
        /// context-menu, key and host-info calls come here.
        /// </summary>
        private void axWeb_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
        {
            ((ICustomDoc)((AxSHDocVw.AxWebBrowser)sender).Document).SetUIHandler(this);
        }

        private void agent_ContentDisplayReadyOnWorker()
        {
            // loadService's callback raises ContentDisplayReady on a worker thread.
            BeginInvoke(new MethodInvoker(agent_ContentDisplayReady));
        }

        /// <summary>
        /// Disposing the NotifyIcon removes its icon from the tray along with the rest of the
        /// container's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                sysTray.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout comes from the form designer: both panes sit at fixed pixel positions. Fuchsia is
        /// the TransparencyKey that the constructor then passes to SetBackgroundBitmap as the
        /// colour to cut away, so this method must run first.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AgentWindow));
            this.sysTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.axWebLower = new AxSHDocVw.AxWebBrowser();
            this.axWebMain = new AxSHDocVw.AxWebBrowser();
            this.contentChanger2 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.axWebLower)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axWebMain)).BeginInit();
            this.SuspendLayout();
            // 
            // sysTray
            // 
            this.sysTray.Text = "ZalsaLin";
            this.sysTray.Visible = true;
            this.sysTray.DoubleClick += new System.EventHandler(this.sysTray_DblClick);
            // 
            // axWebLower
            // 
            this.axWebLower.Enabled = true;
            this.axWebLower.Location = new System.Drawing.Point(200, 8);
            this.axWebLower.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebLower.OcxState")));
            this.axWebLower.Size = new System.Drawing.Size(300, 150);
            this.axWebLower.TabIndex = 0;
            // 
            // axWebMain
            // 
            this.axWebMain.Enabled = true;
            this.axWebMain.Location = new System.Drawing.Point(200, 248);
            this.axWebMain.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axWebMain.OcxState")));
            this.axWebMain.Size = new System.Drawing.Size(300, 150);
            this.axWebMain.TabIndex = 1;
            // 
            // contentChanger2
            // 
            this.contentChanger2.Interval = 30000;
            // 
            // AgentWindow
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(611, 440);
            this.ControlBox = false;
            this.Controls.Add(this.axWebMain);
            this.Controls.Add(this.axWebLower);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AgentWindow";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "ZalsaLin";
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.Resize += new System.EventHandler(this.AgentWindow_Resize);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AgentWindow_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AgentWindow_MouseUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.AgentWindow_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.axWebLower)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axWebMain)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A hidden window counts as minimized, as on Windows, where it is only ever hidden while
        /// minimized. Mono reads a window's state back from X once it has been shown, and X keeps
        /// none for a hidden window.
        /// </summary>
        public new FormWindowState WindowState
        {
            get { return Visible ? base.WindowState : FormWindowState.Minimized; }
            set { base.WindowState = value; }
        }

        /// <summary>
        /// A double-click on the tray icon opens the window with freshly loaded content.
        /// </summary>
        private void sysTray_DblClick(object sender, System.EventArgs e)
        {
            StartUpBrowser();
        }

        /// <summary>
        /// A user minimize hides the window into the tray. After Minimize() sets the flag, the
        /// window stays minimized on the taskbar instead.
        /// </summary>
        private void AgentWindow_Resize(object sender, System.EventArgs e)
        {
            if ((System.Windows.Forms.FormWindowState.Minimized == this.WindowState) && (minimize == false)) 
                this.Hide (); 
        }

        /// <summary>
        /// Stops the rotation, starts the background content checks, and puts both panes back on
        /// the local intro page. The flag is cleared before the state change so the Resize handler
        /// hides the window.
        /// </summary>
        public void hideToSysTray ()
        {
            contentChanger.Stop();
            contentChecker.Start ();
            // Navigate2 takes its optional arguments by ref, so they need object locals.
            object s = null;
            object headers = 2;
            object URL = Application.StartupPath + "\\images\\intro.htm";
            axWebMain.Navigate2(ref URL, ref headers, ref s, ref s, ref s);
            axWebLower.Navigate2(ref URL, ref headers, ref s, ref s, ref s);
            minimize = false ;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;  
            this.Hide (); 
        }

        /// <summary>
        /// Minimizes without hiding, because the flag makes the Resize handler skip Hide.
        /// </summary>
        public void Minimize ()
        {
            minimize = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized; 
        }

        private void ani_showAgentWindow ()
        {
            StartUpBrowser();
        }

        /// <summary>
        /// Builds the region one row at a time out of runs of non-transparent pixels. Example: for
        /// a row reading T A A T A (T transparent), x=1 starts a run and the inner loop stops at
        /// x=3, adding a rect at x 1, width 2. The for loop then skips the transparent pixel at
        /// x=4... rather, it moves to x=4, which adds a rect at x 4, width 1.
        /// </summary>
        protected Region BitmapToRegion(Bitmap bitmap, Color transparencyColor)
        // this function converts a bitmap to a region for the given transparency color 
        { 
            if (bitmap == null)
               throw new ArgumentNullException("Bitmap", "Bitmap cannot be null!"); 

            int Height = bitmap.Height; 
            int Width = bitmap.Width; 

            // Each run becomes a one-pixel-high rectangle in this path, and the region is the
            // union of all of them.
            GraphicsPath path = new GraphicsPath(); 

            for (int y = 0; y < Height; y++) 
            { 
               for (int x = 0; x < Width; x++) 
               { 
                  // Compared by ARGB value: Color equality also compares known-colour identity,
                  // which a pixel read from a bitmap never has.
                  if (bitmap.GetPixel(x, y).ToArgb() != transparencyColor.ToArgb()) 
                  { 
                     // Set the start of the non-transparent portion 
                     int x0 = x; 
                     // Determine the end of the non-transparent portion 
                     while (x < Width && bitmap.GetPixel(x, y).ToArgb() != transparencyColor.ToArgb()) x++; 
                     // Add the non-transparent portion 
                     path.AddRectangle(new Rectangle(x0, y, x - x0, 1)); 
                  } 
               } 
            } 

            Region region = new Region(path); 
            path.Dispose(); 
            return region; 
        } 

        /// <summary>
        /// Sizes the form to the bitmap so the region's coordinates line up with the form. This
        /// works because the form has no border, so its window and client areas coincide.
        /// </summary>
        public void SetBackgroundBitmap(string strFilename, Color transparencyColor)
        // this function sets a new background bitmap and a new window region
        {
            BackgroundBitmap = new Bitmap(strFilename);
            this.Width = BackgroundBitmap.Width;
            this.Height = BackgroundBitmap.Height;
            this.Region = BitmapToRegion(BackgroundBitmap, transparencyColor);
        }

        /// <summary>
        /// Draws the background bitmap at the origin through a temporary bitmap. The base method is
        /// not called, so the form's default background colour is never painted under it.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pea)
        {
            Graphics gr = pea.Graphics;
            gr.PageUnit = GraphicsUnit.Pixel;
            Graphics grTemp;
            Bitmap bmTemp = new Bitmap(BackgroundBitmap.Width, BackgroundBitmap.Height);
            grTemp = Graphics.FromImage(bmTemp);
            if (BackgroundBitmap != null)
            {
                grTemp.DrawImage(BackgroundBitmap, 0, 0, BackgroundBitmap.Width, BackgroundBitmap.Height);
            }
            gr.DrawImage(bmTemp, 0, 0);
            grTemp.Dispose();
            bmTemp.Dispose();
        }

        /// <summary>
        /// Clicking the toast opens the window the same way the tray icon does.
        /// </summary>
        private void tn_ContentClick(object sender, EventArgs e)
        {
            this.StartUpBrowser();
        }

        /// <summary>
        /// ProcessSkin has to run before skinControls is read. Each entry becomes a PictureBox
        /// named after it, and that name is the key every button handler uses to find the entry
        /// again.
        /// </summary>
        private void processSkinDetails ()
        {
            sd = new SkinDetails ();
            sd.ProcessSkin();
            
            foreach (SkinControl control in sd.skinControls)
            {
                this.Controls.Add(CreatePicBox (control.left, control.top, control.width, control.height, control.name, control.imageNormal, control.imageOver, control.imageDown, control.objectName, control.objectAction, control.imagePath, control.mouseOverText));
            }
        }

        /// <summary>
        /// Starts the button on its normal image. Image.FromFile throws when the file is missing,
        /// and that exception leaves the constructor.
        /// </summary>
        private PictureBox CreatePicBox (int left, int top, 
                                        int width, int height, 
                                        string name, string normalImage, string overImage, string downImage, 
                                        string actionObject, string actionMethod, string imagePath, string mouseOverText)
        {
            PictureBox p = new PictureBox ();
            p.Name = name;
            p.Left = left;
            p.Top = top;
            p.Width = width;
            p.Height = height;

            ToolTip t = new ToolTip();
            t.SetToolTip(p, mouseOverText);

            p.Image = Image.FromFile(Path.Combine(imagePath, normalImage));
            p.BorderStyle = System.Windows.Forms.BorderStyle.None;
            p.MouseUp += new System.Windows.Forms.MouseEventHandler(this.p_MouseUp);
            p.MouseDown += new System.Windows.Forms.MouseEventHandler(this.p_MouseDown);
            p.MouseLeave += new System.EventHandler(this.p_MouseLeave);
            p.MouseEnter += new System.EventHandler(this.p_MouseEnter);
            p.Click += new System.EventHandler(this.p_Click);
            return p;
        }

        /// <summary>
        /// Finds the skin entry whose name matches the button and resolves its objectName with
        /// Type.GetType. It then invokes, on this form, every public method of that type named
        /// objectAction, passing actionParams as the single argument when it is non-empty. If
        /// objectAction has overloads, every overload is invoked, and the ones whose parameter
        /// count does not fit throw and are swallowed like any other failure.
        /// </summary>
        private void p_Click (object sender, EventArgs e)
        {
            PictureBox p = (PictureBox) sender;
            object[] method_Params = new object[1];
            // Replaced by the matched entry whenever toggleButton becomes true, so the default
            // value is never used for a toggle.
            SkinControl sControl = new SkinControl ();
            bool toggleButton = false;
          
            foreach (SkinControl control in sd.skinControls)
            {
                if (control.name == p.Name)
                {
                    Type type = Type.GetType(control.objectName);
                    System.Reflection.MethodInfo[] mi = type.GetMethods() ;
                    if (control.controlClass == "toggle")
                    {
                        control.toggle = true;
                        toggleButton = true;
                    }
                    sControl = control;

                    foreach( System.Reflection.MethodInfo m in mi )
                    {
                        if (m.Name == control.objectAction)
                        {
                            if (control.actionParams.Length != 0)
                            {
                                method_Params[0] = control.actionParams;

                                try
                                {
                                    m.Invoke(this, method_Params);
                                }
                                catch (Exception) {}
                            }
                            else
                            {
                                try
                                {
                                    m.Invoke(this, null);
                                }
                                catch (Exception) {}
                            }
                        }
                    }
                }
            }

            // Only one toggle stays on: the flag is cleared on every other entry, toggle or not,
            // and the images are redrawn to match.
            if (toggleButton)
            {
                foreach (SkinControl control2 in sd.skinControls)
                {
                    if (control2.name != sControl.name)
                        control2.toggle = false;
                }

                this.toggleActionBtn(sControl.name);                
            }
        }

        /// <summary>
        /// Toggle buttons keep their pressed image after release, while the others go back to
        /// normal.
        /// </summary>
        private void p_MouseUp (object sender, System.Windows.Forms.MouseEventArgs e)
        {
            PictureBox p = (PictureBox) sender;
            
            foreach (SkinControl control in sd.skinControls)
            {
                if (control.name == p.Name)
                    if (control.controlClass != "toggle")
                        p.Image = Image.FromFile(Path.Combine(control.imagePath, control.imageNormal));                                
            }
        }

        private void p_MouseDown (object sender, System.Windows.Forms.MouseEventArgs e) 
        {
            PictureBox p = (PictureBox) sender;
            
            foreach (SkinControl control in sd.skinControls)
            {
                if (control.name == p.Name)
                    p.Image = Image.FromFile(Path.Combine(control.imagePath, control.imageDown));                
            }
        }

        /// <summary>
        /// A toggled-on button keeps its pressed image when the pointer leaves.
        /// </summary>
        private void p_MouseLeave (object sender, System.EventArgs e)
        {
            PictureBox p = (PictureBox) sender;
            
            foreach (SkinControl control in sd.skinControls)
            {
                if ((control.name == p.Name)&&(!control.toggle))
                {
                    // The replaced image is disposed, so hovering does not pile up images.
                    Image old = p.Image;
                    p.Image = Image.FromFile(Path.Combine(control.imagePath, control.imageNormal));                
                    old.Dispose();
                }
            }
        }

        /// <summary>
        /// Shows the hover image unless the button is toggled on. The replaced image is disposed,
        /// as in MouseLeave.
        /// </summary>
        private void p_MouseEnter (object sender, System.EventArgs e)
        {
            PictureBox p = (PictureBox) sender;
            
            foreach (SkinControl control in sd.skinControls)
            {
                if ((control.name == p.Name)&&(!control.toggle))
                {
                    Image old = p.Image;
                    p.Image = Image.FromFile(Path.Combine(control.imagePath, control.imageOver));                
                    old.Dispose();
                }
            }
        }

        /// <summary>
        /// Works in two passes. The first resets every other toggle-class button to its normal
        /// image, and the second sets the named one's flag and pressed image. When no toggle entry
        /// has the given name, as with the "new" passed by changeMainContent, only the reset
        /// applies, and no toggle flags change.
        /// </summary>
        private void toggleActionBtn (string controlName)
        {
            foreach (SkinControl control in sd.skinControls)
            {
                if ((control.controlClass == "toggle")&&(control.name != controlName))
                {
                    try
                    {
                        // Looks up the control by name. If a control with that name is not a
                        // PictureBox, the cast throws and the empty catch skips it.
                        for (int i=0; i<this.Controls.Count; i++)
                        {
                            if (control.name == this.Controls[i].Name)
                            {
                                PictureBox p = (PictureBox) this.Controls[i];
                                p.Image = Image.FromFile(Path.Combine(control.imagePath, control.imageNormal));                
                            }
                        }
                    }
                    catch {}
                }
            }

            foreach (SkinControl control in sd.skinControls)
            {
                if ((control.controlClass == "toggle")&&(control.name == controlName))
                {
                    try
                    {
                        for (int i=0; i<this.Controls.Count; i++)
                        {
                            if (control.name == this.Controls[i].Name)
                            {
                                control.toggle = true;
                                PictureBox p = (PictureBox) this.Controls[i];
                                p.Image = Image.FromFile(Path.Combine(control.imagePath, control.imageDown));                
                            }
                        }
                    }
                    catch{}
                }
            }
        }

        private void AgentWindow_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mouseDown = true;
            mousePoint.X = e.X;
            mousePoint.Y = e.Y;
        }

        /// <summary>
        /// Keeps the press point under the pointer. Example: with the window at (100,100) and a
        /// press at (10,10), moving to (15,12) moves the window to (105,102), after which the
        /// pointer is back at (10,10) relative to the window.
        /// </summary>
        private void AgentWindow_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.processingEvent)
                return;

            if (mouseDown)
            {
                this.processingEvent = true;
                int x = this.Location.X + e.X - mousePoint.X;
                int y = this.Location.Y + e.Y - mousePoint.Y;
                this.SetDesktopLocation(x, y);
                this.processingEvent = false;
            }
            currPoint.X = e.X;
            currPoint.Y = e.Y;
        }

        private void AgentWindow_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mouseDown = false;
        }

        /// <summary>
        /// Clears the toggle images first. The index is recorded even when the item has no URL, so
        /// next and previous still step past that item.
        /// </summary>
        private void changeMainContent (int ndx)
        {
            toggleActionBtn("new");
            if (agent.serviceContent[ndx].ContentURL != null)
                navigateMainContent (agent.serviceContent[ndx].ContentURL);
          
            currentMainContent = ndx;
        }

        public void resetMainContent ()
        {
            changeMainContent (0);
        }

        /// <summary>
        /// A failed navigation marks the agent as disconnected, which the content-check and
        /// rotation handlers read before doing anything.
        /// </summary>
        public void navigateMainContent (string location)
        {
            try
            {
                object s = null;
                object headers = 2;
                axWebMain.Navigate (location, ref headers, ref s, ref s, ref s);
            }
            catch
            {
                agent.isConnected = false;
            }
        }

        /// <summary>
        /// Adds the program ID as a query string: "page.htm" becomes "page.htm?ProgramID=" followed
        /// by the ID.
        /// </summary>
        public void navigateMainContent2 (string location)
        {
            location = location + "?ProgramID=" + agent.ProgramID; 
            
            try
            {
                object s = null;
                object headers = 2;
                axWebMain.Navigate (location, ref headers, ref s, ref s, ref s);
            }
            catch
            {
                agent.isConnected = false;
            }
        }

        /// <summary>
        /// The timer is stopped before the interval changes so the new item's full duration, in
        /// milliseconds, counts from now. System.Timers.Timer rejects an interval of zero or less
        /// with an exception, and both callers catch it.
        /// </summary>
        private void changeLowerContent (int ndx)
        {
            contentChanger.Stop ();
            navigateLowerContent (agent.adContent[ndx].ContentURL);
            contentChanger.Interval = agent.adContent[ndx].ContentDuration;
            currentLowerContent = ndx;
            contentChanger.Start ();
        }

        private void navigateLowerContent (string location)
        {
            try
            {
                object s = null;
                object headers = 2;
                axWebLower.Navigate (location, ref headers, ref s, ref s, ref s);
            }
            catch
            {
                agent.isConnected = false;
            }
        }

        /// <summary>
        /// Wraps to the first item. Example: with 3 items and the current index at 2, the next
        /// index is 0.
        /// </summary>
        public void nextMainContent ()
        {
            if (agent.serviceContent.Length == 0)
                return;

            int temp = currentMainContent + 1;
            if (temp > agent.serviceContent.Length - 1)
                temp = 0;

            changeMainContent (temp);
        }

        /// <summary>
        /// Wraps to the last item. Example: with 3 items and the current index at 0, the previous
        /// index is 2.
        /// </summary>
        public void prevMainContent ()
        {
            if (agent.serviceContent.Length == 0)
                return;

            int temp = currentMainContent - 1;
            if (temp < 0)
                temp = agent.serviceContent.Length - 1;

            changeMainContent (temp);
        }

        /// <summary>
        /// The two conditions exclude each other. The toast receives the sound setting itself, and
        /// the wave file is played directly only when sound is on and the toast is off.
        /// </summary>
        private void agent_ChangeContent (string actionItem)
        {
            if ((agent.newData == true)&&(agent.ShowToast == true))
            {
                tn.Show("", "", 500, 8000, 500, agent.PlaySound);
            }

            if ((agent.newData == true)&&(agent.ShowToast == false)&&(agent.PlaySound == true))
            {
                if (File.Exists(Application.StartupPath + "\\images\\ZalsaLin.wav"))
                {
                    try
                    {
                        PlaySound (Application.StartupPath + "\\images\\ZalsaLin.wav", IntPtr.Zero, 0x00020001);
                    }
                    catch {}
                }
            }
        }

        /// <summary>
        /// A hidden window (which WindowState reports as minimized) reloads and opens. A visible
        /// one is found by class and title, restored, and brought to the foreground.
        /// </summary>
        private void miOpen_Click(object sender, System.EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized) 
                StartUpBrowser ();   
            else
            {
                IntPtr ptr = FindWindow("WindowsForms10.Window.8.app3", "ZalsaLin");
                if (ptr != IntPtr.Zero) 
                {
                    WINDOWPLACEMENT placement = new WINDOWPLACEMENT ();
                    // GetWindowPlacement needs length set to the struct's size before it will fill
                    // the struct.
                    placement.length = Marshal.SizeOf(placement);
                    GetWindowPlacement (ptr, ref placement) ;
                    placement.showCmd = SW_RESTORE;
                    SetWindowPlacement (ptr, ref placement) ;
                    SetForegroundWindow (ptr);
                }
            }
        }

        /// <summary>
        /// Closing disposes the form, and window_Disposed then ends the message loop.
        /// </summary>
        private void miExit_Click(object sender, System.EventArgs e)
        {
            this.Close ();
        }

        private void miOptions_Click(object sender, System.EventArgs e)
        {
            this.showOptionsWindow ();
        }

        private void miAbout_Click(object sender, System.EventArgs e)
        {
            AboutWindow aw = new AboutWindow ();
            aw.ShowDialog ();
        }

        public void FirstRun ()
        {
            fr = new FirstRun ();
            fr.ShowDialog (this);
        }

        /// <summary>
        /// The dialog's choices are copied back to the agent however the dialog was closed.
        /// </summary>
        public void showOptionsWindow ()
        {
            OptionsWindow ow = new OptionsWindow (agent);
            ow.ShowDialog ();
            agent.PlaySound = ow.playSound;
            agent.ShowToast = ow.showWindow;
        }

        public void showAboutWindow ()
        {
            AboutWindow aw = new AboutWindow ();
            aw.ShowDialog ();
        }

        /// <summary>
        /// Runs every minute. A successful check sets the plain icon and leaves flashing to
        /// iconChanger, while a failed one stops the flashing and shows the disconnected icon.
        /// </summary>
        private void connectionTimer_Tick(object sender, System.EventArgs e)
        {
            if (agent.checkConnection (agent.ProgramID))
            {
                sysTray.Icon = new Icon (Application.StartupPath + "\\images\\chest.ico" );
            }
            else
            {
                iconChanger.Stop ();
                sysTray.Icon = new Icon (Application.StartupPath + "\\images\\chest_notconnected.ico" );
            }
        }

        /// <summary>
        /// Checks only while the window is hidden and connected, then reschedules itself to the
        /// agent's nextCheck in milliseconds. Example: a nextCheck of 300000 gives a five-minute
        /// wait, and 0 falls back to one minute.
        /// </summary>
        private void contentChecker_Tick(object sender, System.EventArgs e)
        {
            int checkTime = 0;

            if ((FormWindowState.Minimized == this.WindowState)&&(agent.isConnected == true))
            {
                agent.checkForUpdates (agent.ProgramID);
                checkTime = (int) agent.nextCheck;
                if (checkTime == 0)
                    checkTime = MSECS_PER_MIN;                

                contentChecker.Interval = checkTime;
                if (agent.newData == true)
                {
                    isContentUpdated = true;
                    iconChanger.Start ();
                }
                else
                {
                    sysTray.Icon = new Icon (Application.StartupPath + "\\images\\chest.ico");
                    iconChanger.Stop ();  
                }
            }            
        }

        private void contentChanger_Tick(object sender, System.EventArgs e)
        {
            if ((FormWindowState.Minimized != this.WindowState)&&(agent.isConnected == true))
            {
                int temp = currentLowerContent + 1;
                if (temp > agent.adContent.Length - 1)
                    temp = 0;
                
                changeLowerContent (temp);      
            }
        }

        /// <summary>
        /// Math.Abs(i - 1) flips the index 0 to 1 and 1 to 0. Without a connection or new content,
        /// the tray shows the disconnected icon instead.
        /// </summary>
        private void iconChanger_Tick(object sender, System.EventArgs e)
        {
            // Each tick makes a new icon; the one it replaces is disposed below.
            Icon old = sysTray.Icon;
            if ((agent.isConnected == true)&&(isContentUpdated))
            {
                int temp = Math.Abs(currentSysTrayIndex - 1);
                string iconName = (string) iconNames[temp];
                sysTray.Icon = new Icon (Application.StartupPath + "\\images\\" + iconName);
                currentSysTrayIndex = temp;                    
            }
            else
            {
                sysTray.Icon = new Icon (Application.StartupPath + "\\images\\chest_notconnected.ico");
            }
            old.Dispose();
        }

        /// <summary>
        /// Starts content checking whatever the result, marking the tray icon as disconnected when
        /// the first connection check fails.
        /// </summary>
        private void startupTimer_Tick(object sender, System.EventArgs e)
        {
            if (agent.checkConnection (agent.ProgramID))
                contentChecker.Start ();
            else
            {
                sysTray.Icon = new Icon (Application.StartupPath + "\\images\\chest_notconnected.ico");
                contentChecker.Start();
            }
            
            startupTimer.Stop ();
        }

        #region IDocHostUIHandler Members

        /// <summary>
        /// The members left empty keep the browser's default behaviour for those calls.
        /// </summary>
        void IDocHostUIHandler.EnableModeless(int fEnable)
        {
        }

        /// <summary>
        /// Returning null out parameters leaves the browser's own data object and drop target in
        /// use.
        /// </summary>
        void IDocHostUIHandler.FilterDataObject(mshtminterop.IDataObject pDO, out mshtminterop.IDataObject ppDORet)
        {
            ppDORet = null;
        }

        void IDocHostUIHandler.GetDropTarget(mshtminterop.IDropTarget pDropTarget, out mshtminterop.IDropTarget ppDropTarget)
        {
            ppDropTarget = null;
        }

        void IDocHostUIHandler.GetExternal(out object ppDispatch)
        {
            ppDispatch = null;
        }

        /// <summary>
        /// The flags are OR-ed in, so any the browser has already set are kept.
        /// </summary>
        void IDocHostUIHandler.GetHostInfo(ref _DOCHOSTUIINFO pInfo)
        {
            pInfo.dwFlags |= DOCHOSTUIFLAG_DIALOG | 
                DOCHOSTUIFLAG_NO3DBORDER |
                DOCHOSTUIFLAG_SCROLL_NO;
        }

        void IDocHostUIHandler.GetOptionKeyPath(out string pchKey, uint dw)
        {
            pchKey = null;
        }

        void IDocHostUIHandler.HideUI()
        {
        }

        void IDocHostUIHandler.OnDocWindowActivate(int fActivate)
        {
        }

        void IDocHostUIHandler.OnFrameWindowActivate(int fActivate)
        {
        }

        void IDocHostUIHandler.ResizeBorder(ref tagRECT prcBorder, IOleInPlaceUIWindow pUIWindow, int fRameWindow)
        {
        }

        /// <summary>
        /// Shows this form's menu at the cursor, then returns S_OK through the exception, which
        /// tells the browser the menu has been handled so its own does not appear.
        /// </summary>
        void IDocHostUIHandler.ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved)
        {
            cmMain.Show (this, PointToClient (System.Windows.Forms.Cursor.Position));
            throw new COMException ("", S_OK);
        }

        void IDocHostUIHandler.ShowUI(uint dwID, IOleInPlaceActiveObject pActiveObject, IOleCommandTarget pCommandTarget, IOleInPlaceFrame pFrame, IOleInPlaceUIWindow pDoc)
        {
        }

        /// <summary>
        /// A command ID of 0 returns S_FALSE so the browser handles the key itself. Any other ID
        /// returns S_OK, marking the key as handled.
        /// </summary>
        void IDocHostUIHandler.TranslateAccelerator(ref tagMSG lpmsg, ref Guid pguidCmdGroup, uint nCmdID)
        {
            if (nCmdID == 0)
                throw new COMException("", S_FALSE);
            else
                throw new COMException("", S_OK);
        }

        void IDocHostUIHandler.TranslateUrl(uint dwTranslate, ref ushort pchURLIn, IntPtr ppchURLOut)
        {
        }

        void IDocHostUIHandler.UpdateUI()
        {
        }

        #endregion

        /// <summary>
        /// Home goes back to the first service item.
        /// </summary>
        private void miMainHome_Click(object sender, System.EventArgs e)
        {
            resetMainContent ();
        }

        /// <summary>
        /// Refresh reloads the service and shows the window again.
        /// </summary>
        private void miMainRefresh_Click(object sender, System.EventArgs e)
        {
            StartUpBrowser ();
        }

        private void miMainClose_Click(object sender, System.EventArgs e)
        {
            hideToSysTray ();
        }

        /// <summary>
        /// Ends the message loop directly, without the close-and-dispose path the tray Exit item
        /// takes.
        /// </summary>
        private void miMainExit_Click(object sender, System.EventArgs e)
        {
            Application.Exit ();
        }

        private void miMainOptions_Click(object sender, System.EventArgs e)
        {
            showOptionsWindow ();
        }

        private void miMainAbout_Click(object sender, System.EventArgs e)
        {
            showAboutWindow ();
        }

        /// <summary>
        /// Asks the agent to load the service. Content arrives later through ContentDisplayReady,
        /// and the background timers stop while the window is shown. If loading throws, the window
        /// stays as it was and the rotation timer is not started, because contentChanger.Start sits
        /// outside the try and runs only on success.
        /// </summary>
        public void StartUpBrowser ()
        {
            try
            {
                agent.loadService (agent.ProgramID);
                startupTimer.Stop ();
                iconChanger.Stop ();
                contentChecker.Stop ();
                // Restored before Show: a minimized window that shows raises Resize, whose handler
                // would hide it again.
                this.WindowState = FormWindowState.Normal;
                this.Show ();                    
                this.BringToFront ();
                sysTray.Icon = new Icon (Application.StartupPath + "\\images\\chest.ico");
                this.Update ();
            }
            catch (Exception)
            {
                return;
            }
            contentChanger.Start ();
        }

        /// <summary>
        /// Acts only on a left release that follows a left press on the tray icon, with the same
        /// open-or-raise logic as the Open item. The press flag is cleared on every release.
        /// </summary>
        private void sysTray_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if ((e.Button == MouseButtons.Left)&&(sysTrayDown == true))
            {
                if (WindowState == FormWindowState.Minimized) 
                    StartUpBrowser ();   
                else
                {
                    IntPtr ptr = FindWindow("WindowsForms10.Window.8.app3", "ZalsaLin");
                    if (ptr != IntPtr.Zero) 
                    {
                        WINDOWPLACEMENT placement = new WINDOWPLACEMENT ();
                        placement.length = Marshal.SizeOf(placement);
                        GetWindowPlacement (ptr, ref placement) ;
                        placement.showCmd = SW_RESTORE;
                        SetWindowPlacement (ptr, ref placement) ;
                        SetForegroundWindow (ptr);
                    }
                }
            }
            sysTrayDown = false;
        }

        private void sysTray_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) 
                sysTrayDown = true;
        }

        /// <summary>
        /// Runs on the form thread through BeginInvoke. The empty catch keeps a failing item, such
        /// as a bad duration, from escaping into the message loop.
        /// </summary>
        private void agent_ContentDisplayReady ()
        {
            try
            {
                // Main content is reset whenever any service item exists; lower rotation starts
                // whenever any sponsored item exists.
                if (agent.serviceContent.Length > 0)
                {
                    changeMainContent (0);
                }

                if (agent.adContent.Length > 0)
                {
                    changeLowerContent (0);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on the form thread through SynchronizingObject and advances the sponsored items
        /// only while the window is shown and connected. Example: with 3 items and the current
        /// index at 2, it wraps to 0. With no items, the index lookup fails and the catch absorbs
        /// it.
        /// </summary>
        private void contentChanger_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if ((FormWindowState.Minimized != this.WindowState)&&(agent.isConnected == true))
                {
                    int temp = currentLowerContent + 1;
                    if (temp > agent.adContent.Length - 1)
                        temp = 0;
                    
                    changeLowerContent (temp);      
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
