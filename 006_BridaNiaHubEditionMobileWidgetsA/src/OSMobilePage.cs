/*
 * A mobile page that lets outside callers read and write its ViewState by key; a key never set
 * reads back as null. View-state objects are converted to and from strings with a new
 * ObjectStateFormatter on each call.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;

namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	public class OSMobilePage : MobilePage 
	{
		public void SetInViewState(String key, Object obj)
		{
			ViewState[key] = obj;
		}

		public Object GetFromViewState(String key)
		{
			return ViewState[key];
		}

		protected virtual String SerializeViewState(Object viewState)
		{
			ObjectStateFormatter formatter = new ObjectStateFormatter();
			return formatter.Serialize(viewState);
		}
		
		protected virtual Object DeserializeViewState(String viewState)
		{
			ObjectStateFormatter formatter = new ObjectStateFormatter();
			return formatter.Deserialize(viewState);
		}
    }
}
