/*
 * Holds one rendered block's content string together with a Pair of writer state, both as public
 * fields.
 */
using System;
using System.Web.UI;

namespace BridaNia.HubEdition.MobileWidgets.Adapters
{

	public class MobileBlockOutputCache
	{
		
		public String Content;
		public Pair WriterState;
		
		public MobileBlockOutputCache(String Content, Pair WriterState)
		{
			this.Content = Content;
			this.WriterState = WriterState;
		}

	}
}
