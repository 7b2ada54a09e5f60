/*
 * Static helpers for an ASP.NET runtime. They cover per-request counters kept in
 * HttpContext.Items, paths and file names chosen by server kind, URL escaping for redirects,
 * launching child processes and reading their output with a timeout, binary cache files on disk,
 * and database lookups for timers and eSpace references. A redirect URL goes through the app-path
 * modifier, then conversion to an absolute URI, then non-ASCII escaping, and the spid check runs
 * the same chain before it logs a target. Web-service callbacks are loaded by InitCallbackCache
 * into the application's CallbackCache, filtered and invoked by RunCallbackCache through
 * InvokeWebServiceCallback, and applied by HandleCallbackResults. The keys _ShowFeedback and
 * FeedbackHtml in application and session state link those steps, and ResetCallbackCache clears
 * them. The static constructor sets DefaultEncoding before any member is used.
 */
namespace BridaNia.HubEdition.RuntimePlatform {
	using System;
	using System.Collections;
	using System.Text;
	using System.IO;
	using System.Web;
	using System.Web.SessionState;
	using System.Net;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using BridaNia.HubEdition.RuntimePlatform.Log;
	using System.Web.UI.MobileControls;
	using System.Web.Mobile;
	using System.Diagnostics;
	using System.Xml;
	using System.Reflection;
	using System.Xml.XPath;
	using System.Xml.Xsl;
	using System.Globalization;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Data;
	using System.Net.Sockets;
	using System.Text.RegularExpressions;
	using System.Threading;

	public class RuntimePlatformUtils {
		/// <summary>
		/// Event names compared with each CallbackDefinition's CallbackName. For ApplicationStart
		/// and InvalidateCache, feedback results also go to application state instead of session
		/// state.
		/// </summary>
		public const string CALLBACK_SESSION_START = "SessionStart";
		public const string CALLBACK_SESSION_END = "SessionEnd";
		public const string CALLBACK_APPLICATION_START = "ApplicationStart";
		public const string CALLBACK_LOGIN = "Login";
		public const string CALLBACK_LOGOUT = "Logout";
		public const string CALLBACK_INVALIDATE_CACHE = "InvalidateCache";

		/// <summary>
		/// These keys name per-request values in HttpContext.Items, so every counter below starts
		/// over with each request.
		/// </summary>
		private static string RetrievedSessionSize = "RetrievedSessionSize";
		private static string RetrievedSessionRequests = "RetrievedSessionRequests";
		private static string ViewstateSize = "ViewstateSize";

		/// <summary>
		/// Set by the static constructor through InitDefaultEncoding. It encodes the path part of
		/// redirect URLs and is the fallback when UrlEncodeNonAscii gets no encoding.
		/// </summary>
		public static System.Text.Encoding DefaultEncoding;

		public static bool BooleanTrue = true;

		/// <summary>
		/// The .NET pair wraps a cookieless ASP.NET session id, as in '/(S(id))/'. SessionPrefix
		/// and SessionSuffix pick a pair, and GetSession splits a Location header on them.
		/// </summary>
		public static string SessionPrefixJava = "(";
		public static string SessionPrefixDotNET = "(S(";
		public static string SessionSuffixJava = ")";
		public static string SessionSuffixDotNET = "))";

		/// <summary>
		/// An unset value reads as 0, so callers need not initialise it. It uses
		/// HttpContext.Current, so it only works on a request thread.
		/// </summary>
		public static int GetRetrievedSessionSize() {
			if (HttpContext.Current.Items[RetrievedSessionSize] == null) {
				return 0;
			} else {
				return (int)HttpContext.Current.Items[RetrievedSessionSize];
			}
		}

		/// <summary>
		/// The context is passed in explicitly, while the other accessors always go through
		/// HttpContext.Current.
		/// </summary>
		public static void SetRetrievedSessionSize(HttpContext context, int val) {
			context.Items[RetrievedSessionSize] = val;
		}

		/// <summary>
		/// Adds to the total read through GetRetrievedSessionSize. For example, unset then +120
		/// then +30 leaves 150.
		/// </summary>
		public static void IncrementRetrievedSessionSize(int val) {
			HttpContext.Current.Items[RetrievedSessionSize] = GetRetrievedSessionSize() + val;
		}

		/// <summary>
		/// Unlike the size, an unset request count reads as 1, so the first
		/// IncrementRetrievedSessionRequests stores 2.
		/// </summary>
		public static int GetRetrievedSessionRequests() {
			if (HttpContext.Current.Items[RetrievedSessionRequests] == null) {
				return 1;
			} else {
				return (int)HttpContext.Current.Items[RetrievedSessionRequests];
			}
		}

		public static void IncrementRetrievedSessionRequests() {
			HttpContext.Current.Items[RetrievedSessionRequests] = GetRetrievedSessionRequests() + 1;
		}

		/// <summary>
		/// An unset viewstate size reads as 0. SetViewstateSize overwrites the value instead of
		/// adding to it.
		/// </summary>
		public static int GetViewstateSize() {
			if (HttpContext.Current.Items[ViewstateSize] == null) {
				return 0;
			} else {
				return (int)HttpContext.Current.Items[ViewstateSize];
			}
		}

		public static void SetViewstateSize(int val) {
			HttpContext.Current.Items[ViewstateSize] = val;
		}

		/// <summary>
		/// Carries standard output from a reader thread back to the caller. ReadOutputToEnd runs on
		/// the thread and stores the text, and GetOutput returns it once the thread has ended. The
		/// text stays empty if the read never finishes.
		/// </summary>
		private class ProcessOutputReader {
			private Process _process;
			private string _output = string.Empty;

			public ProcessOutputReader(Process process) {
				this._process = process;
			}

			public void ReadOutputToEnd() {
				_output = _process.StandardOutput.ReadToEnd();
			}

			public string GetOutput() {
				return _output;
			}
		}

		/// <summary>
		/// Builds the reader and its thread but does not start it. ReadProcessOutputToEnd starts
		/// the thread and waits on it with a timeout.
		/// </summary>
		private static ProcessOutputReader createProcessOutputReaderThread(Process process, out Thread thread) {
			ProcessOutputReader reader = new ProcessOutputReader(process);
			thread = new Thread(new ThreadStart(reader.ReadOutputToEnd));
			return reader;
		}

		/// <summary>
		/// Both names refer to the same directory name.
		/// </summary>
		public static readonly string LateLoadBinariesDirectory = "bin2";
		public static readonly string ExtensionBinariesDirectory = "bin2";

		public static bool isLoopbackAddress(string ip) {
			ip = ip.Trim();
			return ip == "127.0.0.1" || ip == "::1";
		}


		/// <summary>
		/// Runs once before the class is first used. Because IsJava returns false, DefaultEncoding
		/// becomes a UTF-8 encoding that reports a byte-order mark.
		/// </summary>
		static RuntimePlatformUtils() {
			InitDefaultEncoding(IsJava());
		}

		public static void InitDefaultEncoding(bool isJava) {
			// The constructor flag only controls the preamble that GetPreamble returns, and
			// GetBytes never adds it. Passing isJava true gives no mark; false gives one.
			DefaultEncoding = new UTF8Encoding(!isJava);
		}

		/// <summary>
		/// Utility method to check the existance of a BOM Marker.
		/// </summary>
		/// <param name="data">file contents</param>
		/// <returns>true if a BOM Mark exists in the file.</returns>
		public static bool IsDefaultEncodingString(byte[] data) {
			// An array shorter than three bytes returns false without being indexed. Otherwise the
			// first three bytes are compared in order with the UTF-8 mark.
			return data.Length > 2 &&
				data[0] == 0xef &&
				data[1] == 0xbb &&
				data[2] == 0xbf;
		}

		/// <summary>
		/// Null until the first InternalAddressIdentification call loads it. After that it holds
		/// the configured prefixes and is replaced as a whole, never changed in place.
		/// </summary>
		static ArrayList _internalIPAddresses = null;

		private static void LoadInternalIPAddresses() {
			lock (typeof(RuntimePlatformUtils)) {
				string config = Settings.Get("BridaNia.HubEdition.InternalNetwork.IPAdresses");
				if (config == null) {
					throw new Exception("Invalid or missing BridaNia.HubEdition.InternalNetwork.IPAdresses");
				}

				// The list is filled before it is published, so no reader sees it half loaded.
				ArrayList addresses = new ArrayList();
				foreach (string address in config.Split(';')) {
					if (!address.Equals(""))
						if (IPAddressValidation(address.Trim()))
							addresses.Add(address.Trim());
				}
				_internalIPAddresses = addresses;
			}
		}

