/*
 * Overrides the template directory with the directory of the requested page, so "/app/page.aspx"
 * gives "/app", and a page at the root gives "/".
 */
using System;
using System.Web;

namespace BridaNia.HubEdition.MobileWidgets {
	public class Link : System.Web.UI.MobileControls.Link {
		public Link(){}

		public override String TemplateSourceDirectory {
			get { 				
				String templateSourceDirectory = HttpContext.Current.Request.FilePath;
				templateSourceDirectory = templateSourceDirectory.Substring(0, templateSourceDirectory.LastIndexOf('/'));
				if(templateSourceDirectory.Length == 0)
					templateSourceDirectory = "/";

				return templateSourceDirectory;
			}
		}
	}
}
