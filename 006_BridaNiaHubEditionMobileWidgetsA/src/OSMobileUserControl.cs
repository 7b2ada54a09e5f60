/*
 * Gives user-control subclasses keyed access to their own ViewState through overridable methods;
 * reading a key never set returns null.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.SessionState;

namespace BridaNia.HubEdition.MobileWidgets.Adapters {

	public class OSMobileUserControl : MobileUserControl
	{
		protected virtual void SetInViewState(String key, Object obj)
		{
			this.ViewState[key] = obj;
		}
		
		protected virtual Object GetFromViewState(String key)
		{
			return this.ViewState[key];
		}
		
    }   
}
