/*
 * A mobile control that stores only a Value string, empty by default, and an Escape flag, false by
 * default, and writes no line break after itself.
 */
using System.ComponentModel.Design;
using System.Runtime.Serialization.Formatters;
using System.Web;
using System.Web.Caching;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.Security;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.Adapters;

namespace BridaNia.HubEdition.MobileWidgets {
	public class Expression : MobileControl { 
		private string _value = ""; 
		private bool   _escape; 

		public Expression(){
			BreakAfter = false;
		}

		public bool Escape {
			get { return _escape; }
			set { _escape = value; }
		}

		public string Value {
			get { return _value; }
			set { _value = value; }
		}
	}
}
