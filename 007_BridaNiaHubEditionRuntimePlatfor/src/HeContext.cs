/*
 * Per-request runtime state plus session storage that spills variables to an external store.
 * HeContext wraps an HttpContext and exposes the unified SessionInfo kept in the ASP.NET session,
 * the application info, the request culture and a list of objects to dispose, and builds an SMS
 * message when the request carries msisdn or la. SessionInfo reads and writes its variables
 * through a SessionHashtable. That table groups names of the form "eSpace.name" by their prefix;
 * when the session is serialized, variables of eSpaces not read during the request are bundled per
 * eSpace and written through SqlSessionStateStore, then loaded back lazily on first access.
 */
using System;
using System.Web;
using System.Collections;
using System.Globalization;
using System.Web.UI;
using System.Threading;

// SMS Extensions
using BridaNia.HubEdition.SMS;
using BridaNia.HubEdition.RuntimePlatform.SessionState;

[assembly: CLSCompliant(true)]
namespace BridaNia.HubEdition.RuntimePlatform {
	/*******************************************************************/
	[Serializable]
	public class SessionInfo {

		private SessionHashtable _variables = new SessionHashtable();
		public ArrayList ScreenParameters;

		public WAPHistory WapHistory;
		public ArrayList WapHistoryCleanup;

		public string EntryPoint;

		public string OrphanedSpid;
		public string LastSpid;

		public System.Collections.Hashtable Permissions = new System.Collections.Hashtable();

		public SessionInfo()
		{
		}

		/// <summary>
		/// A null value is replaced by SessionDefaults.GetSessionDefault(name) and stored, so the
		/// default is computed once; a default that is itself null is looked up again on every
		/// read.
		/// </summary>
		public object this[string name]
		{
			get 
			{
				if (_variables[name] == null){
					_variables[name] = SessionDefaults.GetSessionDefault(name);
				}
				return _variables[name]; 
			}
			set { _variables[name] = value; }
		}

		/// <summary>
		/// Returns 0 when no user is stored; otherwise the stored value must be an int.
		/// </summary>
		public int UserId
		{
			get {
				if( _variables["UserID"] == null ){
					return 0;
				}
 			    return (int) _variables["UserID"]; 
			}
		}

		public string UserName
		{
			get {
 			    return (string) _variables["UserName"]; 
			}
		}

		/// <summary>
		/// Reads HttpContext.Current rather than a stored id, and returns "No session" when the
		/// request has no session state.
		/// </summary>
		public string SessionID
		{
			get {
				if (HttpContext.Current.Session != null) {
 			    	return HttpContext.Current.Session.SessionID; 
				}
				else{
					return "No session";
				}
			}
		}

	}

	public class HeContext{
		
		/// <summary>
		/// Returns false when an exception of exactly the same runtime type is already on
		/// ExceptionStack; subclasses and base classes do not match.
		/// </summary>
		public bool CanUseCustomErrorHandler(Exception currentexception)
		{
			foreach(Exception oldException in ExceptionStack) {
				if( currentexception.GetType().Equals(oldException.GetType()) ){
					return false;
				}
			}
			return true;
		}

		private ArrayList _disposableObjects;
		private System.Web.HttpContext _context;
		private AppInfo _appInfo;
		private SessionInfo _tmpSession;
		public string DestinationDirectory;

		// SMS support
		public MobileOriginatedMessage MOMsg = null;
		public MobileTerminatedMessage MTMsg = null;
		public DateTime StartInstant;

		public bool SPIDHandled = false;
		public ArrayList ExceptionStack;
		public Page CurrentScreen = null;

		/// <summary>
		/// Without ASP.NET session state, a SessionInfo is created on first use and lives only as
		/// long as this HeContext. Otherwise the shared object sits under "UnifiedSession" and is
		/// created on first access.
		/// </summary>
		public SessionInfo Session{
			get {
				if (_context.Session == null)
				{
					if (_tmpSession == null)
						_tmpSession = new BridaNia.HubEdition.RuntimePlatform.SessionInfo();
					return _tmpSession;
				}

				SessionInfo session = (SessionInfo) _context.Session["UnifiedSession"];
				if (session == null){
					session = new SessionInfo();
					_context.Session["UnifiedSession"]= session;
				}
				return session;
			}
		}

