using System;
using System.Collections;

using System.Net.NetworkInformation;
using ServiceDescription;

namespace ServiceDescription
{
    public delegate void ChangeServiceData(ServiceData d);

    public class ServiceDescription
    {
        public string location;
        public ServiceDetails details;
        public bool isConnected = false;
        public ServiceUpdate updateDetails;
        IAsyncResult _ar;
        ZalsaLinServiceDescription kc;
        public event ChangeServiceData ChangeData;
        public event ChangeServiceData DataReady;

        public ServiceDescription()
        {

        }
        public void loadService(string programId)
        {
            try
            {
                kc = new ZalsaLinServiceDescription();
                // The client goes with the request, so that the callback ends and disposes this
                // one even when another call has replaced kc meanwhile.
                kc.BeginCheckUpdateContent(programId, loadServiceCallback, kc);
            }
            catch (Exception)
            {
                isConnected = false;
            }
        }
        public void loadServiceCallback(IAsyncResult ar)
        {
            ZalsaLinServiceDescription kc = (ZalsaLinServiceDescription)ar.AsyncState;
            try
            {
                ServiceData result = kc.EndCheckUpdateContent(ar);
                isConnected = true;
                if (DataReady != null)
                    DataReady(result);
            }
            catch(Exception)
            {
                isConnected = false;
            }
            finally
            {
                kc.Dispose();
            }
        }
        public ServiceUpdate checkForUpdates(string programId)
        {

            try
            {
                kc = new ZalsaLinServiceDescription();
                IAsyncResult _ar = kc.BeginisContentUpdated(programId, null, null);
                _ar.AsyncWaitHandle.WaitOne();
                ServiceUpdate result = kc.EndisContentUpdated(_ar);
                updateDetails = result;
                isConnected = true;
                kc.Dispose();

                return result;
            }
            catch (Exception)
            {
                isConnected = false;
                return null;
            }

        }
        public bool checkConnection(string programId)
        {
            try
            {
                kc = new ZalsaLinServiceDescription();
                IAsyncResult _ar = kc.BeginAuthenticateUser("", "", programId, null, null);
                _ar.AsyncWaitHandle.WaitOne();
                isConnected = kc.EndAuthenticateUser(_ar);
                kc.Dispose();
                return isConnected;
            }
            catch (Exception)
            {
                isConnected = false;
                return isConnected;
            }
        }

        public string getProgramId(string email, string password)
        {
            try
            {
                kc = new ZalsaLinServiceDescription();
                string result;
                IAsyncResult _ar = kc.BeginGetProgramID(email, password, "3", null, null);
                _ar.AsyncWaitHandle.WaitOne();
                result = kc.EndGetProgramID(_ar);
                isConnected = true;
                kc.Dispose();

                return result;
            }
            catch (Exception)
            {
                isConnected = false;
                return "";
            }
        }
        
    }

    public class ServiceDetails
    {
        public ArrayList serviceData;
    }
    public sealed class ServiceAuthentication
    {
        public string userName;
        public string password;
        public string programID;
        public bool isAuthenticated = true;

        public bool Authenticate(string userName, string password, string authenticationURI)
        {
            ZalsaLinServiceDescription kc = new ZalsaLinServiceDescription();
            kc.Url = authenticationURI;
            isAuthenticated = kc.AuthenticateUser(userName, password, programID);
            kc.Dispose();
            return isAuthenticated;
        }
    }
}
