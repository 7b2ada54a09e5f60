/*
 * Reports security as always disabled, with an empty text form.
 */
using System;

namespace Mono.XSP
{
	public class SecurityConfiguration
	{
		public bool Enabled {
			get { return false; }
		}

		public override string ToString ()
		{
			return String.Empty;
		}
	}
}