		public AppInfo AppInfo{
			get { return _appInfo; }
		}

		public static string UnknownEntryPoint = "__unknown_entry__";

		public HeContext(){
			Constructor(HttpContext.Current);
		}

		public HeContext(System.Web.HttpContext context){
			Constructor(context);
		}

		/// <summary>
		/// Both public constructors come here; the context must not be null, since its Request is
		/// read directly.
		/// </summary>
		private void Constructor(System.Web.HttpContext context){
			
			StartInstant = DateTime.Now;
			_disposableObjects = new ArrayList();
			_context = context;
			_appInfo = AppInfo.GetAppInfo(context);
			ExceptionStack = new ArrayList();
			SPIDHandled = false;

			// SMS support
			if ( context.Request.Params["msisdn"] != null || context.Request.Params["la"] != null){
				MOMsg = SmsUtils.BuildMsgFromRequest(context.Request);
			}
		}


		public void AddDisposableObject(IDisposable obj){
			_disposableObjects.Add(obj);
		}

		public void RemoveDisposableObject(IDisposable obj){
			_disposableObjects.Remove(obj);	
		}

		/// <summary>
		/// The count is taken once and index 0 is always used: RemoveDisposableObject takes out the
		/// item just disposed, so the next one moves to the front. With three objects, three passes
		/// each dispose and remove the head. If Dispose throws, the loop stops and that object
		/// stays in the list.
		/// </summary>
		public void DisposeObjects(){
			for(int i = 0, l = _disposableObjects.Count; i < l; ++i){
				IDisposable obj = (IDisposable) _disposableObjects[0];
				obj.Dispose();
				RemoveDisposableObject(obj);
			}
		}

		public System.Web.HttpContext Context{
			get { return _context; }
		}

		public string GetTempFileNameWithPath(){
			return RuntimePlatformUtils.GetTemporaryFile();
		}

		public string GetExcelTemplateFilePath()
		{
			return Settings.Get("BridaNia.HubEdition.ExcelTemplateFilePath");
		}


		/// <summary>
		/// Captured once, from the UI culture of the thread that first initializes HeContext, and
		/// used by every instance without a Locale.
		/// </summary>
		private static CultureInfo defaultCulture = Thread.CurrentThread.CurrentUICulture;
		private CultureInfo currentCulture;

		/// <summary>
		/// The culture is read lazily from the session key "Locale" and cached on this instance;
		/// the setter writes through to the session when one exists.
		/// </summary>
		public CultureInfo CurrentCulture{
			get
			{
				if (currentCulture == null)
				{
					if (this._context.Session != null)
						currentCulture = (CultureInfo) this._context.Session["Locale"];
				  }

				if (currentCulture != null)
						return currentCulture;
					
				return defaultCulture;
			}

			set
			{
				currentCulture = value;
				if (this._context.Session != null) 
					this._context.Session["Locale"] = value;
			}
		}

	} //// HeContext

	//// Session storage support

	[Serializable]
	class SessionHashtable : System.Runtime.Serialization.ISerializable {

		//// Supplementary storage for binary images

		private Hashtable serialized = new Hashtable();
		/// <summary>
		/// serialized holds byte[] images not yet decoded and deserialized holds live objects; a
		/// key present in both is saved from its image.
		/// </summary>
		private Hashtable deserialized = new Hashtable();

		/// <summary>
		/// eSpaces read through the indexer during this request; their variables are saved inline
		/// instead of in an external bag.
		/// </summary>
		private Hashtable accessedEspaces = new Hashtable();
		/// <summary>
		/// eSpaces whose external bag was already fetched, or whose variables arrived inline, so
		/// LoadEspaceBag skips them.
		/// </summary>
		private Hashtable loadedBags = new Hashtable();

		private String sessionId;

		private const String ExistingEspacesVar = "ExistingEspaces";
		/// <summary>
		/// Pipe-delimited list of eSpaces that have an external row, e.g. "|A|B|"; it starts as "|"
		/// so every name is enclosed by pipes.
		/// </summary>
		private String existingEspaces = "|";

