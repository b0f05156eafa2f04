/*
 * Keeps per-user settings and a polling timer around a ServiceDescription client that fetches
 * content for a program ID. When it is built, AgentComponent loads the email, password, toast and
 * sound flags, and program ID from a registry key under the current user, and each property setter
 * writes its value back at once. After initEvents wires the ServiceDescription events, loadService
 * and checkForUpdates request content. The two handlers copy the ad and service arrays into public
 * fields, then raise ChangeContent or ContentDisplayReady. AgentTimer raises TimerAction on a
 * fixed interval for a listener to act on.
 */
using System;
using System.Timers;
using ServiceDescription;
using Microsoft.Win32;
using System.Threading;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace AgentTranslation
{
    /// <summary>
    /// Has no state or members beyond an empty constructor.
    /// </summary>
    public class AgentTranslation
    {
        public AgentTranslation()
        {
        }
    }

    /// <summary>
    /// Callback shapes for the events below; in the shown code DoAgentItem is always raised with
    /// the tag "Data".
    /// </summary>
    public delegate void TimerAction_Display();
    public delegate void DoAgentItem(string actionItem);
    public delegate void ContentReady();

    //*****************************************************************
    public class AgentTimer
    {
        public event TimerAction_Display TimerAction;
        /// <summary>
        /// Copied into the timer at construction, so assigning this field later does not change how
        /// often Elapsed fires.
        /// </summary>
        public double interval;
        System.Timers.Timer agentTimer;

        public AgentTimer()
        {
            // 15000 ms gives a tick every 15 seconds; System.Timers.Timer repeats by default, so
            // ticks continue until the timer is stopped.
            interval = 15000;
            agentTimer = new System.Timers.Timer(interval);
            //  set the handler
            agentTimer.Elapsed += new System.Timers.ElapsedEventHandler(agentTimer_Elapsed);
            // Starting here means ticks can arrive before anyone subscribes to TimerAction, which
            // is why the Elapsed handler checks for null.
            agentTimer.Start();

        }   //  End AgentTimer

        //*****************************************************************
        public AgentTimer(double delay)
        {
            // delay is in milliseconds, so 60000 ticks once a minute.
            interval = delay;
            agentTimer = new System.Timers.Timer(delay);
            //  set the handler
            agentTimer.Elapsed += new System.Timers.ElapsedEventHandler(agentTimer_Elapsed);
            // Elapsed, and so TimerAction, runs on a thread-pool thread, so a GUI subscriber has
            // to marshal to its UI thread before touching controls.
            agentTimer.Start();
        }   //  End AgentTimer


        //***************************************************************************
        public void agentTimer_Elapsed(object o, ElapsedEventArgs e)
        {

            //  This is a hook for the timer listener in the GUI


            if (TimerAction != null)
                TimerAction();

        }   //  End agentTimer_Elapsed
    }   //  End class AgentTimer

    //*****************************************************************
    public class AgentComponent
    {
        /// <summary>
        /// Both events are raised without a null check, so a subscriber must be attached before any
        /// call that triggers them, or the raise throws NullReferenceException.
        /// </summary>
        public event DoAgentItem ChangeContent;
        public event ContentReady ContentDisplayReady;

        public ArrayList AgentTimers;

        private string email = "";
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                try
                {
                    // The field is set before the registry write, so if opening the key fails, for
                    // example OpenSubKey returning null, the exception is swallowed and the new
                    // value lasts only for this run.
                    email = value;
                    RegistryKey mySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                    // CreateSubKey opens the key if it exists and creates it otherwise, so the
                    // first write also builds the path.
                    RegistryKey myCompanyKey = mySoftware.CreateSubKey("AlriRo Media");
                    RegistryKey myAppKey = myCompanyKey.CreateSubKey("ZalsaLin");
                    myAppKey.SetValue("Email", value);
                    myAppKey.Close();
                }
                catch { }
            }
        }
        private string password = "";
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                try
                {
                    password = value;
                    RegistryKey mySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                    RegistryKey myCompanyKey = mySoftware.CreateSubKey("AlriRo Media");
                    RegistryKey myAppKey = myCompanyKey.CreateSubKey("ZalsaLin");
                    // Stored through Protect, so the registry holds base64 text; the constructor
                    // reverses it with Unprotect.
                    myAppKey.SetValue("Password", Protect(value));
                    myAppKey.Close();
                }
                catch { }
            }
        }
        private bool showToast = true;
        public bool ShowToast
        {
            get
            {
                return showToast;
            }
            set
            {
                try
                {
                    showToast = value;
                    RegistryKey mySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                    RegistryKey myCompanyKey = mySoftware.CreateSubKey("AlriRo Media");
                    RegistryKey myAppKey = myCompanyKey.CreateSubKey("ZalsaLin");
                    // SetValue stores a bool as its string form, "True" or "False", which is why
                    // the constructor reads it back with Boolean.Parse.
                    myAppKey.SetValue("ShowToast", value);
                    myAppKey.Close();
                }
                catch { }
            }
        }
        private bool playSound = true;
        public bool PlaySound
        {
            get
            {
                return playSound;
            }
            set
            {
                try
                {
                    playSound = value;
                    RegistryKey mySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                    RegistryKey myCompanyKey = mySoftware.CreateSubKey("AlriRo Media");
                    RegistryKey myAppKey = myCompanyKey.CreateSubKey("ZalsaLin");
                    myAppKey.SetValue("PlaySound", value);
                    myAppKey.Close();
                }
                catch { }
            }
        }
        private string programID = "";
        public string ProgramID
        {
            get
            {
                return programID;
            }
            set
            {
                try
                {
                    programID = value;
                    RegistryKey mySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                    RegistryKey myCompanyKey = mySoftware.CreateSubKey("AlriRo Media");
                    RegistryKey myAppKey = myCompanyKey.CreateSubKey("ZalsaLin");
                    myAppKey.SetValue("ProgramID", value);
                    myAppKey.Close();
                }
                catch { }
            }
        }

        //  The password is kept encrypted for the current user, not as plain text.
        static string Protect(string value)
        {
            // UTF-8 bytes go through DPAPI in current-user scope with no extra entropy, then are
            // base64-encoded to fit a string registry value.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }
        static string Unprotect(string value)
        {
            // Inverse of Protect; input not produced by Protect for this user makes
            // FromBase64String or ProtectedData.Unprotect throw.
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
        }

        public bool isConnected = false;
        public bool newData = false;

        public ServiceDescription.ServiceDescription serviceDescription;

        public ContentItem[] adContent;
        public ContentItem[] serviceContent;
        /// <summary>
        /// Copied from the last non-null ServiceUpdate and left unchanged when checkForUpdates gets
        /// null.
        /// </summary>
        public double nextCheck;

        public AgentComponent()
        {
            serviceDescription = new ServiceDescription.ServiceDescription();
            try
            {
                RegistryKey mySoftware = Registry.CurrentUser.OpenSubKey("Software", true);
                RegistryKey myCompanyKey = mySoftware.CreateSubKey("AlriRo Media");
                RegistryKey myAppKey = myCompanyKey.CreateSubKey("ZalsaLin");
                if (myAppKey != null)
                {
                    string[] appKeys = myAppKey.GetValueNames();
                    // An empty value list marks a first run: defaults are written, and the fields
                    // keep their matching initial values.
                    if (appKeys.Length == 0)
                    {
                        myAppKey.SetValue("Email", "");
                        myAppKey.SetValue("Password", Protect(""));
                        myAppKey.SetValue("ShowToast", true);
                        myAppKey.SetValue("PlaySound", true);
                        myAppKey.SetValue("ProgramID", "");
                    }
                    else
                    {
                        // These reads share one try in this order, so one failure stops the rest:
                        // if Password is missing, Unprotect(null) throws and email, flags and
                        // program ID keep their defaults even if stored.
                        password = Unprotect((string)myAppKey.GetValue("Password"));
                        email = (string)myAppKey.GetValue("Email");
                        showToast = Boolean.Parse((string)myAppKey.GetValue("ShowToast"));
                        playSound = Boolean.Parse((string)myAppKey.GetValue("PlaySound"));
                        programID = (string)myAppKey.GetValue("ProgramID");
                    }
                    myAppKey.Close();
                }
            }
            catch { }
        }


        //  Component Initialization
        //*****************************************************************
        public void initEvents()
        {
            // Must run before loadService or checkForUpdates so the handlers below fill adContent
            // and serviceContent; calling it twice attaches each handler twice.
            serviceDescription.ChangeData += new ChangeServiceData(serviceDescription_ChangeData);
            serviceDescription.DataReady += new ChangeServiceData(serviceDescription_DataReady);
        }

        //  Component Logic
        //*****************************************************************
        public bool checkConnection(string programId)
        {
            isConnected = serviceDescription.checkConnection(programId);
            return isConnected;
        }

        //*****************************************************************
        void serviceDescription_ChangeData(ServiceDescription.ServiceData d)
        {
            // ServiceData is qualified because this namespace declares its own empty ServiceData
            // class. Both arrays are replaced before ChangeContent fires, so listeners read the
            // new content.
            adContent = d.AdContent;
            serviceContent = d.ServiceContent;
            ChangeContent("Data");
        }

        //****************************************************************
        public void loadService(string programId)
        {
            // Cleared before the request; this call returns nothing, so the content fields change
            // only when the service raises one of the events handled here.
            newData = false;
            serviceDescription.loadService(programId);
        }

        //****************************************************************
        public void checkForUpdates(string programId)
        {
            // A null result counts as no update. When Updated is true ChangeContent fires, but
            // this method does not refresh adContent or serviceContent itself.
            ServiceUpdate sUpdate = serviceDescription.checkForUpdates(programId);
            if (sUpdate != null)
            {
                newData = sUpdate.Updated;
                nextCheck = sUpdate.NextCheck;
                if (newData == true)
                {
                    ChangeContent("Data");
                }
            }
            else
            {
                newData = false;
            }
        }   

        //*****************************************************************
        public string getProgramId(string email, string password)
        {
            // The field is set first, then the property setter assigns it again and writes it to
            // the registry, so a fetched ID is reloaded by the constructor next time.
            programID = serviceDescription.getProgramId(email, password);
            ProgramID = programID;
            return ProgramID;
        }
        void serviceDescription_DataReady(ServiceDescription.ServiceData d)
        {
            adContent = d.AdContent;
            serviceContent = d.ServiceContent;
            // Raised only after both arrays are replaced, so subscribers see the loaded content.
            ContentDisplayReady();
        }
    }

    //***********************************************************************
    public sealed class ServiceData
    {
    }

}
