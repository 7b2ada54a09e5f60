namespace BridaNia.HubEdition.RuntimePlatform.Log {
	// LogType.cs
	// Description: Enumerates the possible Log Types in SSTrace table
  // WARNING LogType values are used in the SQL scripts (standard admin scripts and webservice for API)
  // They are also used in the extended procedure that deploys the web application.
  // SystemCoreObjects.sql, ap_PanelLog_List, ap_Log_Delete
  // Modify these files to conform to the new enumeration values.
  // We wanted to keep the enumerations provided to old and current clients, and also the ones that are common to the studio 

	public enum LogType {
		/// <summary>
		/// Numbers are positional: Cyclic_Job is 0, General 2, Screen 3, Web_Reference 6 and Dummy
		/// 7. Reordering or inserting members changes what stored rows mean.
		/// </summary>
		Cyclic_Job,
		Error,
		General,
		Screen,
		Sms,
		Web_Service,
		Web_Reference,//This is a bug for human readability, Web_Reference can store errors from webreferences, it is misleading.
		/// <summary>
		/// Dummy is last, so removing it would leave every other number intact.
		/// </summary>
		Dummy//Dummy is deprecated, it is just added to keep old webservice working.
	}
} // End BridaNia.HubEdition.RuntimePlatform.Log

//-----------------------------------------------
// *************** IMPORTANT NOTE ***************
//-----------------------------------------------

// At the time LogType was created, WebReference and CyclicJob 
// were being used to identify the out calls made to external services 
// and to indentify the "anonymous" events which can also be created 
// by the user through the generallog.write method;

// This is not the current behavior anymore: when using the
// generallog.write method, the registered event is of type "General"
// (so that the user realizes it was his doing). There are idea, though, of
// merging LogType into a more elaborate structure (DataType) that categorize
// the events which are logged into SSTrace.