		/// <summary>
		/// The session id is captured only when session state is present; without it no variable
		/// goes to the external store.
		/// </summary>
		public SessionHashtable()
		{
			if (HttpContext.Current.Session != null)
 			    this.sessionId = HttpContext.Current.Session.SessionID; 
		}

		/// <summary>
		/// Sorts each saved entry: the ExistingEspaces list, byte[] images into serialized and
		/// everything else into deserialized. Any eSpace with an inline entry is marked loaded.
		/// </summary>
		protected SessionHashtable(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			if (HttpContext.Current.Session != null)
 			    this.sessionId = HttpContext.Current.Session.SessionID; 

			System.Runtime.Serialization.SerializationInfoEnumerator en = info.GetEnumerator();

			//Rebuild the local serialized hash table
			while (en.MoveNext()) 
			{
				if (en.Name == SessionHashtable.ExistingEspacesVar)
					this.existingEspaces = (String) en.Value;
				else if (en.Value == null || en.Value.GetType() != typeof(byte[]))
					deserialized[en.Name] = en.Value;
				else
					serialized[en.Name] = en.Value;

				String eSpace = this.GetOwnerEspace(en.Name);
				if (eSpace != null) 
					this.loadedBags[eSpace] = eSpace;
			}
		}

		//// Serialization support

		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	
		{
			//Determine if spilling is necessary
			Hashtable eSpaces = new Hashtable();

			// Images are written as they are; live objects follow, unless an image under the same
			// key was already written.
			IDictionaryEnumerator en = serialized.GetEnumerator();
			while (en.MoveNext())
                this.StoreSessionVariable(info, eSpaces, (String) en.Key, en.Value, true);

			en = deserialized.GetEnumerator();
			while (en.MoveNext()) {
				if ( ! serialized.ContainsKey(en.Key))
	                StoreSessionVariable(info, eSpaces, (String) en.Key, en.Value, false);
				}

			//Serialize all bins
			en = eSpaces.GetEnumerator();
			// Each eSpace bag becomes one Hashtable serialized as a whole, updating the row when
			// existingEspaces lists the eSpace and inserting it otherwise.
			while (en.MoveNext()) {
				String eSpace = (String) en.Key;

				if (EspaceDataExists(eSpace)) {
					SqlSessionStateStore.UpdateExternalItem(sessionId, eSpace, this.Serialize(en.Value));
				}
				else {
					SqlSessionStateStore.InsertExternalItem(sessionId, eSpace, this.Serialize(en.Value));
					SetCreatedEspaceData(eSpace);
				}

				}

			// Saved so the next deserialization knows which eSpaces already have external rows.
			info.AddValue(SessionHashtable.ExistingEspacesVar, this.existingEspaces);
		} //// GetObjectData

		/// <summary>
		/// E.g. "Sales.Cart" gives "Sales"; a name without a dot has no owner and always stays
		/// inline.
		/// </summary>
		private String GetOwnerEspace(String variable)
		{
			int pos = variable.IndexOf(".");

			if (pos == -1)
				return null;

			return variable.Substring(0, pos);
		
		}

		private void SetCreatedEspaceData(String eSpace) {
			this.existingEspaces += eSpace + "|";
		}

		private bool EspaceDataExists(String eSpace) {
			// Enclosing the name in pipes keeps "A" from matching inside "AB".
			return this.existingEspaces.IndexOf("|" + eSpace + "|") != -1;
		}

		private void StoreSessionVariable(System.Runtime.Serialization.SerializationInfo info, 
			Hashtable eSpaces, String key, Object obj, bool isAlreadySerialized)
		{
			Object toStore = obj;
	
			//Serialize, if necessary
			if ( ! isAlreadySerialized && IsComplexType(obj))
				toStore = Serialize(obj);
					
			//Determine location
			String espace = this.GetOwnerEspace(key);

			// A variable goes to its eSpace bag only with a session id, an owner eSpace and no
			// read of that eSpace during this request; all others are added to info.
			if (this.sessionId != null && espace != null && ! this.accessedEspaces.Contains(espace)) {
				GetEspaceBag(eSpaces, espace)[key] = toStore;
			}
			else 
				info.AddValue(key, toStore);

		}

