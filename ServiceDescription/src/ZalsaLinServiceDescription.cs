/*
 * Declares the SOAP client proxy and the XML-serialized types that its replies carry.
 * ZalsaLinServiceDescription derives from SoapHttpClientProtocol and exposes four operations, each
 * as a blocking method plus a Begin/End pair. Begin sends the request with the caller's callback
 * and state, and End collects the reply and casts its first value. The blocking methods and most
 * Begin/End methods return a fallback value on error: false, an empty string or null.
 * EndGetProgramID, BeginCheckUpdateContent, EndCheckUpdateContent and EndisContentUpdated rethrow
 * instead, so ServiceDescription can mark the service not connected.
 */
namespace ServiceDescription {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    /// <remarks/>
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="ZalsaLinServiceDescriptionSoap", Namespace="http://tempuri.org/")]
    public class ZalsaLinServiceDescription : SoapHttpClientProtocol {
        
        /// <remarks/>
        public ZalsaLinServiceDescription() {
            // The app setting keyed by this class's full name overrides the built-in endpoint. A
            // missing key reads as null and falls through to the default.
            string urlSetting = System.Configuration.ConfigurationManager.AppSettings["ServiceDescription.ZalsaLinServiceDescription"];
            if ((urlSetting != null)) {
                this.Url = urlSetting;
            }
            else {
                // Default endpoint when no setting exists; a caller may still replace Url after
                // construction, as ServiceAuthentication does.
                this.Url = "https://www.contentservice.example/mb3/servicedescriptions.asmx";
            }
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/AuthenticateUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public bool AuthenticateUser(string userName, string password, string progId) {
			try {
				// Invoke sends the named operation with its arguments in the order the service
				// declares, and returns the reply's output values with the return value at index
				// 0.
				object[] results = this.Invoke("AuthenticateUser", new object[] {
						userName,
						password,
						progId});
				// If the reply is not a bool, the cast throws, and the catch turns that into false
				// too.
				return ((bool)(results[0]));
			} catch (Exception) {
				return false;
			}
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAuthenticateUser(string userName, string password, string progId, System.AsyncCallback callback, object asyncState) {
			try {
				// The callback and state pass through unchanged, so the callback later finds
				// asyncState as IAsyncResult.AsyncState.
				return this.BeginInvoke("AuthenticateUser", new object[] {
						userName,
						password,
						progId}, callback, asyncState);
			} catch (Exception) {
				// Callers get null instead of an IAsyncResult when the request cannot be started.
				return null;
			}
        }
        
        /// <remarks/>
        public bool EndAuthenticateUser(System.IAsyncResult asyncResult) {
			try {
				// EndInvoke waits for the request that asyncResult came from and returns its reply
				// values; a fault raised by the service is thrown here.
				object[] results = this.EndInvoke(asyncResult);
				return ((bool)(results[0]));
			} catch (Exception) {
				// Any error, including a service fault, reads as not authenticated.
				return false;
			}
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/GetProgramID", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetProgramID(string userName, string Password, string MACAddress) {
			try {
				// The third argument travels as the MACAddress parameter with whatever value the
				// caller passes.
				object[] results = this.Invoke("GetProgramID", new object[] {
						userName,
						Password,
						MACAddress});
				return ((string)(results[0]));
			} catch (Exception) {
				// An empty string is this blocking call's failure value.
				return "";
			}
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetProgramID(string userName, string Password, string MACAddress, System.AsyncCallback callback, object asyncState) {
			try {
				return this.BeginInvoke("GetProgramID", new object[] {
						userName,
						Password,
						MACAddress}, callback, asyncState);
			} catch (Exception) {
				return null;
			}
        }
        
        /// <remarks/>
        public string EndGetProgramID(System.IAsyncResult asyncResult) {
			try {
				object[] results = this.EndInvoke(asyncResult);
				return ((string)(results[0]));
			} catch (Exception) {
				// Passed on: the caller marks the service not connected.
				throw;
			}
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/CheckUpdateContent", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ServiceData CheckUpdateContent(string ProgramId) {
			try {
				object[] results = this.Invoke("CheckUpdateContent", new object[] {
						ProgramId});
				// Failures in this blocking call come back as null.
				return ((ServiceData)(results[0]));
			} catch (Exception) {
				return null;
			}
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCheckUpdateContent(string ProgramId, System.AsyncCallback callback, object asyncState) {
			try {
				// This is the only Begin method that rethrows, so loadService catches a failed
				// start and marks the service not connected.
				return this.BeginInvoke("CheckUpdateContent", new object[] {
						ProgramId}, callback, asyncState);
			} catch (Exception) {
				// Passed on: the caller marks the service not connected.
				throw;
			}
        }
        
        /// <remarks/>
        public ServiceData EndCheckUpdateContent(System.IAsyncResult asyncResult) {
			try {
				object[] results = this.EndInvoke(asyncResult);
				// A reply of another type makes this cast throw, and the exception is passed on
				// like any other error.
				return ((ServiceData)(results[0]));
			} catch (Exception) {
				// Passed on: the caller marks the service not connected.
				throw;
			}
        }
        
        /// <remarks/>
        [SoapDocumentMethodAttribute("http://tempuri.org/isContentUpdated", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public ServiceUpdate isContentUpdated(string programId) {
			try {
				object[] results = this.Invoke("isContentUpdated", new object[] {
						programId});
				// Failures in this blocking call come back as null.
				return ((ServiceUpdate)(results[0]));
			} catch (Exception) {
				return null;
			}
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginisContentUpdated(string programId, System.AsyncCallback callback, object asyncState) {
			try {
				return this.BeginInvoke("isContentUpdated", new object[] {
						programId}, callback, asyncState);
			} catch (Exception) {
				// When checkForUpdates reads the wait handle of this null, it lands in its catch
				// and returns null.
				return null;
			}
        }
        
        /// <remarks/>
        public ServiceUpdate EndisContentUpdated(System.IAsyncResult asyncResult) {
			try {
				object[] results = this.EndInvoke(asyncResult);
				// The reply's first value is cast to ServiceUpdate; a cast failure is rethrown
				// along with other errors.
				return ((ServiceUpdate)(results[0]));
			} catch (Exception) {
				// Passed on: the caller marks the service not connected.
				throw;
			}
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ServiceData {
        
        /// <remarks/>
        public string ServiceId;
        
        /// <remarks/>
        public string ServiceLocation;
        
        /// <remarks/>
        public double NextServiceCheck;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public ContentItem[] AdContent;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable=false)]
        public ContentItem[] ServiceContent;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ContentItem {
        
        /// <remarks/>
        public string ContentURL;
        
        /// <remarks/>
        public int ContentDuration;
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ServiceUpdate {
        
        /// <remarks/>
        public bool Updated;
        
        /// <remarks/>
        public double NextCheck;
    }

}
