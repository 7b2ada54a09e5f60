using System;
using System.Security.Cryptography;
using System.Text;

namespace BridaNia.HubEdition.RuntimePlatform {
	// RandomHelper.cs
	// Description: Random values from a cryptographic generator
	public class RandomHelper {
		private const string Digits = "0123456789";
		private const string Alphanumerics = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
		private static RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider();

		/// <summary>
		/// A password of length characters: letters and digits when alphanumeric, else digits.
		/// </summary>
		public static string GeneratePassword(int length, bool alphanumeric) {
			string chars = alphanumeric ? Alphanumerics : Digits;
			byte[] random = new byte[Math.Max(length, 0) * 4];
			lock (generator) {
				generator.GetBytes(random);
			}
			StringBuilder password = new StringBuilder(Math.Max(length, 0));
			for (int i = 0; i < length; i++) {
				password.Append(chars[(int) (BitConverter.ToUInt32(random, i * 4) % (uint) chars.Length)]);
			}
			return password.ToString();
		}
	}
}