		private Hashtable GetEspaceBag(Hashtable eSpaces, String eSpace) {
			Hashtable espace = (Hashtable)eSpaces[eSpace];
			if (espace == null) {
				espace = new Hashtable();
				eSpaces[eSpace] = espace;
			}

			return espace;
		}

		/// <summary>
		/// Fetches an eSpace's external bag at most once, and only when existingEspaces lists a
		/// row; the eSpace is marked loaded before the fetch, so a null result is not retried. Bag
		/// entries overwrite any local entry with the same key.
		/// </summary>
		private void LoadEspaceBag(String eSpace) {
			if (this.sessionId == null || eSpace == null || this.loadedBags.ContainsKey(eSpace))
				return;

			if (!this.EspaceDataExists(eSpace))
				return;

			loadedBags[eSpace] = eSpace;

			byte[] serializedBag = SqlSessionStateStore.GetExternalItem(this.sessionId, eSpace);

			if (serializedBag == null)
				return;
			
			Hashtable bag = (Hashtable)this.Deserialize(serializedBag);



			IDictionaryEnumerator ie = bag.GetEnumerator();
			while (ie.MoveNext()) {
				if (ie.Value != null && ie.Value.GetType() == typeof(byte[]))
					serialized[ie.Key] = ie.Value;
				else
					deserialized[ie.Key] = ie.Value;
				}
		}

		/// <summary>
		/// Only records, record lists and byte arrays become images before saving; other values go
		/// to info as objects.
		/// </summary>
		private bool IsComplexType(Object obj){
			if (obj == null)
				return false;
		
			return obj is BridaNia.HubEdition.RuntimePlatform.Db.IRecord
				|| obj is BridaNia.HubEdition.RuntimePlatform.Db.RecordList
				|| obj is Byte[];
		}

		private byte[] Serialize(Object obj){
			System.IO.MemoryStream ms = new System.IO.MemoryStream();

			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			bf.Serialize(ms, obj);
			ms.Close();

			return ms.ToArray();
		}

		private Object Deserialize(byte[] data){
			System.IO.MemoryStream ms = new System.IO.MemoryStream(data);

			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			Object result = bf.Deserialize(ms);
			ms.Close();

			return result;
		}


		//// Enhanced accessor with lazy loading of serialized objects
		public Object this[string key] 
		{
			get
			{
				// Reading a key marks its eSpace accessed, which keeps that eSpace's variables
				// inline at the next save.
				String eSpace = GetOwnerEspace(key);
				if (eSpace != null)
					this.accessedEspaces[eSpace] = eSpace;

				if (this.deserialized.ContainsKey(key))
					return deserialized[key];

				byte[] serializedData = null;
				Object result = null;

				if (serialized.ContainsKey(key)) {
					serializedData = (byte[])serialized[key];
				}
				else if (sessionId != null && eSpace != null)  {
					this.LoadEspaceBag(eSpace);

					if (this.deserialized.ContainsKey(key)) 
						return deserialized[key];

					if (this.serialized.ContainsKey(key))
						serializedData = (byte[])serialized[key];
					}

				// An image is decoded once and the result cached in deserialized.
				if (serializedData != null) {
					result = this.Deserialize(serializedData);
					this.deserialized[key] = result;
					
					//Clean local storage
					if (result != null && !result.GetType().IsValueType){
						serialized.Remove(key);
					}
				}

				return result;
			}

			set
			{
				// Loading the bag first stops a later lazy load from overwriting the value being
				// set.
				String eSpace = GetOwnerEspace(key);
				if (eSpace != null)
					this.LoadEspaceBag(eSpace);

				this.deserialized[key] = value;
				//deserialized serves as cache for serialized objects. There's no need to serialize again
				this.serialized.Remove(key);
			}
		}
	} // SessionHashtable
} //// BridaNia.HubEdition.RuntimePlatform
