/*
 * A mobile TextBox with one extra setting, EmptyOK, true by default and held in a plain field
 * rather than view state.
 */
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.Adapters;

namespace BridaNia.HubEdition.MobileWidgets {
	public class OSTextBox : TextBox
	{
		protected bool _emptyOK = true;

		public bool EmptyOK {
			get { return this._emptyOK; }
			set { this._emptyOK = value; }
		}
	}
}
