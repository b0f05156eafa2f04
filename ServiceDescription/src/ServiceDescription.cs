/*
 * Wraps the SOAP client ZalsaLinServiceDescription for callers that need content and update state
 * for a program id. Content is fetched asynchronously by loadService, and its callback raises
 * DataReady with the returned ServiceData. Update checks, connection checks and program-id lookups
 * start an asynchronous call and then block on its wait handle, so they return only after a reply
 * or a failure. Each of the four call methods builds a fresh client, stores it in the shared
 * client field, and records the outcome in isConnected rather than letting exceptions escape.
 * ServiceAuthentication makes one synchronous authentication call against a URL the caller
 * supplies.
 */
using System;
using System.Collections;

using System.Net.NetworkInformation;
using ServiceDescription;

namespace ServiceDescription
{
    /// <summary>
    /// Handler shape for both events; it receives the ServiceData that the service returned.
    /// </summary>
    public delegate void ChangeServiceData(ServiceData d);

    public class ServiceDescription
    {
        public string location;
        public ServiceDetails details;
        /// <summary>
        /// Holds the outcome of the last call to finish: true after a reply, false after a failure,
        /// and for checkConnection the service's own authentication answer.
        /// </summary>
        public bool isConnected = false;
        /// <summary>
        /// Last ServiceUpdate from checkForUpdates; a failed check leaves it unchanged.
        /// </summary>
        public ServiceUpdate updateDetails;
        /// <summary>
        /// Replaced by every call, so the callback takes its client from AsyncState instead of
        /// reading this field.
        /// </summary>
        ZalsaLinServiceDescription client;
        public event ChangeServiceData ChangeData;
        public event ChangeServiceData DataReady;

        public ServiceDescription()
        {

        }
        public void loadService(string programId)
        {
            try
            {
                client = new ZalsaLinServiceDescription();
                // The client goes with the request, so that the callback ends and disposes this
                // one even when another call has replaced the field meanwhile.
                client.BeginCheckUpdateContent(programId, loadServiceCallback, client);
            }
            catch (Exception)
            {
                isConnected = false;
            }
        }
        /// <summary>
        /// Runs when the content request completes, possibly on another thread. An exception from
        /// EndCheckUpdateContent or from a DataReady handler is caught and sets isConnected to
        /// false. The client is disposed on every path.
        /// </summary>
        public void loadServiceCallback(IAsyncResult ar)
        {
            ZalsaLinServiceDescription client = (ZalsaLinServiceDescription)ar.AsyncState;
            try
            {
                ServiceData result = client.EndCheckUpdateContent(ar);
                isConnected = true;
                // With no subscribers the event is null, so this check keeps the raise from
                // throwing.
                if (DataReady != null)
                    DataReady(result);
            }
            catch(Exception)
            {
                isConnected = false;
            }
            finally
            {
                client.Dispose();
            }
        }
        /// <summary>
        /// Turns the asynchronous update check into a blocking one. It returns the ServiceUpdate
        /// and caches it, or returns null on any failure.
        /// </summary>
        public ServiceUpdate checkForUpdates(string programId)
        {

            try
            {
                client = new ZalsaLinServiceDescription();
                IAsyncResult _ar = client.BeginisContentUpdated(programId, null, null);
                // WaitOne with no argument blocks the caller until the request completes.
                _ar.AsyncWaitHandle.WaitOne();
                ServiceUpdate result = client.EndisContentUpdated(_ar);
                updateDetails = result;
                isConnected = true;
                client.Dispose();

                return result;
            }
            catch (Exception)
            {
                isConnected = false;
                return null;
            }

        }
        /// <summary>
        /// EndAuthenticateUser already turns its own errors into false, so this catch only sees
        /// failures before it, such as building the client or starting the request.
        /// </summary>
        public bool checkConnection(string programId)
        {
            try
            {
                client = new ZalsaLinServiceDescription();
                IAsyncResult _ar = client.BeginAuthenticateUser("", "", programId, null, null);
                _ar.AsyncWaitHandle.WaitOne();
                isConnected = client.EndAuthenticateUser(_ar);
                client.Dispose();
                return isConnected;
            }
            catch (Exception)
            {
                isConnected = false;
                return isConnected;
            }
        }

        /// <summary>
        /// EndGetProgramID rethrows, so a failed reply reaches the catch and yields an empty string
        /// with isConnected false.
        /// </summary>
        public string getProgramId(string email, string password)
        {
            try
            {
                client = new ZalsaLinServiceDescription();
                string result;
                IAsyncResult _ar = client.BeginGetProgramID(email, password, "3", null, null);
                _ar.AsyncWaitHandle.WaitOne();
                result = client.EndGetProgramID(_ar);
                isConnected = true;
                client.Dispose();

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
    /// <summary>
    /// Unlike ServiceDescription, it points the client at the given URL, overriding the configured
    /// one. It keeps the answer in isAuthenticated, which starts true before any call.
    /// </summary>
    public sealed class ServiceAuthentication
    {
        public string userName;
        public string password;
        public string programID;
        public bool isAuthenticated = true;

        public bool Authenticate(string userName, string password, string authenticationURI)
        {
            ZalsaLinServiceDescription client = new ZalsaLinServiceDescription();
            client.Url = authenticationURI;
            // The programID field is sent, not a parameter. AuthenticateUser maps invocation
            // errors to false, so a failure shows up as false rather than as an exception.
            isAuthenticated = client.AuthenticateUser(userName, password, programID);
            client.Dispose();
            return isAuthenticated;
        }
    }
}
