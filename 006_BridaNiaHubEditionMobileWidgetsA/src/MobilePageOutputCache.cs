/*
 * Holds a rendered page's content, a Guid string and a Pair of writer state, all as public fields.
 */
using System;
using System.Web.UI;

namespace BridaNia.HubEdition.MobileWidgets.Adapters {

	public class MobilePageOutputCache {
		
		public String Content;
		public String Guid;
		public Pair WriterState;
		
		public MobilePageOutputCache(String Content, String Guid, Pair WriterState)
		{
			this.Content = Content;
			this.Guid = Guid;
			this.WriterState = WriterState;
		}
	}
}
