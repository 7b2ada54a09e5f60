using System;

namespace BridaNia.HubEdition.RuntimePlatform {
	// IISAdmin.cs
	// Description: Facts about the local web server, for calls an application makes to itself
	public class IISAdmin {
		/// <summary>
		/// host[:port] of the local web server: this machine, on the ApplicationServerPort setting
		/// (no port when it is unset or 80).
		/// </summary>
		public static string GetHostName() {
			string port = Settings.Get(Settings.Configs.ApplicationServerPort);
			if (String.IsNullOrEmpty(port) || port == "80") {
				return "localhost";
			}
			return "localhost:" + port;
		}
	}
}
