/*
 * UI tests that run the real AgentWindow on its own message-loop thread and reach into it by
 * reflection, reading private fields and calling private handlers by name. A class fixture builds
 * the window once with a stored program ID and records whether it started hidden and minimized. It
 * then waits for the startup timer to stop and records whether polling runs. Every test shares
 * that window, and most call Open to bring it back to a known shown state. All window work goes
 * through Invoke. Button images and tray icons are checked by single pixel colours, and xdotool
 * sends real pointer input where handlers cannot be called.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AgentFacade;
using AgentTranslation;
using Xunit;

// The program as Main starts it: the window made on a thread that then runs the message loop.
// The window's timers are static, so the tests share this one window.
public class ProgramFixture : IDisposable
{
    /// <summary>
    /// Finds members whatever their access and whether static or not, so private instance fields
    /// and static timers are read the same way.
    /// </summary>
    const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    public AgentWindow Window;
    public bool StartedInTray;
    public bool PollingAfterStart;
    public ProgramFixture()
    {
        // Stores the program ID before the window is made, so the window starts with it.
        new AgentComponent().ProgramID = "ZL-1001";
        WindowsFormsSynchronizationContext.AutoInstall = false;
        ManualResetEvent made = new ManualResetEvent(false);
        Thread ui = new Thread(delegate ()
        {
            Window = new AgentWindow();
            // Read right after construction, before the loop runs, so it records the state the
            // constructor left.
            StartedInTray = !Window.Visible && Window.WindowState == FormWindowState.Minimized;
            made.Set();
            // Application.Run with no form keeps the loop alive while the window is hidden.
            Application.Run();
        });
        ui.IsBackground = true;
        ui.Start();
        // Blocks until the window exists, since everything below uses it.
        made.WaitOne();
        // Waits up to 10 s for the startup timer to stop, so polling is read after startup has
        // run.
        WaitFor(() => !((System.Windows.Forms.Timer)Field("startupTimer")).Enabled);
        PollingAfterStart = On(() => ((System.Windows.Forms.Timer)Field("contentChecker")).Enabled);
    }

    /// <summary>
    /// Invoke runs the delegate on the window's thread and waits for it; the result comes back as
    /// object and is cast.
    /// </summary>
    public T On<T>(Func<T> f) { return (T)Window.Invoke(f); }
    public void On(Action a) { Window.Invoke(a); }
    /// <summary>
    /// A wrong name gives a null FieldInfo, which fails with a NullReferenceException.
    /// </summary>
    public object Field(string name) { return typeof(AgentWindow).GetField(name, Members).GetValue(Window); }
    public void Call(object target, string method, params object[] args)
    {
        // The method is looked up on the target's runtime type and run on the UI thread; args must
        // match the handler's parameters.
        On(() => target.GetType().GetMethod(method, Members).Invoke(target, args));
    }

    public void WaitFor(Func<bool> condition)
    {
        // Checks at most 200 times, 50 ms apart (about 10 s), then asserts once more so that a
        // timeout fails the test.
        for (int i = 0; i < 200 && !On(condition); i++)
            Thread.Sleep(50);
        Assert.True(On(condition));
    }

    public void Dispose()
    {
        // Hidden first, which stops the rotation timer that would call into the disposed window;
        // the polling that hiding starts is stopped too, so that no request is in flight as the
        // run ends. The loop's thread is a background one: it ends with the run.
        On(delegate { Window.hideToSysTray(); ((System.Windows.Forms.Timer)Field("contentChecker")).Stop(); Window.Dispose(); });
    }
}

public class AgentWindowTests : IClassFixture<ProgramFixture>
{
    /// <summary>
    /// The service and sponsored items in the data file's order; Open expects S1 and A1 to come
    /// first.
    /// </summary>
    const string S1 = "http://content.example/test/s1.htm", S2 = "http://content.example/test/s2.htm", S3 = "http://content.example/test/s3.htm";
    const string A1 = "http://content.example/test/a1.htm", A2 = "http://content.example/test/a2.htm";
    /// <summary>
    /// The pixel colours that tell the normal, hover and pressed button images apart, read at (1,
    /// 1).
    /// </summary>
    static readonly Color Normal = Color.FromArgb(180, 190, 205), Over = Color.FromArgb(215, 225, 240), Down = Color.FromArgb(110, 125, 150);
    /// <summary>
    /// The tray icon's colour at (8, 8) when the program is connected and when it is not.
    /// </summary>
    static readonly Color Connected = Color.FromArgb(40, 160, 60), NotConnected = Color.FromArgb(200, 40, 40);
    readonly ProgramFixture p;
    readonly AgentWindow w;

    public AgentWindowTests(ProgramFixture p)
    {
        this.p = p;
        w = p.Window;
    }

    AgentComponent Agent { get { return (AgentComponent)p.Field("agent"); } }
    string Main { get { return p.On(() => ((Control)p.Field("axWebMain")).Text); } }
    string Lower { get { return p.On(() => ((Control)p.Field("axWebLower")).Text); } }
    bool Enabled(string timer) { return p.On(() => ((System.Windows.Forms.Timer)p.Field(timer)).Enabled); }
    Color TrayIcon() { return p.On(() => ((NotifyIcon)p.Field("sysTray")).Icon.ToBitmap().GetPixel(8, 8)); }
    PictureBox Button(string name) { return p.On(() => (PictureBox)w.Controls[name]); }
    int Shown(string button) { return p.On(() => ((Bitmap)Button(button).Image).GetPixel(1, 1).ToArgb()); }
    /// <summary>
    /// Calls the window's private click handler with the PictureBox as sender, as a real click
    /// would.
    /// </summary>
    void Click(string button) { p.Call(w, "p_Click", Button(button), EventArgs.Empty); }
    /// <summary>
    /// Runs xdotool and waits for it to exit, to send real pointer events through X.
    /// </summary>
    static void Xdotool(string args) { Process.Start("xdotool", args).WaitForExit(); }

    void Open()
    {
        // A window that the last step showed is first left for the window manager to map, as a
        // user's next click would be; closing it sooner can leave it minimized in X.
        p.WaitFor(() => !w.Visible || w.WindowState == FormWindowState.Normal);
        // Hiding and then starting the browser is the tray's open path, so each test that calls
        // Open starts from the same shown state whatever the last test left.
        p.On(w.hideToSysTray);
        p.On(w.StartUpBrowser);
        // Open is done only when both panes show their first items and the window is visible and
        // normal.
        p.WaitFor(() => Main == S1 && Lower == A1 && w.Visible && w.WindowState == FormWindowState.Normal);
    }

    [Fact]
    public void StartsInTheTrayWithItsSkinThenChecksTheConnectionAndPolls()
    {
        Assert.True(p.StartedInTray);
        Assert.True(p.PollingAfterStart);
        Assert.True(Agent.isConnected);
        Assert.Equal(Connected.ToArgb(), TrayIcon().ToArgb());
        // Each skin control becomes its name plus the rectangle from the skin file, and is
        // compared below with the PictureBox of that name.
        string[] skin = p.On(() => w.sd.skinControls.Cast<SkinControl>().Select(c => c.name + " " + new Rectangle(c.left, c.top, c.width, c.height)).ToArray());
        Assert.Equal(9, skin.Length);
        Assert.Equal(skin, skin.Select(s => s.Split(' ')[0]).Select(n => n + " " + Button(n).Bounds));
        // The tray-menu test clicks items 0 and 2 by index, so this order matters.
        Assert.Equal(new[] { "Open", "Options", "About", "Exit" }, p.On(() => ((NotifyIcon)p.Field("sysTray")).ContextMenu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray()));
    }

    [Fact]
    public void OpeningShowsTheFirstServiceAndSponsoredItems()
    {
        Open();
        // Polling is off while the window is open.
        Assert.False(Enabled("contentChecker"));
    }

    [Fact]
    public void SponsoredItemsStayForTheirDurationThenRotateAndWrap()
    {
        Open();
        p.WaitFor(() => Lower == A2);
        // A1 stays for its 1000 ms. Once A2 is shown, the rotation timer takes A2's 600 ms, and
        // then the rotation wraps back to A1.
        Assert.Equal(600, p.On(() => ((System.Timers.Timer)p.Field("contentChanger")).Interval));
        p.WaitFor(() => Lower == A1);
    }

    [Fact]
    public void SkinButtonsMoveThroughTheMainContentAndOpenTheirUrls()
    {
        Open();
        // Previous from the first item wraps to the last (S3), and next from S3 wraps to S1.
        Click("previous");
        Assert.Equal(S3, Main);
        Click("next");
        Assert.Equal(S1, Main);
        Click("next");
        Assert.Equal(S2, Main);
        Click("archive");
        Assert.Equal("http://content.example/zalsalin/archive.htm", Main);
        // archive and new act as a pair of toggles: the pressed one shows its down image and the
        // other shows normal.
        Assert.Equal(Down.ToArgb(), Shown("archive"));
        Assert.Equal(Normal.ToArgb(), Shown("new"));
        Click("new");
        Assert.Equal(S1, Main);
        Assert.Equal(Down.ToArgb(), Shown("new"));
        Assert.Equal(Normal.ToArgb(), Shown("archive"));
        Click("account");
        // The account page gets the program ID as a query parameter.
        Assert.Equal("http://content.example/zalsalin/account.htm?ProgramID=ZL-1001", Main);
    }

    [Fact]
    public void SkinButtonsShowTheirOverDownAndNormalImages()
    {
        MouseEventArgs left = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0);
        Open();
        // A plain button shows its over image on hover, its down image while pressed, and its
        // normal image after release.
        p.Call(w, "p_MouseEnter", Button("next"), EventArgs.Empty);
        Assert.Equal(Over.ToArgb(), Shown("next"));
        p.Call(w, "p_MouseDown", Button("next"), left);
        Assert.Equal(Down.ToArgb(), Shown("next"));
        p.Call(w, "p_MouseUp", Button("next"), left);
        Assert.Equal(Normal.ToArgb(), Shown("next"));
        // "new" is a pressed toggle after opening: hover and release leave it down.
        p.Call(w, "p_MouseEnter", Button("new"), EventArgs.Empty);
        p.Call(w, "p_MouseUp", Button("new"), left);
        Assert.Equal(Down.ToArgb(), Shown("new"));
    }

    [Fact]
    public void TheWindowIsShapedByTheKeyColourAndFollowsADrag()
    {
        Open();
        // The key colour at (1, 1) is cut out of the window region, while (300, 220) stays inside
        // it.
        Assert.False(p.On(() => w.Region.IsVisible(1, 1)));
        Assert.True(p.On(() => w.Region.IsVisible(300, 220)));
        // Read where the window is as the drag starts, once the window manager has stopped placing
        // it.
        for (Point placed = Point.Empty; placed != p.On(() => w.Location); Thread.Sleep(300))
            placed = p.On(() => w.Location);
        // A press at (20, 20) and a move to (45, 50) should shift the window by 25 right and 30
        // down. The start is read in the same Invoke as the drag, so no other move comes between
        // them.
        Point target = p.On(delegate
        {
            Point start = w.Location;
            p.Call(w, "AgentWindow_MouseDown", w, new MouseEventArgs(MouseButtons.Left, 1, 20, 20, 0));
            p.Call(w, "AgentWindow_MouseMove", w, new MouseEventArgs(MouseButtons.Left, 0, 45, 50, 0));
            p.Call(w, "AgentWindow_MouseUp", w, new MouseEventArgs(MouseButtons.Left, 1, 45, 50, 0));
            return new Point(start.X + 25, start.Y + 30);
        });
        // The new location can reach the window later, so the test waits for it.
        p.WaitFor(() => w.Location == target);
    }

    [Fact]
    public void CloseGoesToTheTrayAndMinimizeStaysOnTheTaskbar()
    {
        Open();
        // Minimize leaves the window visible and minimized, while close below hides it.
        Click("minimize");
        p.WaitFor(() => w.Visible && w.WindowState == FormWindowState.Minimized);
        // A tray click restores it and loads the content again; the close comes after that load.
        ManualResetEvent loaded = new ManualResetEvent(false);
        // The handler is attached before StartUpBrowser, so a quick load is not missed.
        Agent.ContentDisplayReady += delegate { loaded.Set(); };
        p.On(w.StartUpBrowser);
        Assert.True(loaded.WaitOne(10000));
        p.WaitFor(() => w.Visible && w.WindowState == FormWindowState.Normal);
        Click("close");
        Assert.False(p.On(() => w.Visible));
        // Once the window is hidden in the tray, polling runs again and both panes end on intro
        // pages.
        Assert.True(Enabled("contentChecker"));
        Assert.EndsWith("intro.htm", Main);
        Assert.EndsWith("intro.htm", Lower);
    }

    [Fact]
    public void APollWithNewDataShowsTheToastWhoseClickOpensTheWindow()
    {
        TaskbarNotifier toast = (TaskbarNotifier)p.Field("tn");
        Open();
        p.On(w.hideToSysTray);
        // A user's time in the tray, in which the window manager is done with the minimize.
        Thread.Sleep(1000);
        // A direct call to the poll handler. With no change since the last fetch, it must not
        // start the icon animation, and the interval stays at 250.
        p.Call(w, "contentChecker_Tick", null, EventArgs.Empty);
        Assert.False(Enabled("iconChanger"));
        Assert.Equal(250, p.On(() => ((System.Windows.Forms.Timer)p.Field("contentChecker")).Interval));

        // Rewriting the file makes the next poll see new data, so the icon animation starts and
        // the toast shows.
        AgentTests.ChangeDataFile();
        p.Call(w, "contentChecker_Tick", null, EventArgs.Empty);
        Assert.True(Enabled("iconChanger"));
        Assert.True(p.On(() => toast.Visible));
        // OnClick raises the toast's ContentClick, which must bring the window back.
        p.Call(toast, "OnClick", EventArgs.Empty);
        p.WaitFor(() => w.Visible);
        // Put away, as its own timer would, so that it does not stay on top into the next test.
        p.On(toast.Hide);
    }

    [Fact]
    public void TheConnectionTimerShowsWhetherTheServiceKnowsTheProgram()
    {
        try
        {
            // An unknown ID for one tick must turn the tray icon to NotConnected. The finally puts
            // the real ID back so that later tests still connect.
            Agent.ProgramID = "ZL-0000";
            p.Call(w, "connectionTimer_Tick", null, EventArgs.Empty);
            Assert.Equal(NotConnected.ToArgb(), TrayIcon().ToArgb());
        }
        finally
        {
            Agent.ProgramID = "ZL-1001";
        }
        p.Call(w, "connectionTimer_Tick", null, EventArgs.Empty);
        Assert.Equal(Connected.ToArgb(), TrayIcon().ToArgb());
    }

    [Fact]
    public void OptionsChosenThroughTheSkinAreKeptForTheNextStart()
    {
        Open();
        // BeginInvoke is used because the click opens a modal dialog that blocks until closed. The
        // next Invoke runs inside that dialog's loop, and EndInvoke waits for the click handler to
        // return.
        IAsyncResult dialog = w.BeginInvoke(new MethodInvoker(delegate { Click("options"); }));
        p.On(delegate
        {
            Form options = Application.OpenForms.OfType<OptionsWindow>().Single();
            ((CheckBox)options.Controls["chkPlaySound"]).Checked = false;
            ((CheckBox)options.Controls["chkShowWindow"]).Checked = true;
            ((Button)options.Controls["btnOK"]).PerformClick();
        });
        w.EndInvoke(dialog);
        // The agent holds the choices, and a new component reads them back, so they are stored.
        Assert.False(Agent.PlaySound);
        Assert.True(Agent.ShowToast);
        AgentComponent nextStart = new AgentComponent();
        Assert.False(nextStart.PlaySound);
        Assert.True(nextStart.ShowToast);
    }

    [Fact]
    public void TheTrayMenuOpensTheWindowShowsAboutAndSurvivesOpenOnAShownWindow()
    {
        Menu.MenuItemCollection tray = p.On(() => ((NotifyIcon)p.Field("sysTray")).ContextMenu.MenuItems);
        p.On(w.hideToSysTray);
        // Open on the hidden window shows it; clicking Open again on the shown window must leave
        // it shown without failing.
        p.On(() => tray[0].PerformClick());
        Assert.True(p.On(() => w.Visible));
        p.On(() => tray[0].PerformClick());
        Assert.True(p.On(() => w.Visible));

        // The same BeginInvoke pattern as for the options dialog, because About is modal too.
        IAsyncResult dialog = w.BeginInvoke(new MethodInvoker(tray[2].PerformClick));
        p.On(delegate
        {
            Form about = Application.OpenForms.OfType<AboutWindow>().Single();
            Assert.Equal("ZalsaLin\nAlriRo Media\nVersion 1.0.0.0", about.Controls["lblAbout"].Text);
            ((Button)about.Controls["btnOK"]).PerformClick();
        });
        w.EndInvoke(dialog);
    }

    [Fact]
    public void ARightClickInAPaneOpensTheBrowserMenu()
    {
        Open();
        ContextMenu menu = (ContextMenu)p.Field("cmMain");
        bool popped = false;
        menu.Popup += delegate { popped = true; };
        // A screen point inside the main pane, for the real right click below.
        Point pane = p.On(() => ((Control)p.Field("axWebMain")).PointToScreen(new Point(150, 75)));
        // Clicked again until the window manager has put the shown window on screen.
        for (int i = 0; i < 40 && !popped; i++)
        {
            // The browser control hands a right button release to the window's handler, which pops
            // the menu; Popup sets popped.
            Xdotool("mousemove " + pane.X + " " + pane.Y + " click 3");
            Thread.Sleep(250);
        }
        Assert.True(popped);
        Assert.Equal(new[] { "Home", "Refresh", "Close", "Options", "About", "Exit" }, p.On(() => menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray()));
        // Close, the third item, must hide the window. The left click far from the pane dismisses
        // the menu that is still open before the test waits for the hide.
        p.On(() => menu.MenuItems[2].PerformClick());
        Xdotool("mousemove 5 760 click 1");
        p.WaitFor(() => !w.Visible);
    }
}
