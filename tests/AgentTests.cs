/*
 * xUnit tests that drive the agent component and the service client directly against the content
 * service, which reads the data file named by the ZALSALIN_DATA environment variable. Some tests
 * rewrite that file. One empties it so that the service fails, and restores it in a finally block.
 * ChangeDataFile writes the same text back, so only the write time moves, and the update checks
 * compare that time. LoadedAgent turns the asynchronous load into a blocking call by waiting on
 * ContentDisplayReady. The expected IDs, URLs and durations are those the data file must hold.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AgentFacade;
using AgentTranslation;
using Microsoft.Win32;
using ServiceDescription;
using Xunit;

// The agent and the service client against the content service stand-in, as the program calls them.
public class AgentTests
{
    /// <summary>
    /// This is null when the variable is not set, and the file calls below then throw.
    /// </summary>
    public static readonly string DataFile = Environment.GetEnvironmentVariable("ZALSALIN_DATA");

    // An edit of the data file, as an editor saving it would make.
    public static void ChangeDataFile()
    {
        // The same text is written back: the service compares the file's last write time, so only
        // the timestamp changes.
        File.WriteAllText(DataFile, File.ReadAllText(DataFile));
    }

    static AgentComponent LoadedAgent(string programId)
    {
        AgentComponent agent = new AgentComponent();
        ManualResetEvent ready = new ManualResetEvent(false);
        // Events are set up and the handler is attached before loadService, so a quick ready event
        // is not missed. The wait below allows 10 s.
        agent.initEvents();
        agent.ContentDisplayReady += delegate { ready.Set(); };
        agent.loadService(programId);
        Assert.True(ready.WaitOne(10000));
        return agent;
    }

    [Fact]
    public void FirstRunRefusesWrongCredentialsThenStoresTheProgramId()
    {
        // A throwaway component clears the stored program ID, so the dialog starts as it would on
        // a first run.
        new AgentComponent().ProgramID = "";
        // Keeps WinForms from installing its synchronization context automatically when the
        // dialog's controls are made.
        WindowsFormsSynchronizationContext.AutoInstall = false;
        FirstRun fr = new FirstRun();
        string refusal = null;
        // The clicks run from Shown, inside the modal loop. That way the refused first click can
        // be read from the label before the second click closes the dialog.
        fr.Shown += delegate
        {
            fr.Controls["txtEmail"].Text = "user@example.com";
            fr.Controls["txtPassword"].Text = "wrong";
            ((Button)fr.Controls["btnOK"]).PerformClick();
            refusal = fr.Controls["lblStatus"].Text;
            fr.Controls["txtPassword"].Text = "zalsalin";
            ((Button)fr.Controls["btnOK"]).PerformClick();
        };
        Assert.Equal(DialogResult.OK, fr.ShowDialog());
        Assert.NotEqual("", refusal);
        AgentComponent stored = new AgentComponent();
        Assert.Equal("ZL-1001", stored.ProgramID);
        Assert.Equal("user@example.com", stored.Email);
        Assert.Equal("zalsalin", stored.Password);
        // The raw registry value must differ from the typed password, while a new component's
        // Password still reads it back as typed.
        Assert.NotEqual("zalsalin", Registry.CurrentUser.OpenSubKey(@"Software\AlriRo Media\ZalsaLin").GetValue("Password"));
    }

    [Fact]
    public void GetProgramIdAnswersOnlyForTheRightPassword()
    {
        AgentComponent agent = new AgentComponent();
        Assert.Equal("", agent.getProgramId("other@example.com", "wrong"));
        Assert.Equal("ZL-2002", agent.getProgramId("other@example.com", "other"));
    }

    [Fact]
    public void CheckConnectionAcceptsOnlyAKnownProgramId()
    {
        AgentComponent agent = new AgentComponent();
        Assert.True(agent.checkConnection("ZL-1001"));
        Assert.False(agent.checkConnection("ZL-0000"));
        // isConnected keeps the result of the last check, which here is the refused one.
        Assert.False(agent.isConnected);
    }

    [Fact]
    public void LoadServiceRaisesContentDisplayReadyWithTheDataFilesItems()
    {
        AgentComponent agent = LoadedAgent("ZL-1001");
        Assert.Equal(new[] { "http://content.example/test/s1.htm", "http://content.example/test/s2.htm", "http://content.example/test/s3.htm" },
            agent.serviceContent.Select(c => c.ContentURL));
        Assert.Equal(new[] { "http://content.example/test/a1.htm", "http://content.example/test/a2.htm" }, agent.adContent.Select(c => c.ContentURL));
        // The durations are in ms as the service sends them; the window test sees A2's 600 as the
        // rotation timer's interval.
        Assert.Equal(new[] { 1000, 600 }, agent.adContent.Select(c => c.ContentDuration));
    }

    [Fact]
    public void LoadServiceThatTheServiceFailsRaisesNoDataReadyAndMarksItNotConnected()
    {
        ServiceDescription.ServiceDescription service = new ServiceDescription.ServiceDescription();
        bool raised = false;
        service.DataReady += delegate { raised = true; };
        // Set to true first, so the wait can see the failure turn it false.
        service.isConnected = true;
        string data = File.ReadAllText(DataFile);
        // The service fails on a data file it cannot read.
        File.WriteAllText(DataFile, "");
        try
        {
            service.loadService("ZL-1001");
            // Polls at most 200 times, 50 ms apart (about 10 s), and stops early once the service
            // is marked not connected or DataReady fires.
            for (int i = 0; i < 200 && service.isConnected && !raised; i++)
                Thread.Sleep(50);
        }
        finally
        {
            // Restored in finally, so a failed step cannot leave the other tests with an empty
            // file.
            File.WriteAllText(DataFile, data);
        }
        Assert.False(raised);
        Assert.False(service.isConnected);
    }

    [Fact]
    public void CheckForUpdatesTellsWhetherTheDataFileChangedSinceTheLastFetch()
    {
        // ZL-2002 is fetched for by this test alone.
        AgentComponent agent = new AgentComponent();
        int changes = 0;
        agent.ChangeContent += delegate { changes++; };
        // With no earlier fetch for this ID, the service reports new data. 250 is the poll
        // interval the data file gives.
        agent.checkForUpdates("ZL-2002");
        Assert.True(agent.newData);
        Assert.Equal(250, agent.nextCheck);

        // Loading fetches the content, which records the file's write time, so the next check
        // finds nothing new until the file is rewritten.
        agent = LoadedAgent("ZL-2002");
        agent.ChangeContent += delegate { changes++; };
        agent.checkForUpdates("ZL-2002");
        Assert.False(agent.newData);

        ChangeDataFile();
        agent.checkForUpdates("ZL-2002");
        Assert.True(agent.newData);
        // The count needs one ChangeContent from the first agent's check and one from the check
        // after the rewrite; the check with no new data raises none.
        Assert.Equal(2, changes);
    }

    [Fact]
    public void AuthenticateAsksTheServiceAndKeepsItsAnswer()
    {
        ServiceAuthentication authentication = new ServiceAuthentication();
        authentication.programID = "ZL-1001";
        string uri = System.Configuration.ConfigurationManager.AppSettings["ServiceDescription.ZalsaLinServiceDescription"];
        // The right password for the ID is accepted and a wrong one refused, and isAuthenticated
        // keeps the last answer.
        Assert.True(authentication.Authenticate("user@example.com", "zalsalin", uri));
        Assert.False(authentication.Authenticate("user@example.com", "wrong", uri));
        Assert.False(authentication.isAuthenticated);
    }

    [Fact]
    public void AgentTimerRaisesTimerAction()
    {
        ManualResetEvent raised = new ManualResetEvent(false);
        AgentTimer timer = new AgentTimer(200);
        timer.TimerAction += delegate { raised.Set(); };
        // Waits up to 5 s for one TimerAction.
        Assert.True(raised.WaitOne(5000));
    }
}