		/// <summary>
		/// The JBoss directories are built by plain concatenation with the platform separator. A
		/// setting that ends in a separator gives a doubled one, and a null setting concatenates as
		/// empty, so the path starts with the separator.
		/// </summary>
		public static string JBossInstallDir {
			get {
				return Settings.Get("JBoss.InstallDir");
			}
		}
		public static string JBossLibDir {
			get {
				return (JBossInstallDir + PathSeparator+ "server" + PathSeparator + "bridania" + PathSeparator + "lib");
			}
		}
		public static string JBossClientLibDir {
			get {
				return (JBossInstallDir + PathSeparator + "client");
			}
		}
		public static string JBossDeployDir {
			get {
				return (JBossInstallDir + PathSeparator + "server" + PathSeparator + "bridania" + PathSeparator + "deploy");
			}
		}
		public static string JBossTimeStampDir {
			get {
				return (JBossInstallDir + PathSeparator + "server" + PathSeparator + "bridania" + PathSeparator + "log");
			}
		}

		public static char PathSeparatorChar {
			get {
				return System.IO.Path.DirectorySeparatorChar;
			}
		}

		/// <summary>
		/// A one-character string form of the directory separator, used for the path concatenations
		/// throughout the class.
		/// </summary>
		public static string PathSeparator {
			get {
				return "" + PathSeparatorChar;
			}
		}

		/// <summary>
		/// One separator is appended only when the path ends in none of the platform separator, a
		/// backslash or a slash, so callers can append a file name directly.
		/// </summary>
		public static string GetTemporaryDirectory() {
			string tempPath = System.IO.Path.GetTempPath();
			if (!tempPath.EndsWith(PathSeparator) && !tempPath.EndsWith("\\") && !tempPath.EndsWith("/")) {
				tempPath += PathSeparator;
			}
			return tempPath;
		}

		/// <summary>
		/// Draws GUID names until one does not exist, then creates the file empty and closes the
		/// handle at once. This reserves the name on disk while leaving the caller free to open the
		/// file. Returns the full path ending in '.tmp'.
		/// </summary>
		public static string GetTemporaryFile() {
			string filePath = "";
			do {
				filePath = GetTemporaryDirectory() + Guid.NewGuid() + ".tmp";
			} while (File.Exists(filePath));

			File.Create(filePath).Close();
			return filePath;
		}

		/// <summary>
		/// A missing directory yields an empty list, not an exception. With recursive set, each
		/// subdirectory's files follow the directory's own files, depth first. Entries are the
		/// paths that Directory.GetFiles returns.
		/// </summary>
		public static System.Collections.IList GetDirectoryFiles(string directoryPath, bool recursive) {
			ArrayList allFiles = new ArrayList();
			if (!Directory.Exists(directoryPath)) {
				return allFiles;
			}
			allFiles.AddRange(Directory.GetFiles(directoryPath));
			if (recursive) {
				foreach (string folder in Directory.GetDirectories(directoryPath)) {
					allFiles.AddRange(GetDirectoryFiles(folder, recursive));
				}
			}
			return allFiles;
		}

