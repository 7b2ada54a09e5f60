using System;
using System.Collections;
using System.Web;
using BridaNia.HubEdition.RuntimePlatform.Log;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// Class to support WAP Screen Cache.
	/// </summary>
	public class ScreenParameters
	{
		public ScreenParameters() {}
		
		/// <summary>
		/// -1 means the size has not been read yet. The first value read from AppInfo is then kept
		/// for every later session, because the field is static.
		/// </summary>
		private static int _historySize = -1;
		/// <summary>
		/// Cached on first use and shared by all requests. The session itself is still fetched from
		/// it on every call.
		/// </summary>
		private static AppInfo _appInfo = null;

		public static int WAPHistorySize
		{
			set
			{
				_historySize = value;
			}
			get 
			{
				return _historySize;
			}
		}

		/// <summary>
		/// Generates a unique identifier for client side history for a WAP
		/// screen. 
		/// </summary>
		/// <returns>The unique identifier of the client side history.</returns>
		public static int Prepare()
		{
			if (_appInfo == null)
				_appInfo = AppInfo.GetAppInfo();
			SessionInfo session = _appInfo.OsContext.Session;
			// The history is created lazily here and in every other entry point, so any of them
			// may be called first in a session.
			if (session.WapHistory == null)
			{
				if(_historySize == -1)
				{
					_historySize = _appInfo.WAPHistorySize;
				}
				session.WapHistory = new WAPHistory(_historySize);
			}

			// Keys run from 0 to 9998. A new Random is seeded from the clock, so two calls close
			// together can draw the same number. The loop below only rules out keys already in
			// this session's history.
			Random rand = new Random();
			int retVal = rand.Next(9999);
			
			while(session.WapHistory.ContainsKey(retVal.ToString()) )
			{
				retVal = rand.Next(9999);
			}
			//used to add this Spid only if we receive parameters to be stored
			session.OrphanedSpid = retVal.ToString();
			return retVal;
		}

		/// <summary>
		/// If the LastSpid is set, means that we are on a wap version so we need to append the spid to the url call.
		/// </summary>
		/// <returns> The SPID string to be appended if any. </returns>
		public static string GetSPIDString() 
		{
			if (_appInfo == null)
				_appInfo = AppInfo.GetAppInfo();
			SessionInfo session = _appInfo.OsContext.Session;
			if (session.LastSpid == null) 
			{
				return "";
			}
			else 
			{
				return "?spid=" + session.LastSpid;
			}
		}

		/// <summary>
		/// Creates a relationship between a key and the array with the
		/// parameters given to the screen.
		/// </summary>
		/// <param name="url">The screen to be associated with.</param>
		/// <param name="screenParameters">The list of screen parameters.</param>
		/// <returns>false if it fails to associate, true in all other cases.</returns>
		public static bool Associate(string url, ArrayList screenParameters)
		{
			if (_appInfo == null)
				_appInfo = AppInfo.GetAppInfo();
			SessionInfo session = _appInfo.OsContext.Session;
		
			// Prepare can be called again if it's a post back
			if(session.WapHistory == null)
			{
				if(_historySize == -1)
					_historySize = _appInfo.WAPHistorySize;
				session.WapHistory = new WAPHistory(_historySize);
			}

			if (session.WapHistoryCleanup == null)
			{
				session.WapHistoryCleanup = new ArrayList();
			}
			int key;
			
			//information was passed
			try
			{
				// A pending spid from Prepare wins. Only when none is pending is the query
				// string's spid used, and only if it parses as an int. A non-numeric one is logged
				// and ignored.
				if (session.OrphanedSpid == null) 
				{
					string spid = HttpContext.Current.Request.QueryString["spid"];
					if (spid != null && spid.Trim() != "") 
					{
						spid = spid.Trim();
						bool intparsed = false;
						try 
						{
							Convert.ToInt32(spid);
							intparsed = true;
						}
						catch 
						{
							ErrorLog.StaticWrite(DateTime.Now, session.SessionID, AppInfo.GetAppInfo().eSpaceId, AppInfo.GetAppInfo().Tenant.Id, session.UserId,
								"Invalid SPID passed in query string : "+spid, "","RuntimePlatform");
						}
						if (intparsed) 
						{
							session.OrphanedSpid = spid;
						}
					}
				}
				// Convert.ToInt32 of a null string yields 0. With no spid from either source, the
				// parameters are stored under key "0".
				key = Convert.ToInt32(session.OrphanedSpid);
			}
			catch (Exception e)
			{
				ErrorLog.StaticWrite(DateTime.Now, session.SessionID, AppInfo.GetAppInfo().eSpaceId, AppInfo.GetAppInfo().Tenant.Id, session.UserId,
					"Invalid SPID in session : " + e.Message, e.StackTrace, "RuntimePlatform");
				
				// On failure the pending spid still moves to LastSpid and is cleared, as on
				// success, so a later Associate never reuses it.
				session.LastSpid = session.OrphanedSpid;
				session.OrphanedSpid = null;
				return false;
			}
			session.LastSpid = session.OrphanedSpid;
			session.OrphanedSpid = null;
			session.WapHistory.Add( key.ToString(), new ScreenParameterInfo( HttpContext.Current.Request.IsSecureConnection, url, screenParameters));

			// The cleanup list holds each key once, even when the same spid is associated again.
			if (!(session.WapHistoryCleanup.Contains(key.ToString())))
			{
				session.WapHistoryCleanup.Add(key.ToString());
			}

			return true;
		}

		/// <summary>
		/// Gets the secure state, the URL and the screen parameters.
		/// </summary>
		/// <param name="SPId">The WAP identifier.</param>
		/// <param name="secure">OUT: true when the connection is a secure one.</param>
		/// <param name="url">OUT: The relative URL of this page.</param>
		/// <param name="screenParameters">OUT:An array list with the screen parameters.</param>
		/// <returns>false if the SPid received as argument doesn't exist, true in all other cases.</returns>
		public static bool Fetch(
			string SPId, 
			out bool secure,
			out string url,
			out ArrayList screenParameters
			)
		{
			if (_appInfo == null)
				_appInfo = AppInfo.GetAppInfo();
			SessionInfo session = _appInfo.OsContext.Session;
			ArrayList retList = null;
			url = "";

			// Starts as the current request's state and is replaced only when a stored entry is
			// found.
			secure = HttpContext.Current.Request.IsSecureConnection;
			
			bool ret = true;
			if ( SPId != "" && SPId != null )
			{
				try
				{
					// Parsing and formatting again normalises the key, so "007" finds the entry
					// stored under "7". A non-numeric spid falls through to the session's first
					// screen parameters, just as an absent one does.
					int idx = Convert.ToInt32( SPId );
					
					try
					{
						// Prepare can be called again if it's a post back
						if(session.WapHistory == null)
						{
							if(_historySize==-1)
								_historySize = _appInfo.WAPHistorySize;
							session.WapHistory = new WAPHistory(_historySize);
						}

						// An unknown numeric spid returns false, with an empty URL and a null
						// list.
						if ( session.WapHistory.ContainsKey( idx.ToString() ) )
						{
							url = ((ScreenParameterInfo) session.WapHistory[ idx.ToString() ]).URL;
							retList = ((ScreenParameterInfo) session.WapHistory[ idx.ToString() ]).ScreenParameters;
							secure = ((ScreenParameterInfo) session.WapHistory[ idx.ToString() ]).Secure;
						}
						else
						{
							ret = false;
						}
					}
					catch
					{
						//Do nothing.
					}
				}
				catch
				{
					//no spid: get first screen parameter
					retList = session.ScreenParameters;
				}
			}
			else
			{
				//no spid: get first screen parameter
				retList = session.ScreenParameters;
			}
			
			screenParameters = retList;
			return ret;
		}

		/// <summary>
		/// Destroys the stored screen parameters and the history cleanup list
		/// </summary>
		public static void Clear()
		{
			if (_appInfo == null)
				_appInfo = AppInfo.GetAppInfo();
			SessionInfo session = _appInfo.OsContext.Session;
			// Only the first screen parameters and the cleanup list are reset. Entries already in
			// WapHistory stay.
			session.ScreenParameters = null;
			// Prepare can be called again if it's a post back
			if(session.WapHistory == null)
			{
				if(_historySize == -1)
					_historySize = _appInfo.WAPHistorySize;
				session.WapHistory = new WAPHistory(_historySize);
			}

			if (session.WapHistoryCleanup == null)
			{
				session.WapHistoryCleanup = new ArrayList();
			}
			session.WapHistoryCleanup.Clear();
		}
	}
}
