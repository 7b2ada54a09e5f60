using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.ShippedAdapterSource;
using BridaNia.HubEdition.MobileWidgets;
namespace BridaNia.HubEdition.MobileWidgets.Adapters {
	
	public class OSWmlPhoneCallAdapter : WmlPhoneCallAdapter {

		/// <summary>
		/// Keeps only digits and '+' for dialing. For example "+1 (555) 010-0000" becomes
		/// "+15550100000".
		/// </summary>
		public override void Render(WmlMobileTextWriter writer) {

			String text = Control.Text;
			String phoneNumber = Control.PhoneNumber;

			// The buffer is sized to the input length, because the filtered number can never be
			// longer than the original.
			char[] newNumber = new char[phoneNumber.Length];
			Int32 j = 0;
			foreach (char c in phoneNumber)
			{
				if ((c >= '0' && c <= '9') || c == '+')
				{
					newNumber[j] = c;
					j++;
				}
			}
			String sanitizedNumber = new string(newNumber, 0, j);
			
			String finalText;
			String finalUrl;

			// Devices that cannot place calls get AlternateFormat filled with the text and the raw
			// number, linked to AlternateUrl.
			if (!Device.CanInitiateVoiceCall)
			{
				finalText = String.Format(Control.AlternateFormat,
					text, phoneNumber);
				finalUrl = Control.AlternateUrl;
			}
			else if (Device.RequiresPhoneNumbersAsPlainText)
			{
				finalText = text + " " + sanitizedNumber;
				finalUrl = String.Empty;
			}
			else
			{
				// An empty text falls back to the raw, unsanitized number for display.
				finalText = (text != String.Empty) ? text : phoneNumber;
				finalUrl = "wtai://wp/mc;" + sanitizedNumber;
			}

			writer.EnterStyle(Style);
			
			// An empty finalUrl, including an empty AlternateUrl, renders plain text with no
			// anchor.
			if (finalUrl.Length == 0)
			{
				// No destination url, just text
				writer.RenderText(finalText, Control.BreakAfter);
			}
			else
			{
				// Output anchor pointing at finalUrl
				string softkeyLabel = Control.SoftkeyLabel;
				bool labelAssigned = false;
				if (softkeyLabel.Length == 0)
				{
					labelAssigned = true;
					softkeyLabel = finalText;
				}

				// A label the writer rejects is cut to MaximumSoftkeyLabelLength, or replaced by
				// the default call label when empty.
				if (!writer.IsValidSoftkeyLabel(softkeyLabel))
				{
					if (!labelAssigned && softkeyLabel.Length > 0)
					{
						// The provided label isn't robust.  Let it be refined shorter.
						softkeyLabel = softkeyLabel.Substring(0, Device.MaximumSoftkeyLabelLength);
					}
					else
					{
						labelAssigned = true;
						if (softkeyLabel.Length > 0)
						{
							// The inherited label isn't robust, let it be refined shorter
							// since we've got nothing else to work with.
							softkeyLabel = softkeyLabel.Substring(0,
								Device.MaximumSoftkeyLabelLength);
						}
						else
						{
							// We don't really care if this call label is robust (WAP/WML
							// Phone.com's doesn't seem to be, yet it works?) Just send it
							// as is since we got nothing to work with.
							softkeyLabel = GetDefaultLabel(CallLabel);
						}
					}
				}

				RenderBeginLink(writer, finalUrl, softkeyLabel, labelAssigned, true);
				// Since all children of the PhoneCall MobileControl are literal
				// controls, just render the mixed text.
				writer.RenderText(finalText);
				RenderEndLink(writer, finalUrl, Control.BreakAfter);
			}

			writer.ExitStyle(Style);
		}
	}
}
