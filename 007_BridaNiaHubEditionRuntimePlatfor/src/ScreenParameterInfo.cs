/*
 * A serializable holder that pairs a screen's URL and secure flag with its parameter list, each
 * stored exactly as passed to the constructor.
 */
using System;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform {
	/// <summary>
	/// Information associated to all screen parameters
	/// </summary>
	[Serializable]
	public class ScreenParameterInfo {
		public string URL = null;
		public bool Secure;
		public ArrayList ScreenParameters;

		public ScreenParameterInfo(bool secure, string url, ArrayList screenparameters) {
			this.URL = url;
			this.Secure = secure;
			this.ScreenParameters = screenparameters;
		}
	}
}
