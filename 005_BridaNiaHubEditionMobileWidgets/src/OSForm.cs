using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;

namespace BridaNia.HubEdition.MobileWidgets
{
	public class TimerEventArgs : EventArgs 
	{
		public string Tag;
		public TimerEventArgs( string tag )
		{
			Tag= tag;
		}
	}

	public delegate void TimerEventHandler(object sender, TimerEventArgs e);

	public class OSForm : Form
	{
		#region Timer Events
		protected static readonly object EventTimer = new object();
		
		public int Delay 
		{
			get 
			{
				object o = ViewState[ "Delay" ];
				// -1 means no timer has been set.
				return ((o == null) ? -1 : (int) o);
			}

			set 
			{
				ViewState[ "Delay" ] = value;
			}
		}

		public string DelayTag
		{
			get 
			{
				object o = ViewState[ "DelayTag" ];
				return ((o == null) ? null : (string) o);
			}

			set 
			{
				ViewState[ "DelayTag" ] = value;
			}
		}

		public event TimerEventHandler Timer 
		{
			add 
			{
				Events.AddHandler(EventTimer, value);
			}
			remove 
			{
				Events.RemoveHandler(EventTimer, value);
			}
		}
    
		protected virtual void OnTimer( TimerEventArgs e ) 
		{
			TimerEventHandler handler = (TimerEventHandler) Events[EventTimer];

			if (handler != null)
				handler(this, e);
		}
    
		public void RaiseTimer( string tag ) 
		{
			OnTimer(new TimerEventArgs(tag));
		}
		#endregion

		#region Form QueryString parameters
		protected Hashtable _queryStringParams;
		public Hashtable QueryStringParams {
			get { return _queryStringParams; }
		}

		// Safety measure: Before calculating, shim the querystring to make sure it doesn't have spid parameter
		public virtual void CalculateFormQueryStringHook(ref string querystring)
		{
			// Every "spid" parameter is cut out up to the next "&", along with any trailing "&",
			// so a session id is not added twice. A parameter whose name or value merely contains
			// "spid" stays.
			string shimmedQuerystring = querystring;
			// Remove any spid's before doing any processing to avoid duplicating spid's
			int spidIndex = ("&" + shimmedQuerystring).IndexOf("&spid=");
			while (spidIndex >= 0) {
				int nextAmpersand = shimmedQuerystring.IndexOf("&", spidIndex);
				if (nextAmpersand < 0 || nextAmpersand + 1 >= shimmedQuerystring.Length)
					shimmedQuerystring = shimmedQuerystring.Substring(0, spidIndex);
				else 
					shimmedQuerystring = shimmedQuerystring.Substring(0, spidIndex) + shimmedQuerystring.Substring(nextAmpersand+1);
				if (shimmedQuerystring.EndsWith("&"))
					shimmedQuerystring = shimmedQuerystring.Substring(0,shimmedQuerystring.Length -1);
				spidIndex = ("&" + shimmedQuerystring).IndexOf("&spid=");
			}

			querystring = shimmedQuerystring;

			// Put my own parameters in the form querystring
			if (_queryStringParams.Keys.Count > 0) {
				// Adds the form's own parameters with "&" only between items. Values are not
				// URL-encoded, and Hashtable order is not fixed.
				bool noParams = (querystring.Length == 0);
				foreach (string key in _queryStringParams.Keys) {
					if (!noParams)
						querystring += "&";
					else 
						noParams = false;
					querystring += key + "=" + _queryStringParams[key].ToString();
				}
			}
		}
		#endregion

		public OSForm() {
			this._queryStringParams = new Hashtable();
		}
	}
}
