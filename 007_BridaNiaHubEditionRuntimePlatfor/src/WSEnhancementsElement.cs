/*
 * Holds per-web-service overrides for an endpoint URL and credentials. They are looked up by
 * service name in a Hashtable stored under "WSEnhancementsHashtable" in the request's context
 * items. getWSUrl returns the override URL or the caller's backup, setWSCredentials sets or clears
 * network credentials on a SOAP client proxy, and RefreshWSElement does both with a single lookup.
 * Passing null as elem to either overload means "look it up", so a caller cannot use null to skip
 * the lookup.
 */
using System;
using System.Collections;
using System.Web.Services.Protocols;
using System.Net;

namespace BridaNia.HubEdition.RuntimePlatform
{
    public class WSEnhancementsElement
    {
        private String _wrname;
        private String _url;
        private String _username;
        private String _password;

        public String Wrname
        {
            get { return _wrname; }
            set { _wrname = value; }
        }
        /// <summary>
        /// An empty string is stored as null, so getWSUrl falls back to backupUrl. The constructor
        /// sets the field directly and skips this mapping.
        /// </summary>
        public String Url
        {
            get { return _url; }
            set 
            { 
                if(value.Length==0)
                {
                    _url=null;
                } 
                else 
                {
                    _url = value; 
                }
            }
        }
        public String Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Returns null when the table is absent from the context or has no entry for the name.
        /// </summary>
        private static WSEnhancementsElement getElementFromContext(HeContext context, String ssWebServiceName)
        {
            Hashtable ssWSEnhancementsElements = (Hashtable)context.Context.Items["WSEnhancementsHashtable"];
            if (ssWSEnhancementsElements != null)
            {
                return (WSEnhancementsElement)ssWSEnhancementsElements[ssWebServiceName];
            }
            else return null;
        }

        public WSEnhancementsElement(String WRName, String url)
        {
            this._wrname=WRName;
            this._url=url;
        }
        /// <summary>
        /// Leaves the URL null, so this element only supplies credentials and getWSUrl returns the
        /// backup URL.
        /// </summary>
        public WSEnhancementsElement(String WRName, String username, String password)
        {
            this._wrname = WRName;
            this._username = username;
            this._password = password;
        }

        //When Enhancements are Defined
        public static String getWSUrl(HeContext context, String ssWebServiceName, String backupUrl)
        {
            return getWSUrl(context, ssWebServiceName, backupUrl, null);
        }
        public static String getWSUrl(HeContext context, String ssWebServiceName, String backupUrl, WSEnhancementsElement elem)
        {
            //Determine if we already have the element, or if we should get it from context
            if ( elem == null )
            {
                elem = getElementFromContext(context, ssWebServiceName);
            }
            // An element with a null Url yields backupUrl, the same as having no element at all.
            if (elem != null)
            {
                if (elem.Url != null)
                {
                    return elem.Url;
                }
            }
            //When not set in enviroment.config Enhacements
            return backupUrl;
        }
        public static void setWSCredentials(HeContext context, String ssWebServiceName, SoapHttpClientProtocol ws)
        {
            setWSCredentials(context, ssWebServiceName, ws, null);
        }
        public static void setWSCredentials(HeContext context, String ssWebServiceName, SoapHttpClientProtocol ws, WSEnhancementsElement elem)
        {
            //Determine if we already have the element, or if we should get it from context
            if ( elem == null )
            {
                elem = getElementFromContext(context, ssWebServiceName);
            }
            if (elem != null)
            {
                // Only Username decides; with a non-null Username, a null Password is still passed
                // through.
                if (elem.Username != null)
                {
                    //Specific Enviroment Config defined for username
                    ws.Credentials = new System.Net.NetworkCredential(elem.Username, elem.Password);
                    return;
                }
            }
            // Reached when there is no element or no username. Clearing the credentials keeps the
            // proxy from reusing credentials set by an earlier call.
            ws.Credentials = null;
        }
        public static void RefreshWSElement(HeContext context, SoapHttpClientProtocol ws, String ssWebServiceName, String backupUrl)
        {
            // One lookup serves both steps below.
            WSEnhancementsElement elem = getElementFromContext(context, ssWebServiceName);
            ws.Url = getWSUrl(context, ssWebServiceName, backupUrl, elem);
            setWSCredentials(context, ssWebServiceName, ws, elem);
        }
    }
}
