using System.Web.UI;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters
{
	public class OSHtmlIteratorAdapter : HtmlControlAdapter
	{

		protected new Iterator Control
		{
			get
			{
				return (Iterator)base.Control;
			}
		}

		/// <summary>
		/// Only items whose exact type is RepeaterItem are rendered. When UseBullets is set each
		/// item is wrapped in li inside one ul.
		/// </summary>
		public override void Render(HtmlMobileTextWriter writer)
		{
			writer.EnterStyle(Style);
			if (Control.UseBullets)
			{
				writer.Write("<ul>");
			}

			foreach (Control control in Control.Controls)
			{
				if (control.GetType() == typeof(RepeaterItem))
				{
					//Validamos se é necessário acrescentar <li/>
					if (Control.UseBullets)
					{
						writer.Write("<li>");
					}

					//Como ja tratámos as tags necessárias renderizamos apenas o conteúdo
					control.RenderControl(writer);

					//Validamos se é necessário acrescentar </li>
					if (Control.UseBullets)
					{
						writer.Write("</li>");
					}
				}
			}

			if (Control.UseBullets)
			{
				writer.Write("</ul>");
			}

			writer.ExitStyle(Style, Control.BreakAfter);
		}
	}
}