		/// <summary>
		/// Path.GetExtension keeps the leading dot, and the comparison is exact and case-sensitive,
		/// so entries must look like '.dll'. 'a.DLL' does not match '.dll', and a path with no
		/// extension matches only an empty entry.
		/// </summary>
		public static bool FilePathHasExtension(string filePath, ArrayList extensionsList) {
			string extension = Path.GetExtension(filePath);
			foreach (string item in extensionsList) {
				if (item == extension) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares only the file-name part, case-sensitively. For example, 'c:\x\web.config'
		/// matches an entry 'web.config'.
		/// </summary>
		public static bool FilePathHasFile(string filePath, ArrayList filesList) {
			string file = Path.GetFileName(filePath);
			foreach (string item in filesList) {
				if (item == file) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ServerKind is parsed ignoring case, so 'jboss' maps to JBoss. A missing setting falls
		/// back to IIS, and text that names no member makes Enum.Parse throw.
		/// </summary>
		public static ApplicationServerKind getServerType() {
			ApplicationServerKind defaultKind = ApplicationServerKind.IIS;
			string kind = Settings.Get("ServerKind");
			if (kind != null) {
				return (ApplicationServerKind)Enum.Parse(typeof(ApplicationServerKind), kind, true);
			}
			return defaultKind;
		}

		public static bool IsJavaServer() {
			return IsJavaServer(getServerType());
		}

		/// <summary>
		/// Only JBoss counts as a Java server; every other kind gets the .NET choices in the
		/// helpers below.
		/// </summary>
		public static bool IsJavaServer(ApplicationServerKind serverKind) {
			return (serverKind == ApplicationServerKind.JBoss);
		}

		/// <summary>
		/// Always false, so SessionPrefix, SessionSuffix and DefaultEncoding always take their .NET
		/// branch.
		/// </summary>
		public static bool IsJava() {
			return false;
		}

		public static string SessionPrefix {
			get {
				if (IsJava()) {
					return SessionPrefixJava;
				} else {
					return SessionPrefixDotNET;
				}
			}
		}

		public static string SessionSuffix {
			get {
				if (IsJava()) {
					return SessionSuffixJava;
				} else {
					return SessionSuffixDotNET;
				}
			}
		}

		/// <summary>
		/// These helpers pick extensions and folder names by server kind. For JBoss the widgets
		/// folder is 'jsp', separator, 'WebBlocks'; for other kinds it is 'Blocks', and the UI
		/// folder is empty.
		/// </summary>
		public static string GetLibFileExtension(ApplicationServerKind serverKind) {
			return IsJavaServer(serverKind) ? ".jar" : ".dll";
		}

		public static string GetUIFileExtension(ApplicationServerKind serverKind) {
			return IsJavaServer(serverKind) ? ".jsp" : ".ascx";
		}

		public static string GetLibDirectoryName(ApplicationServerKind serverKind) {
			return IsJavaServer(serverKind) ? "lib" : "bin";
		}
		public static string GetUIDirectoryName(ApplicationServerKind serverKind) {
			return IsJavaServer(serverKind) ? "jsp" : "";
		}
		public static string GetWidgetsDirectoryName(ApplicationServerKind serverKind) {
			return IsJavaServer(serverKind) ? "jsp" + PathSeparator + "WebBlocks" : "Blocks";
		}
		public static string GetCodeBehindLibSuffix() {
			return "CodeBehind";
		}
		public static string GetImagesDirectoryName(ApplicationServerKind serverKind) {
			return IsJavaServer(serverKind) ? "jsp" + PathSeparator + "img" : "img";
		}

		// ---------------------------------------------------------------------
		// GLOBALIZATION STUFF
		// ---------------------------------------------------------------------

		public static string RemoveTrailingZeros(string str, NumberFormatInfo formatInfo) {
			// Strips zeros after the decimal separator, then the separator itself if nothing
			// follows it. With '.' as the separator, '12.500' becomes '12.5' and '3.000' becomes
			// '3'. Text without a separator is returned unchanged, which keeps '100' intact, and
			// null returns null.
			if (str == null) {
				return str;
			}
			if (str.IndexOf(formatInfo.NumberDecimalSeparator) == -1) {
				return str;
			}

			int index = str.Length - 1;
			for (; str[index] == '0'; index--) ;

			// Checks whether the last kept character belongs to the separator. For '3.000' the
			// scan stops on '.', so that character is dropped as well.
			if (formatInfo.NumberDecimalSeparator.IndexOf(str[index]) != -1) {
				index--;
			}

			str = str.Substring(0, index + 1);
			return str;
		}

		// ---------------------------------------------------------------------
		// DEBUG STUFF
		// ---------------------------------------------------------------------

		/*
		 *  Used to hang the page and wait for a debuger to attach to it.
		 */
		public static void CheckAndWaitForDebugger() {
			// Waits only when Service.WaitForDebugger parses as true and
			// DBTransactionManager.BlockAccess is false. A missing or non-boolean setting counts
			// as false.
			bool wait;
			if (DBTransactionManager.BlockAccess || !Boolean.TryParse(Settings.Get("Service.WaitForDebugger"), out wait)) {
				wait = false;
			}
			if (wait) {
				// Polls once a second and holds this request thread with no time limit until a
				// debugger attaches.
				while (!System.Diagnostics.Debugger.IsAttached) {
					System.Threading.Thread.Sleep(1000);
				}
			}
		}

		public static string JavaScriptEscString(string s) {
			return BuiltInFunction.EncodeJavascript(s);
		}


		// ---------------------------------------------------------------------
		// MOBILE STUFF
		// ---------------------------------------------------------------------

		public static MobilePage GetMobilePageFromControl(Control ctrl) {
			// Climbs the Parent chain from the given control. IsSubclassOf excludes the MobilePage
			// type itself, so only derived page types match, and reaching the top without one
			// returns null.
			while (ctrl != null && !(ctrl.GetType().IsSubclassOf(typeof(MobilePage)))) {
				ctrl = ctrl.Parent;
			}
			if (ctrl == null || !(ctrl.GetType().IsSubclassOf(typeof(MobilePage)))) {
				return null;
			}
			return ((MobilePage)(ctrl));
		}

		/// <summary>
		/// The '\r\n' pair is replaced first so it becomes a single space. In the other order,
		/// 'a\r\nb' would end as 'a  b' with two spaces.
		/// </summary>
		public static String ConvertCRLFToWhitespace(String text) {
			text = text.Replace("\r\n", " ");
			text = text.Replace("\n", " ");
			text = text.Replace("\r", " ");
			return text;
		}

		// ---------------------------------------------------------------------
		// EXCEL STUFF
		// ---------------------------------------------------------------------

		/*
		 * Make sure this is always in sinc with CustomTypeToExcelJet
		 */

		public static string CustomTypeToExcel(string customType) {
			// Integer gives 'integer' and Date, Time and DateTime give 'datetime'. Any other name,
			// including null, falls through to 'char'.
			switch (customType) {
				case "Decimal":
					return "decimal";
				case "Integer":
					return "integer";
				case "Date":
				case "Time":
				case "DateTime":
					return "datetime";
				default: //Text, LongInteger, Binary, True/False, Email, Phone number
					return "char";
			}
		}

		/*
		 * Make sure this is always in sinc with CustomTypeToExcel
		 */

		public static string CustomTypeToExcelJet(string customType) {
			// Integer and Decimal both map to DBTYPE_R8 here, and unknown names map to
			// DBTYPE_WVARCHAR. A type added to one switch needs a matching case in the other.
			switch (customType) {
				case "Integer":
				case "Decimal":
					return "DBTYPE_R8";
				case "Date":
				case "Time":
				case "DateTime":
					return "DBTYPE_DATE";
				default: //Text, LongInteger, Binary, True/False, Email, Phone number
					return "DBTYPE_WVARCHAR";
			}
		}

		public static string ExtendedHtmlEncode(string s) {
			return BuiltInFunction.EncodeHtml(s);
		}

		/// <summary>
		/// Sends a HEAD request to the app's _ping.aspx, with a tenant segment when multitenant,
		/// and extracts the session id from the redirect. For example, Location
		/// '/app/(S(abc123))/_ping.aspx' splits on '(S(' and '))' into ['/app/', 'abc123',
		/// '/_ping.aspx'] and returns 'abc123'.
		/// </summary>
		public static string GetSession(string eSpaceName, string tenantName, bool isMultitenant) {
			string url = "";
			if (isMultitenant) {
				url = "http://" + IISAdmin.GetHostName() + "/" + eSpaceName + "/" + tenantName + "/_ping.aspx";
			} else {
				url = "http://" + IISAdmin.GetHostName() + "/" + eSpaceName + "/_ping.aspx";
			}
			HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
			req.Method = "HEAD";
			req.AllowAutoRedirect = false;
			HttpWebResponse resp = null;
			string ret = "";
			try {
				resp = (HttpWebResponse)req.GetResponse();
				// Only a 302 carries the cookieless session id; any other success or redirect
				// status returns an empty string (an error status throws a WebException in
				// GetResponse). Redirects are not followed, so the Location header can be read.
				if (resp.StatusCode == HttpStatusCode.Found) {
					string[] split = resp.Headers["Location"].Split(new string[] { SessionPrefix, SessionSuffix }, System.StringSplitOptions.None);
					// A header with more delimiter pairs, such as '/a/(S(x))/b/(S(y))/', splits
					// into more than three pieces and raises an exception.
					if (split.Length > 3) {
						throw new Exception("Result contains parenthesis... " + resp.Headers["Location"]);
					}
					ret = split[1];
				}
			} finally {
				// Closing the response frees the connection. A failure while closing is ignored so
				// that it cannot replace the result or the original exception.
				try {
					if (resp != null) resp.Close();
				} catch {
				}
			}

			return ret;
		}

		/// <summary>
		/// Reads the timer's cyclic job row in a private transaction and returns true only when
		/// Is_Running_Since is null. UpdateCyclicJob is then called for the row in the same
		/// transaction. The transaction commits only when a row was found and updated; a missing
		/// row or any exception rolls it back.
		/// </summary>
		public static bool TestAndSetTimerNextRun(HeContext heContext, string timerKey, int producerEspaceId) {
			bool ret = false;
			int tenantId;
			int eSpaceId;
			bool commit = false;
			IDbTransaction trans = DBTransactionManager.Current.GetPrivateTransaction();
			IDataReader reader = null;
			try {

				GetRunningIDs(producerEspaceId, out tenantId, out eSpaceId);
				reader = DBRuntimePlatform.GetCyclicJobInfo(trans, eSpaceId, timerKey, tenantId);
				if (reader.Read()) {
					ret = reader["Is_Running_Since"] is System.DBNull;
					int jobId = Convert.ToInt32(reader["Id"]);
					// The reader is closed before the update is issued on the same transaction,
					// because an ADO.NET connection without multiple active result sets cannot run
					// a command while a reader is open. The finally block closes the reader only
					// if it is still open.
					reader.Close();
					DBRuntimePlatform.UpdateCyclicJob(trans, jobId);
					commit = true;
				}
			} finally {
				if (reader != null && !reader.IsClosed) {
					reader.Close();
				}
				if (commit) {
					DBTransactionManager.Current.CommitTransaction(trans);
				} else {
					DBTransactionManager.Current.RollbackTransaction(trans);
				}
			}

			return ret;
		}

		/// <summary>
		/// When the producer is the running app, the ids come from AppInfo with no database access.
		/// Otherwise the tenant is looked up by eSpace id in the shared transaction, which is
		/// released even if the lookup throws.
		/// </summary>
		public static void GetRunningIDs(int producerEspaceId, out int tenantId, out int eSpaceId) {
			AppInfo app = AppInfo.GetAppInfo();
			if (app.eSpaceId == producerEspaceId) {
				tenantId = app.Tenant.Id;
				eSpaceId = app.eSpaceId;

			} else {
				IDbTransaction trans = DBTransactionManager.Current.GetTransaction();
				try {
					tenantId = DBRuntimePlatform.GetTenantIdByEspaceId(trans, producerEspaceId);
					eSpaceId = producerEspaceId;
				} finally {
					DBTransactionManager.Current.ReleaseTransaction(trans);
				}

			}
		}

		/// <summary>
		/// Different lengths return false without scanning. Otherwise the bytes are compared in
		/// order, stopping at the first difference; two empty arrays are equal.
		/// </summary>
		public static bool CompareByteArrays(byte[] arr1, byte[] arr2) {
			if (arr1.Length != arr2.Length) {
				return false;
			}
			for (int i = 0; i < arr1.Length; i++) {
				if (arr1[i] != arr2[i]) {
					return false;
				}
			}
			return true;
		}

		/* Check if the passed host is in fact an Ip/IpNet IPAddress
		 * 
		 * Notes:
		 * 1. This regular expression validates only up to 3 digits Ip's
	     * 2. Full addresses as well as partial prefixes (with or without a trailing dot) are validated by this regex
	     **/
		private static bool IPAddressValidation(string ipAddress) {
			Regex regex = new Regex(
	         @"(^(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])$)|(^(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.{0,1}$)|(^(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.{0,1}$)|(^(\d|\d\d|1\d\d|2[0-4]\d|25[0-5])\.{0,1}$)"
	         , RegexOptions.IgnoreCase | RegexOptions.Singleline
	         );
			return regex.Match(ipAddress).Success;
		}

		/* Checks if the host IPAddress passed as a parameter is internal to the platform or not.
		 * 
		 * Notes:
		 * The internal address prefixes are read from the setting BridaNia.HubEdition.InternalNetwork.IPAdresses,
		 * separated by ';'. When no prefixes are configured every address is considered internal.
	     **/
		public static bool InternalAddressIdentification(string ipAddress) {
			// Loads the prefix list on first use. An exception from loading reaches the caller.
			if (_internalIPAddresses == null) {
				LoadInternalIPAddresses();
			}
			foreach (string address in _internalIPAddresses) {
				if (ipAddress.StartsWith(address)) {
					return true;
				}
			}
			// Reached only when no prefix matched. An empty list makes every address internal, and
			// a non-empty one makes this address external.
			return _internalIPAddresses.Count == 0;
		}

		/*
		 * Patches an object that returns True/False in Bit Data (0/1), before sending it to the aspx pages.
		 */
		public static string BitToSSBoolean(object field) {
			// Convert.ToBoolean treats 0 as false and any other number as true, and it also
			// accepts 'True' or 'False' text. A null field converts to false and gives 'No'.
			if (!Convert.ToBoolean(field)) {
				return "No";
			}
			return "Yes";
		}

		/*
		 * When using CHAR field types, Oracle pads the input with whitespaces to emulate a fixed string.
		 * Also, when trimming a string with only a Space in it, it trims it into an empty string instead of leaving it as it is.
		 * So for Oracle we need a special case
		 */
		public static string TrimOracleSingleSpace(String s) {
			// Applies only on Oracle and only to exactly one space. '  ' and ' a' pass through
			// unchanged, and other databases always get the input back.
			if (DBTransactionManager.DatabaseKind == DBKind.Oracle) {
				if (s == " ") {
					return "";
				}
			}
			return s;
		}

		/*
		 * When serializing a null parameter it always disregards SOAP on params that are null
		 */
		public static string NoNull(string inStr) {
			return (inStr == null ? "" : inStr);
		}


		/*
		 * Truncate a string to a given length
		 */
		public static string Trunc(string s, int len) {
			// Returns s when it already fits: 'abc' with len 5 stays 'abc', and with len 2 it
			// becomes 'ab'.
			if (s.Length > len) {
				return s.Substring(0, len);
			} else {
				return s;
			}
		}

		/*
		 * Gets the tool that the compiler will use
		 */
		public static string getJavaCompilerTool() {
			string java_tool = "";
			// When the setting is 'javaVM', a full java command line is built. It holds the java
			// binary under the java.home environment variable, a heap limit in megabytes from
			// CompilerService.maxMemory, a quoted classpath, a log4j configuration file and the
			// compiler's main class. Any other value is returned unchanged as the tool to run.
			string compilerType = Settings.Get("CompilerService.omlCompiler");  // valores possíveis: (javaVM | jdk)
			                                                            
			if (compilerType.Equals("javaVM")) { 
				StringBuilder retVal = new StringBuilder();

				// usar java da jre do nó corrente - "java.home"
				retVal.Append(System.Environment.GetEnvironmentVariable("java.home"));
				retVal.Append(PathSeparator);
				retVal.Append("bin");
				retVal.Append(PathSeparator);
				retVal.Append("java");
				retVal.Append(" -Xmx"+Settings.Get("CompilerService.maxMemory")+"m -classpath \"");
				
				// A trailing separator is added so file names can be appended directly. An unset
				// directory gives an empty prefix, so the jars and the properties file are named
				// relative to the working directory.
				string prop_dir = Settings.Get("BridaNia.HubEdition.PropertiesDir");
				if (prop_dir != null) {
					if (! ( prop_dir.EndsWith(PathSeparator) ) ) {
						prop_dir += PathSeparator;
					}
				} else {
					prop_dir = ""; //in windows the properties file will be in compiler current directory
				}
				// Classpath entries are joined with the path.separator environment variable, and
				// every entry, the last included, is followed by one.
				string envPathSeparator = System.Environment.GetEnvironmentVariable("path.separator");
				retVal.Append(prop_dir);
				retVal.Append("oshecomp.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(prop_dir);
				retVal.Append("bridania.hubedition.common.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(prop_dir);
				retVal.Append("bridania.hubedition.runtimeplatform.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(prop_dir);
				retVal.Append("compilerservicestubs.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(prop_dir);
				retVal.Append("bridania.hubedition.webwidgets.jar");
				retVal.Append(envPathSeparator);

				// Each library jar comes from JBossLibDir by concatenation, and the order of the
				// appends is the classpath order.
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("xml-apis.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("xercesImpl.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("serializer.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("resolver.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("ojdbc14.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("jtds-1.0.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("commons-httpclient-3.0-rc3.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("commons-codec-1.3.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("axis.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("wsdl4j-1.5.1.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("commons-logging.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("commons-logging-1.0.4.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("jaxen-1.1-beta-8.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("jboss-j2ee.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("gnu-regexp-1.1.4.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("poi-2.5.1.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("stax-1.2.0_rc1-dev.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("stax-api-1.0.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("log4j.jar");
				retVal.Append(envPathSeparator);

				// override versions where appropriate
				retVal.Append(JBossClientLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("jboss-common-client.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossClientLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("jboss-client.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossClientLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("jbossall-client.jar");
				retVal.Append(envPathSeparator);
				retVal.Append(JBossClientLibDir);
				retVal.Append(PathSeparator);
				retVal.Append("log4j.jar");
				retVal.Append(envPathSeparator);
				// Closes the quote opened after -classpath, so directories containing spaces stay
				// in one argument.
				retVal.Append("\"");
				retVal.Append(" -Dlog4j.configuration=\"");
				retVal.Append(prop_dir);
				retVal.Append("oshecomp.properties\"");
				retVal.Append(" bridania.hubedition.compiler.Compiler");
				java_tool = retVal.ToString();
			} else {
				java_tool = compilerType; 
			}
			return java_tool;
		}

		/// <summary>
		/// Starts the command with no window and shell execution off, which output redirection
		/// requires, and returns the running process. The caller must drain the output, for
		/// instance with ReadProcessOutputToEnd, or a full pipe can stall the child. A null path
		/// keeps the current working directory.
		/// </summary>
		public static Process LaunchProcess(string command, string commandParams, string path) {
			Process process = new Process();
			process.StartInfo = new ProcessStartInfo(command, commandParams);
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.CreateNoWindow = true;
			// Both streams are redirected; ReadProcessOutputToEnd drains standard error as well.
			process.StartInfo.RedirectStandardOutput = true;
			process.StartInfo.RedirectStandardError = true;
			if (path != null) {
				process.StartInfo.WorkingDirectory = path;
			}
			process.Start();

			return process;
		}

		/// <summary>
		/// This overload redirects nothing and leaves shell execution at its default. The hidden
		/// flag only suppresses the window and the error dialog.
		/// </summary>
		public static Process LaunchProcess(string command, string commandParams, bool hidden) {
			Process process = new Process();
			process.StartInfo = new ProcessStartInfo(command, commandParams);
			if (hidden) {
				process.StartInfo.CreateNoWindow = true;
				process.StartInfo.ErrorDialog = false;
			}
			process.Start();

			return process;
		}

		/// <summary>
		/// Waits up to maxTime milliseconds. True means the process exited in time; false means it
		/// is still running and has not been stopped.
		/// </summary>
		public static bool ProcessEnded(Process process, int maxTime) {
			return process.WaitForExit(maxTime);
		}

		/// <summary>
		/// Only spaces are escaped here; other characters are left to UrlEncodeNonAscii.
		/// </summary>
		private static string UrlEncodeSpaces(string str) {
			if (str != null && str.IndexOf(' ') >= 0)
				str = str.Replace(" ", "%20");
			return str;

		}

		/// <summary>
		/// Encodes the text to bytes and escapes each byte of 0x80 or above as '%xx' in lowercase
		/// hex, leaving ASCII bytes as they are. For example, 'é' in UTF-8 becomes '%c3%a9'. Null
		/// or empty input is returned unchanged, and a null encoding falls back to DefaultEncoding.
		/// </summary>
		private static string UrlEncodeNonAscii(string str, Encoding e) {
			if (str == null || str.Length == 0)
				return str;

			if (e == null)
				e = DefaultEncoding;

			byte[] bytes = e.GetBytes(str);
			bytes = UrlEncodeBytesToBytesInternalNonAscii(bytes, 0, bytes.Length, false);
			// After escaping, every byte is ASCII, so decoding as ASCII loses nothing.
			return Encoding.ASCII.GetString(bytes);
		}

		/// <summary>
		/// The first pass counts bytes with the high bit set so the output can be sized exactly,
		/// since each such byte grows by two characters. Three bytes with one high byte give an
		/// array of five. With no high bytes and alwaysCreateReturnValue false, the input array
		/// itself is returned.
		/// </summary>
		private static byte[] UrlEncodeBytesToBytesInternalNonAscii(byte[] bytes, int offset, int count, bool alwaysCreateReturnValue) {
			int unsafeCount = 0;
			int i;

			for (i = 0; i < count; i++) {
				if ((bytes[offset + i] & 0x80) != 0)
					unsafeCount++;
			}

			if (!alwaysCreateReturnValue && unsafeCount == 0)
				return bytes;

			byte[] expandedBytes = new byte[count + (unsafeCount * 2)];
			int pos = 0;

			for (i = 0; i < count; i++) {
				byte b = bytes[offset + i];

				if ((bytes[offset + i] & 0x80) == 0) {
					expandedBytes[pos] = b;
					pos++;
				} else {
					expandedBytes[pos] = (byte)'%';
					pos++;
					// Writes the high nibble, then the low nibble; 0xC3 becomes 'c' then '3'.
					expandedBytes[pos] = (byte)RuntimePlatformUtils.IntToHex((b >> 4) & 0xf);
					pos++;
					expandedBytes[pos] = (byte)RuntimePlatformUtils.IntToHex(b & 0x0f);
					pos++;
				}
			}

			return expandedBytes;
		}

		/// <summary>
		/// Maps 0–9 to '0'–'9' and 10–15 to 'a'–'f'; for example, 11 gives 'b'.
		/// </summary>
		private static char IntToHex(int n) {
			if (n <= 9)
				return (char)(n + '0');
			else
				return (char)(n - 10 + 'a');
		}

		/// <summary>
		/// The part before '?' is escaped with DefaultEncoding and its spaces become '%20'. The
		/// query keeps its spaces and is escaped with the request's content encoding, so '/a
		/// b/x?q=c d' becomes '/a%20b/x?q=c d'.
		/// </summary>
		private static string UrlEncodeRedirect(string url) {
			HttpRequest request = HttpContext.Current.Request;
			int iqs = url.IndexOf('?');
			if (iqs >= 0) {
				if (request != null) {
					Encoding encoding = request.ContentEncoding;
					url = UrlEncodeSpaces(UrlEncodeNonAscii(url.Substring(0, iqs), DefaultEncoding)) +
					                       UrlEncodeNonAscii(url.Substring(iqs), encoding);
				}
			} else {
				url = UrlEncodeSpaces(UrlEncodeNonAscii(url, DefaultEncoding));
			}
			return url;

		}

		private static string ConvertToFQRU(string url, bool convert) {
			if (convert) {
				HttpRequest request = HttpContext.Current.Request;
				url = new Uri(request.Url, url).AbsoluteUri;
			}
			return url;
		}

		/// <summary>
		/// Formats each frame as ' at Namespace.Type.Method(Type name, ...)', adding ' in file:line
		/// N' when file information exists. Frames are separated by newlines with none after the
		/// last. A method without a declaring type shows only its name.
		/// </summary>
		public static string GetPrettyStackTrace(StackTrace st) {
			string newLine = Environment.NewLine;
			StringBuilder sb = new StringBuilder(0xff);
			for (int i = 0; i < st.FrameCount; i++) {
				StackFrame frame = st.GetFrame(i);
				sb.Append(" at ");
				MethodBase method = frame.GetMethod();
				Type type = method.DeclaringType;
				if (type != null) {
					string nspace = type.Namespace;
					if (nspace != null) {
						sb.Append(nspace);
						if (sb != null) {
							sb.Append(".");
						}
					}
					sb.Append(type.Name);
					sb.Append(".");
				}
				sb.Append(method.Name);
				sb.Append("(");
				ParameterInfo[] parameters = method.GetParameters();
				for (int j = 0; j < parameters.Length; j++) {
					string typeName = "<UnknownType>";
					if (parameters[j].ParameterType != null) {
						typeName = parameters[j].ParameterType.Name;
					}
					sb.Append(((j != 0) ? ", " : "") + typeName + " "
						+ parameters[j].Name
						);

				}
				sb.Append(")");
				// A frame with an unknown offset gets no location. File and line appear only when
				// the StackTrace was built with file information, as CheckURLForInvalidSPID does.
				if (frame.GetILOffset() != -1) {
					string fileName = frame.GetFileName();
					if (fileName != null) {
						sb.Append(
								" in "
								+ fileName
								+ ":line "
								+ frame.GetFileLineNumber()
								);
					}
				}
				if (i != st.FrameCount - 1) {
					sb.Append(newLine);
				}
			}
			return sb.ToString();
		}


		/// <summary>
		/// Runs the URL through the same steps RedirectToExternalPage uses for its Location header,
		/// then reads the spid query value. When that value contains a comma, an error log entry is
		/// written with both URLs and the caller's stack. Any failure, including one while logging,
		/// is swallowed so the redirect goes on.
		/// </summary>
		public static void CheckURLForInvalidSPID(string url) {
			try {
				string urlDest = url;
				urlDest = HttpContext.Current.Response.ApplyAppPathModifier(urlDest);
				urlDest = ConvertToFQRU(urlDest, true);
				urlDest = UrlEncodeRedirect(urlDest);
				UriBuilder b = new UriBuilder(urlDest);
				string query = b.Query;
				if (query != null && query.StartsWith("?")) {
					query = query.Substring(1);
				}
				OSHttpValueCollection extras = new OSHttpValueCollection(query, true, true, System.Text.Encoding.Default);
				if (extras["spid"] != null) {
					string spid = extras["spid"].ToString();                                        
					if (spid.IndexOf(",") >= 0) {
                        // Skipping one frame leaves this method out of the logged stack, and true
                        // adds file and line information.
                        string stackTrace = RuntimePlatformUtils.GetPrettyStackTrace(new StackTrace(1, true));
						AppInfo app = AppInfo.GetAppInfo();
						HeContext context = app.OsContext;
						DateTime currentTime = DateTime.Now;
						string sessionId = context.Session.SessionID;
						int eSpaceId = app.eSpaceId;
						int tenantId = app.Tenant.Id;
						int userId = context.Session.UserId;
						string message = "Invalid SPID URL found";
						string details = "Original Url : " + url +
						                 "\nFull Url : " + urlDest +
						                 "\nStack Trace : \n" + stackTrace;
						ErrorLog.StaticWrite(currentTime, sessionId, eSpaceId, tenantId, userId, message, details, "RuntimePlatform");
					}
				}
			} catch {
			}
		}

		/*
		 * Redirects to an external web page
		 */
		public static void RedirectToExternalPage(string url, bool endResponse) {
			// Picks the redirect form from the mobile browser capabilities. WML devices that
			// report neither 303 nor postback 302 support get a status-200 WML deck that navigates
			// on entry. All other browsers, including every non-mobile one, get a 303 or 302 with
			// a Location header and a short HTML body.
			HttpResponse response = HttpContext.Current.Response;
			HttpRequest request = HttpContext.Current.Request;
			bool supportsCacheControlMetaTag = false;
			bool needsWmlRedirectionFix = false;
			bool needsPrivateCacheForRedirect = false;
			bool supports303 = false;
			bool supports302 = false;
			// Capability values count only when they equal the text 'true'; missing entries leave
			// the flags false.
			if (request.Browser is MobileCapabilities) {
				MobileCapabilities mc = (MobileCapabilities)HttpContext.Current.Request.Browser;
				supportsCacheControlMetaTag = mc.SupportsCacheControlMetaTag;
				if (mc["supportsRedirectWithHttp303"] == "true") {
					supports303 = true;
				}
				if (mc["supportsPostbackRedirectWithHttp302"] == "true") {
					supports302 = true;
				}
				if (mc["needsPrivateCacheForRedirect"] == "true") {
					needsPrivateCacheForRedirect = true;
				}
				if (!supports303 && !supports302) {
					if (mc.PreferredRenderingType.StartsWith("wml")) {
						needsWmlRedirectionFix = true;
					}
				}
			}

			// The item is removed and the response cleared before anything is written, so earlier
			// output and that flag do not carry into the redirect.
			HttpContext.Current.Items.Remove("_disallowRedirection");
			response.Clear();

			CheckURLForInvalidSPID(url);

			// The WML deck only HTML-encodes the URL as given. It skips the app-path, absolute-URL
			// and escaping steps that the header path applies.
			if (needsWmlRedirectionFix) {
				response.StatusCode = 200;
				response.StatusDescription = "OK";
				if (needsPrivateCacheForRedirect) {
					response.CacheControl = "private";
				} else {
					response.CacheControl = "no-cache";
				}
				response.ContentType = "text/vnd.wap.wml";
				response.Write("<?xml version='1.0'?>\r\n");
				response.Write("<!DOCTYPE wml PUBLIC '-//WAPFORUM//DTD WML 1.1//EN' 'http://www.wapforum.org/DTD/wml_1.1.xml'>\r\n");
				response.Write("<wml><head>\r\n");
				if (supportsCacheControlMetaTag) {
					response.Write("<meta http-equiv=\"Cache-Control\" content=\"max-age=0\" />\r\n");
				}
				response.Write("</head>\r\n");
				response.Write("<card id=\"moved\" title=\"Object moved\">\r\n");
				response.Write("<onevent type=\"onenterforward\">\r\n");
				response.Write("<go href=\"" + HttpUtility.HtmlEncode(url) + "\"/>\r\n");
				response.Write("</onevent>\r\n");
				response.Write("<onevent type=\"onenterbackward\">\r\n");
				response.Write("<prev/>\r\n");
				response.Write("</onevent>\r\n");
				response.Write("<p>Object has moved to <anchor title=\"Link\">" +
					HttpUtility.HtmlEncode(url) +
					"<go href=\"" + HttpUtility.HtmlEncode(url) +
					"\"></go></anchor></p>\r\n");
				response.Write("</card>\r\n");
				response.Write("</wml>\r\n");
			} else {
				if (supports303) {
					response.StatusCode = 303;
				} else {
					response.StatusCode = 302;
				}
				// The order matters: the app-path modifier acts on the URL as given, the result is
				// made absolute against the request, and only then is non-ASCII text escaped for
				// the header.
				url = response.ApplyAppPathModifier(url);
				url = ConvertToFQRU(url, true);
				url = UrlEncodeRedirect(url);
				response.StatusDescription = "Found";
				response.AddHeader("Location", url);
				// Private caching is used only for devices that ask for it; all others get
				// no-cache so the redirect is not reused from a cache.
				if (needsPrivateCacheForRedirect) {
					response.CacheControl = "private";
				} else {
					response.CacheControl = "no-cache";
				}
				response.Write("<html><head><title>No title</title></head><body><h2>Object moved to <a href='" + HttpUtility.HtmlEncode(url) + "'>here</a>.</h2></body></html>\r\n");
			}

			// Response.End ends the request by throwing ThreadAbortException, so nothing after
			// this call in the caller runs when endResponse is true.
			if (endResponse) {
				response.Flush();
				response.End();
			}
		}

		/// <summary>
		/// The file path is path + filename + '.cache' joined directly, so path must end in a
		/// separator; 'c:\data\' and 'state' give 'c:\data\state.cache'. A missing file and any
		/// open or deserialize error raise the same HEMessageException with code 2063. The stream
		/// is closed in every case.
		/// </summary>
		public static object ReadPersistentData(string path, string filename) {
			string filepath = path + filename + ".cache";

			string fullPath = Path.GetFullPath(filepath);
			if (!File.Exists(fullPath)) {
				HEMessage loadExceptionMsg = new HEMessage("PersistenceCacheReadError", "Internal Error", "Could not load persistence information file '" + fullPath + "'", 2063, "", HEMessageType.Error, true);
				throw new HEMessageException(loadExceptionMsg);
			}

			FileStream file = null;
			try {
				file = File.OpenRead(fullPath);

				BinaryFormatter serializer = new BinaryFormatter();
				return serializer.Deserialize(file);
			} catch (Exception) {
				HEMessage loadExceptionMsg = new HEMessage("PersistenceCacheReadError", "Internal Error", "Could not load persistence information file '" + fullPath + "'", 2063, "", HEMessageType.Error, true);
				throw new HEMessageException(loadExceptionMsg);
			} finally {
				if (file != null) {
					file.Close();
				}
			}

		}

		/// <summary>
		/// File.Create overwrites an existing file, and a failure to create or serialize raises
		/// HEMessageException. The data must be serializable by BinaryFormatter, which
		/// ReadPersistentData uses to read it back.
		/// </summary>
		public static void WritePersistentData(string path, string filename, object data) {
			string filepath = path + filename + ".cache";

			string fullPath = Path.GetFullPath(filepath);
			FileStream file = null;
			try {
				file = File.Create(fullPath);
				BinaryFormatter serializer = new BinaryFormatter();
				serializer.Serialize(file, data);
			} catch (Exception) {
				HEMessage createExceptionMsg = new HEMessage("PersistenceCacheCreateError", "Internal Error", "Could not create persistence information file '" + fullPath + "'", 2063, "", HEMessageType.Error, true);
				throw new HEMessageException(createExceptionMsg);
			} finally {
				if (file != null) {
					file.Close();
				}
			}
		}

		/// <summary>
		/// Deleting a missing file does nothing. The existence check and the delete use the path as
		/// built, while the error message shows its full form.
		/// </summary>
		public static void DeletePersistentData(string path, string filename) {
			string filepath = path + filename + ".cache";

			string fullPath = Path.GetFullPath(filepath);
			try {
				if (File.Exists(filepath)) {
					File.Delete(filepath);
				}
			} catch (Exception) {
				HEMessage deleteExceptionMsg = new HEMessage("PersistenceCacheDeleteError", "Internal Error", "Could not delete persistence information file '" + fullPath + "'", 0, "", HEMessageType.Error, true);
				throw new HEMessageException(deleteExceptionMsg);
			}
		}

		/// <summary>
		/// Depth-first walk over eSpace references. Each id is added before its references are
		/// read, and an id already in the list is not entered again, so cycles end. The list serves
		/// as both the visited set and the result.
		/// </summary>
		private static void AddActionAndBlockReferencesEspaceIdsRecurse(int versionId, int eSpaceId, ArrayList visited, IDbTransaction tran) {
			visited.Add(eSpaceId);
			DataSet references = DBRuntimePlatform.GetActionAndBlockReferencesInfo(tran, versionId);
			foreach (DataRow row in references.Tables[0].Rows) {
				int newEspaceId = Convert.ToInt32(row["ID"]);
				int newVersionId = Convert.ToInt32(row["VERSION_ID"]);
				if (!visited.Contains(newEspaceId)) {
					AddActionAndBlockReferencesEspaceIdsRecurse(newVersionId, newEspaceId, visited, tran);
				}
			}
		}

		/// <summary>
		/// Returns every eSpace reachable through action and block references, excluding the start.
		/// If A refers to B, and B refers to A and C, the walk from A visits A, B, C and returns
		/// [B, C]. A null version id returns an empty list.
		/// </summary>
		public static ArrayList GetActionAndBlockReferencesEspaceIds(int eSpaceId) {
			ArrayList references = new ArrayList();
			int versionId;

			IDbTransaction tran = DBTransactionManager.Current.GetTransaction();
			try {
				object versionIdValue = DBRuntimePlatform.GetVersionIdFromEspaceId(tran, eSpaceId);
				if (versionIdValue is DBNull) {
					return references; //versionId not found
				} else {
					versionId = Convert.ToInt32(versionIdValue);
					AddActionAndBlockReferencesEspaceIdsRecurse(versionId, eSpaceId, references, tran);
				}
			} finally {
				DBTransactionManager.Current.ReleaseTransaction(tran);
			}

			// The walk added the starting id first; removing it leaves only the referenced
			// eSpaces.
			references.Remove(eSpaceId);
			return references;
		}

		public static void SetScriptTimeout(int timeoutInSecs) {
			HttpContext.Current.Server.ScriptTimeout = timeoutInSecs;
		}

		public static bool IsSocketException(Exception ex) {
			return (ex is SocketException);
		}

		/// <summary>
		/// Sets up a writable counter in the 'BridaNia' category on the local machine ('.') between
		/// BeginInit and EndInit. Any failure is rethrown as a new exception carrying the counter
		/// name and the original exception's text.
		/// </summary>
		public static PerformanceCounter NewCounter(string counterName) {
			try {
				//Make sure counter exists before trying to instantiate it
				PerformanceCounter cnt = new PerformanceCounter();
				cnt.BeginInit();
				cnt.CategoryName = "BridaNia";
				cnt.CounterName = counterName;
				cnt.MachineName = ".";
				cnt.ReadOnly = false;
				cnt.EndInit();
				return cnt;
			} catch (Exception ex) {
				throw new Exception("Unable to setup the performance counter '" + counterName + "': " + ex.ToString());
			}
		}

		public static bool isWindows() {
			return true;
		}

		/// <summary>
		/// Starts the reader thread on standard output and waits at most timeout milliseconds. If
		/// the thread is still alive, it is interrupted, processAborted is set and an empty string
		/// is returned; the process itself keeps running. The process must have standard output
		/// redirected, as LaunchProcess(command, params, path) sets up.
		/// </summary>
		public static string ReadProcessOutputToEnd(Process process, int timeout, out bool processAborted) {
			Thread readingThread;
			ProcessOutputReader reader = createProcessOutputReaderThread(process, out readingThread);
			readingThread.Start();
			// A redirected error stream is drained too, so a child that writes much there can't stall.
			if (process.StartInfo.RedirectStandardError)
				process.StandardError.ReadToEndAsync();
			readingThread.Join(timeout);
			if (readingThread.IsAlive) {
				readingThread.Interrupt();
				processAborted = true;
				return string.Empty;
			} else {
				processAborted = false;
				return reader.GetOutput();
			}
		}

		/// <summary>
		/// Stores 'Started' under the eSpace name and returns true only on the first call in a
		/// session. Later calls, and calls made when there is no session, return false.
		/// </summary>
		public static bool TestAndSetProducerSession(string eSpaceName) {
			bool ret = false;
			if (HttpContext.Current.Session != null) {
				if (!"Started".Equals(HttpContext.Current.Session[eSpaceName] as string)) {
					HttpContext.Current.Session[eSpaceName] = "Started";
					ret = true;
				}
			}
			return ret;
		}

		/// <summary>
		/// Builds the same path as the other persistent-data methods and only checks that the file
		/// exists.
		/// </summary>
		public static bool PersistentDataExists(string path, string filename) {
			string filepath = path + filename + ".cache";

			return File.Exists(filepath);
		}
		
		/// <summary>
		/// Immutable description of one callback: the event it belongs to, which SOAP method of
		/// which web service to call, and its tenant, where 0 matches every tenant in
		/// RunCallbackCache.
		/// </summary>
		public class CallbackDefinition {
			private string _callbackName;
			private string _methodName;
			private string _wsUrl;
			private string _providerName;
			private string _wsName;
			private int _tenantId;

			public CallbackDefinition(string name, string method, string url, string wsName, string providerName, int tenantId) {
				this._callbackName = name;
				this._methodName = method;
				this._wsUrl = url;
				this._wsName = wsName;
				this._tenantId = tenantId;
				this._providerName = providerName;
			}

			public string CallbackName {
				get {
					return this._callbackName;
				}
			}

			public string ProviderName {
				get {
					return this._providerName;
				}
			}

			public string MethodName {
				get {
					return this._methodName;
				}
			}

			public string WebServiceURL {
				get {
					return this._wsUrl;
				}
			}

			public string WebServiceName {
				get {
					return this._wsName;
				}
			}

			public int TenantId {
				get {
					return this._tenantId;
				}
			}

		}

		/**
		 *	Initialize the callaback cache for a given ESpaceId, moves the callbacks from respectivetn services from the DB to the cache
		 *  ESpaceId defines the producer of the callback.
		 */
		public static void InitCallbackCache(AppInfo app, int eSpaceId) {
			// Reads every callback of the producing eSpace into a list, mapping a null TenantId to
			// 0. Each field is cast straight to string, so a null column other than TenantId
			// throws.
			IDbTransaction trans = DBTransactionManager.Current.GetTransaction();
			IDataReader readerCallbacks = null;
			ArrayList cache = new ArrayList();
			bool hasFeedbackCallback = false;
			try {
				readerCallbacks = DBRuntimePlatform.GetCallbacksByEspace(trans, eSpaceId);
				while (readerCallbacks.Read()) {

					string callbackName = (string)readerCallbacks["CallbackName"];
					string url = (string)readerCallbacks["URL"];
					string serviceName = (string)readerCallbacks["ServiceName"];
					string providerName = (string)readerCallbacks["ProviderName"];
					string operationName = (string)readerCallbacks["MethodName"];
					int tenantId = 0;
					if (!(readerCallbacks["TenantId"] is DBNull))
						tenantId = Convert.ToInt32(readerCallbacks["TenantId"]);

                    if (operationName == "ShowFeedback")
                        hasFeedbackCallback = true;

					RuntimePlatformUtils.CallbackDefinition c = new RuntimePlatformUtils.CallbackDefinition(callbackName, operationName, url, serviceName, providerName, tenantId);
					cache.Add(c);
				}
			} finally {
				if (readerCallbacks != null)
					readerCallbacks.Close();
				// The reader is closed and the transaction released before the list is stored, so
				// a failed read leaves any earlier cache in place.
				DBTransactionManager.Current.ReleaseTransaction(trans);
			}
            app["CallbackCache"] = cache;
            // With no ShowFeedback entry, feedback is turned off for the application, which later
            // makes RunCallbackCache skip GetHtml on per-request events. Otherwise the key is left
            // as it was.
            if (cache.Count == 0 || !hasFeedbackCallback)
            {
                app["_ShowFeedback"] = false;
            }
		}

        /**
         *	Reset the callaback cache.
         */
        public static void ResetCallbackCache(AppInfo app, SessionInfo session)
        {
            // Clears the callback list and the feedback keys in application state, and the
            // session's feedback flag, skipping a null app or session. Afterwards RunCallbackCache
            // does nothing until InitCallbackCache runs again.
            if (app != null)
            {
                if (app["CallbackCache"] != null)
                {
                    app["CallbackCache"] = null;                    
                }
                if (app["_ShowFeedback"] != null)
                {
                    app["_ShowFeedback"] = null;                    
                }
                if (app["FeedbackHtml"] != null)
                {
                    app["FeedbackHtml"] = null;
                }
            }
            if (session != null)
            {
                if (session["_ShowFeedback"] != null)
                {
                    session["_ShowFeedback"] = null;
                }
            }            
        }

		/**
		 * Runs all callbacks in the cache identified as belonging to a given callback name
		 * and invokes the given web services.
		 */
		public static void RunCallbackCache(SessionInfo session, AppInfo app, string callbackName, int eSpaceId, int tenantId, int userId) {
			// Does nothing until InitCallbackCache has stored a list. A definition runs when its
			// CallbackName equals the event and its tenant is the given one or 0. ShowFeedback and
			// GetHtml follow extra rules below; any other method always runs.
			if (app["CallbackCache"] == null) return;
			ArrayList allCallbacks = (ArrayList)app["CallbackCache"];

			if (allCallbacks.Count == 0) return;

			for (int i = 0; i < allCallbacks.Count; i++) {
				RuntimePlatformUtils.CallbackDefinition c = (RuntimePlatformUtils.CallbackDefinition)allCallbacks[i];
				if (callbackName == c.CallbackName) {
					if (c.TenantId == tenantId || c.TenantId == 0) {
						bool run = true;
						string method = c.MethodName;
                        switch (method)
                        {
                            case "ShowFeedback":
                                // ShowFeedback always runs on ApplicationStart and
                                // InvalidateCache. On other events it runs only while the
                                // application holds no _ShowFeedback value, so once one is stored,
                                // per-event calls stop.
                                if (callbackName == CALLBACK_APPLICATION_START || callbackName == CALLBACK_INVALIDATE_CACHE || app["_ShowFeedback"] == null) {
                                    break;
                                }
                                run = false;
                                break;
                            // On ApplicationStart and InvalidateCache, GetHtml always runs, first
                            // storing an empty FeedbackHtml if none exists. On other events it is
                            // skipped when the application's _ShowFeedback is false or
                            // FeedbackHtml is already set. Otherwise an empty FeedbackHtml is
                            // stored before the call, so later requests find it set and do not
                            // call again.
                            case "GetHtml":
                                if (callbackName == CALLBACK_APPLICATION_START || callbackName == CALLBACK_INVALIDATE_CACHE)
                                {
                                    if (app["FeedbackHtml"] == null)
                                    {
                                        app["FeedbackHtml"] = "";
                                    }
                                }
                                else
                                {
                                    if (app["_ShowFeedback"] != null && !(bool)app["_ShowFeedback"])
                                    {
                                        run = false;
                                    }
                                    if (run)
                                    {
                                        if (app["FeedbackHtml"] != null)
                                        {
                                            run = false;
                                        }
                                        else
                                        {
                                            app["FeedbackHtml"] = "";
                                        }
                                    }
                                }
                                break;
                        }
						if (run) {
							// The call sends an empty data string. A failed call returns an empty
							// result, which is still passed on and leaves FeedbackHtml empty for
							// GetHtml.
							string results = InvokeWebServiceCallback(c, eSpaceId, tenantId, userId, "");
							HandleCallbackResults(session, app, callbackName, method, results);
						}
					}
				}
			}

		}

		/// <summary>
		/// Returns false only for methods other than ShowFeedback and GetHtml. A ShowFeedback
		/// result holds pairs split on '&lt;', so 'show&lt;true' gives ['show', 'true'] and sets
		/// the flag to true. The flag goes to application state on ApplicationStart or
		/// InvalidateCache, otherwise to the session. A GetHtml result is stored as FeedbackHtml.
		/// </summary>
		public static bool HandleCallbackResults(SessionInfo session, AppInfo app, string callbackName, string webServiceMethod, string result) {
            switch (webServiceMethod)
            {
                case "ShowFeedback":
                    string[] str = result.Split(new Char[] {'<'});
                    for (int i = 0; i < str.Length; i += 2)
                    {
                        // Only even positions are keys, and the key match ignores case. The value
                        // that follows must be boolean text, since Boolean.Parse throws on
                        // anything else.
                        if (str[i].ToLower() == "show")
                        {
                            bool showFeedback = Boolean.Parse(str[i + 1]);
                            if (callbackName == CALLBACK_APPLICATION_START || callbackName == CALLBACK_INVALIDATE_CACHE)
                            {
                                app["_ShowFeedback"] = showFeedback;
                            }
                            else
                            {
                                session["_ShowFeedback"] = showFeedback;
                            }
                        }
                    }
                    break;
                case "GetHtml":
                    app["FeedbackHtml"] = result;
                    break;
                default:
                    return false;
            }
            return true;
		}

		/**
		 * Fills the data parameter in the passed callback definition and invokes a given web service callback.
		 * The results and status are returned within a special result structure.
		 */
		public static string InvokeWebServiceCallback(RuntimePlatformUtils.CallbackDefinition c, int eSpaceId, int tenantId, int userId, string data) {
			// Posts a hand-built SOAP request and returns the text of the first child of the
			// '<Method>Response' element. Every exception is swallowed, so a call that fails
			// before the result is parsed returns an empty string.
			string cbWebServiceUrl = c.WebServiceURL;
			string cbWebServiceName = c.WebServiceName;
			string cbProviderName = c.ProviderName;
			string cbMethodName = c.MethodName;
			string results = "";

			try {
				if (!(cbWebServiceUrl.ToLower().StartsWith("http://")) && !(cbWebServiceUrl.ToLower().StartsWith("https://"))) {
					cbWebServiceUrl = "http://" + cbWebServiceUrl;
				}

				StringBuilder soapResult = new StringBuilder();
				Byte[] readData = new Byte[8192];

				// 1. Set headers and create request
				HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(cbWebServiceUrl);
				httpReq.Headers.Add("SOAPAction", "http://" + cbProviderName + "/" + cbWebServiceName + "/" + cbMethodName);
				httpReq.ContentType = "text/xml; charset=utf-8";
				httpReq.KeepAlive = true;
				httpReq.Method = "POST";

				// 2. Build XML
				XmlDocument xmldoc = new XmlDocument();
				// The elements are built in a scratch XmlDocument so that InnerText escapes the
				// values. Only the root's InnerXml, the three child elements, goes into the body.
				XmlNode rootNode = xmldoc.CreateNode(XmlNodeType.Element, "root", "");
				XmlNode argNode = xmldoc.CreateNode(XmlNodeType.Element, "eSpaceId", "");
				argNode.InnerText = "" + eSpaceId;
				rootNode.AppendChild(argNode);
				argNode = xmldoc.CreateNode(XmlNodeType.Element, "userId", "");
				argNode.InnerText = "" + userId;
				rootNode.AppendChild(argNode);
				argNode = xmldoc.CreateNode(XmlNodeType.Element, "data", "");
				argNode.InnerText = data;
				rootNode.AppendChild(argNode);
				xmldoc.AppendChild(rootNode);

				// 3. Create the SOAP message
				string soapMsg = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
				                 + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
				                 + "<soap:Body><" + cbMethodName + " xmlns=\"http://www.bridania.com\" >"
				                 + rootNode.InnerXml
				                 + " </" + cbMethodName + "></soap:Body></soap:Envelope>";
				byte[] bytes = System.Text.Encoding.ASCII.GetBytes(soapMsg);

				// 4. Send it to the WS
				httpReq.ContentLength = bytes.Length;
				// ContentLength was set from these same bytes before the stream is opened. Closing
				// the stream after the single write completes the request body.
				Stream stm = httpReq.GetRequestStream();
				stm.Write(bytes, 0, bytes.Length);
				stm.Close();

				// 5. Get response
				HttpWebResponse response = (HttpWebResponse)httpReq.GetResponse();
				Stream responseStream = response.GetResponseStream();
				String outputData = null;
				int length = 0;
				// One UTF-8 decoder for all chunks keeps a character that a chunk boundary splits.
				Decoder utf8 = Encoding.UTF8.GetDecoder();
				do {
					// Reads chunks of up to 8192 bytes until Read returns 0, decoding and
					// appending each chunk.
					length = responseStream.Read(readData, 0, readData.Length);
					if (length != 0) {
						char[] chars = new char[utf8.GetCharCount(readData, 0, length)];
						utf8.GetChars(readData, 0, length, chars, 0);
						outputData = new string(chars);
						soapResult.Append(outputData);
					}
				} while (length > 0);
				// Gives the connection back: the client keeps few per host.
				response.Close();

				// 6. Parse result
				XmlDocument soapRes = new XmlDocument();
				// With no resolver, external resources referenced by the response document are not
				// resolved while loading.
				soapRes.XmlResolver = null;
				soapRes.LoadXml(soapResult.ToString());
				XmlElement root = soapRes.DocumentElement;
				XmlNodeList resultNodes = root.GetElementsByTagName(cbMethodName + "Response");
				if (resultNodes.Count > 0) {
					// The result is the inner XML of the response element's first child, so
					// escaped characters stay escaped. A response without that element leaves the
					// result empty.
					results = resultNodes[0].FirstChild.InnerXml;
				}
                switch (cbMethodName)
                {
                    case "ShowFeedback":
                        // Undoes backslash escapes and turns the bare pipe separator into '<' for
                        // HandleCallbackResults. A doubled backslash becomes one backslash,
                        // backslash-pipe becomes a literal pipe, and a bare pipe becomes '<'. For
                        // example, 'show|true' becomes 'show<true'. For 'a\|b|c' the steps give
                        // 'a>b|c', then 'a>b<c', then 'a|b<c', with '<' and '>' holding the
                        // escaped forms meanwhile.
                        results = results.Replace("\\\\", "<");
                        results = results.Replace("\\|", ">");
                        results = results.Replace("<", "\\");
                        results = results.Replace("|", "<");
                        results = results.Replace(">", "|");
                        break;
                    case "GetHtml":
                        // GetHtml results are HTML-decoded once, so markup that arrived escaped is
                        // returned as markup.
                        results = HttpUtility.HtmlDecode(results);
                        break;
                }                
			} catch (Exception) {
				//ignore if it fails
			}
			return results;
		}

	}
}
