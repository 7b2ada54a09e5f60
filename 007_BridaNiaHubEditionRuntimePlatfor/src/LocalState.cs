/*
 * Holds one debugged function's variable values for the debugger, in either of two sources. One
 * source is the name array given to the first constructor, filled by position through Store. The
 * other is the VarsBag objects given to the second constructor, which are read lazily. Names that
 * contain a dot or a bracket are split with VarValue.GetHead and GetTail, and each value is stored
 * under its head, either in a widget or in a CaseInsensitiveHashtable group. HasVariable and
 * GetVariable look first at "$return", then at stored values, then at the bags, and last at
 * "$page". The class also records the current and previous breakpoint, which it shifts on each
 * set.
 */
using System;
using System.Collections;



namespace BridaNia.HubEdition.RuntimePlatform
{
	public class LocalState
	{
		/// <summary>
		/// Keys are always lower-cased. A dotted name's head maps either to a widget or to a
		/// CaseInsensitiveHashtable of its attributes.
		/// </summary>
		private Hashtable vars = new Hashtable();

		private string eSpaceName;
		
		private string functionId;
		
		private string functionType;
		
		private string functionName;
		
		private string phase;
		
		private string functionLeft;

		private object returnValue;

		/// <summary>
		/// Paired index by index with the varValues array given to Store, so both arrays must have
		/// the same order.
		/// </summary>
		private string[] varNames;

		/// <summary>
		/// Holds the bags in the order they were added (page, local, output). That order decides
		/// which bag answers first when a name appears in more than one.
		/// </summary>
		private ArrayList varsCollection;
		
		private object page;
		
		private int visitedBreakpoints;

		private string currentBreakpointId;
		private string currentBreakpointExtraInfo;
		private string previousBreakpointId;
		
		private BreakpointType currentBreakpointType;
		private BreakpointType previousBreakpointType;
		
		public LocalState(string eSpaceName, string functionId, string functionName, string functionType, string[] varNames)
		{
			this.eSpaceName = eSpaceName;
			this.functionId = functionId;
			this.functionName = functionName;
			this.functionType = functionType;
			this.varNames = varNames;
		}
		
		// stores page, local and output variables
		public LocalState(string eSpaceName, string functionId, string functionName, string functionType,
							object page, VarsBag localVars, VarsBag outputVars)
		{
			this.eSpaceName = eSpaceName;
			this.functionId = functionId;
			this.functionName = functionName;
			this.functionType = functionType;
			this.page = page;
			
			// The page is added only when it is itself a VarsBag; otherwise the cast yields null
			// and Add ignores it.
			Add(page as VarsBag);
			Add(localVars);
			Add(outputVars);
		}
		
		private void Add(VarsBag localVars)
		{
			if (localVars == null)
				return;
			
			// Field collection is lazy-created
			if (varsCollection == null)
				varsCollection = new ArrayList();
				
			varsCollection.Add(localVars);
		}

		public string ESpaceName
		{
			get { return eSpaceName; }
		}

		public string FunctionId
		{
			get { return functionId; }
		}

		public string FunctionType
		{
			get { return functionType; }
		}

		public string FunctionName
		{
			get {
				// The phase, when set, is prefixed with a space: phase "P" and name "F" give "P
				// F".
				return (phase == null) ? functionName : (phase + " " + functionName);
				 
			}
			set {
				functionName = value;
			}
		}

		public string Phase {			
			
			set {
				phase = value;
			}
			get { return phase; }
		}

		public string FunctionLeft {
			get { return functionLeft; }
		}

		public string CurrentBreakpointId
		{
			get { return currentBreakpointId; }
			set {
				// Each set moves the old id into PreviousBreakpointId, so only one step of history
				// is kept.
				previousBreakpointId = currentBreakpointId;
				currentBreakpointId = value;
			}
		}
		
		public string CurrentBreakpointExtraInfo
		{
			get { return currentBreakpointExtraInfo; }
			set {
				currentBreakpointExtraInfo = value;
			}
		}

		public BreakpointType CurrentBreakpointType
		{
			set {
				previousBreakpointType = currentBreakpointType;
				currentBreakpointType = value;
			}
			get { return currentBreakpointType; }
		}

		public string PreviousBreakpointId
		{
			get { return previousBreakpointId; }
		}

		public BreakpointType PreviousBreakpointType
		{
			get { return previousBreakpointType;}
		}
		
		public int VisitedBreakpoints 
		{
			get { return visitedBreakpoints; }
			set { visitedBreakpoints = value; }
		}

		public object Page
		{
			get { return page; }
		}
		
		
		public void Store(object[] varValues)
		{	
			// Passes null for the function-left and return values, so this call also clears them.
			Store(varValues, null, null);			
		}
		
		public void Store(string functionLeft, object returnValue)
		{	
			Store(null, functionLeft, returnValue);			
		}

		/// <summary>
		/// Returns true for any of the three widget types even when fieldName matches nothing; the
		/// value is then dropped instead of being put in a group. It returns false for null or
		/// other objects, which sends the caller to the group path.
		/// </summary>
		private bool StoreWidgetField(object obj, string fieldName, object fieldValue)
		{
			if (obj == null)
				return false;

			if (obj is RuntimePlatform.Web.ListRecordRtWidget)
			{
				RuntimePlatform.Web.ListRecordRtWidget widget = (RuntimePlatform.Web.ListRecordRtWidget)obj;
				
				if (fieldName == "list")
					widget.List = (RuntimePlatform.Db.RecordList)fieldValue;
				
				return true; //found
			}
			else if (obj is RuntimePlatform.Web.RecordRtWidget)
			{
				RuntimePlatform.Web.RecordRtWidget widget = (RuntimePlatform.Web.RecordRtWidget)obj;
				
				if (fieldName == "record")
					widget.Record = fieldValue;
				
				return true; //found
			}
			else if (obj is RuntimePlatform.Web.ListBoxRtWidget)
			{
				RuntimePlatform.Web.ListBoxRtWidget widget = (RuntimePlatform.Web.ListBoxRtWidget)obj;
				
				if (fieldName == "list")
					widget.List = (RuntimePlatform.Db.RecordList)fieldValue;
				
				return true; //found
			}

			return StoreWidgetField_Java(obj, fieldName, fieldValue);
		}
		
		
		private bool StoreWidgetField_Java(object obj, string fieldName, object fieldValue)
		{
			return false;
		}
		
		public void Store(object [] varValues, string functionLeft, object returnValue)
		{	
			// Only in Java mode are bag variables with a tail copied into vars or widgets here.
			// Plain bag names are left for GetVariable to read from the bags directly.
			if (RuntimePlatformUtils.IsJava() && varsCollection != null)
			{
				foreach (VarsBag bag in varsCollection) 
				{	
					for (int i = 0; i < bag.VarNames.Length; ++i)
					{
						try 
						{
							string name = bag.VarNames[i];
							
							string head = VarValue.GetHead(name);
							string tail = VarValue.GetTail(name);		
							
							if (tail != null)
							{
								object newVal = bag.GetVariableValue(name);
								// The head is looked up in the bag first and then among the stored
								// values.
								object headValue = bag.GetVariableValue(head) ?? vars[head.ToLower()];
								
								if (!  StoreWidgetField(headValue, tail.ToLower(), newVal))
								{
									// We're storing a group.attribute
									CaseInsensitiveHashtable grp_val = (CaseInsensitiveHashtable)headValue;
									// A missing head gets a new group. A head that holds anything
									// other than a group or widget makes the cast throw, and the
									// catch logs it and moves on to the next name.
									if(grp_val == null) {
										grp_val = new CaseInsensitiveHashtable();
										vars[head.ToLower()] = grp_val;
									}
									grp_val[tail] = newVal;
								}
							}
						} 
						catch (Exception ex) 
						{
							DebuggerDebugger.WriteMsg(ex.ToString());
						}
					}
				}
			}

			{
				if (varNames != null && varValues != null)
				{
					// On a length mismatch, nothing is stored and only a log line is written. The
					// function-left and return values below are still set.
					if (varNames.Length == varValues.Length)
					{
						for (int i = 0; i < varNames.Length; ++i)
						{
							try {
								string name = varNames[i];
								object val = varValues[i];
								
								// Example: "Rec.Attr" gives head "rec" and tail "Attr", so
								// vars["rec"]["Attr"] receives the value. "List[1]" gives tail
								// "[1]".
								string head = VarValue.GetHead(name);
								string tail = VarValue.GetTail(name);
								
								if (tail == null)
								{
									// We're only storing a structure
									vars[name.ToLower()] = val;
								}
								else
								{
									object headValue = vars[head.ToLower()];
									if (! StoreWidgetField(headValue, tail.ToLower(), val))
									{
										// We're storing a group.attribute
										CaseInsensitiveHashtable grp_val = (CaseInsensitiveHashtable)headValue;
										if(grp_val == null) {
											grp_val = new CaseInsensitiveHashtable();
											vars[head.ToLower()] = grp_val;
										}
										grp_val[tail] = val;										
									}
								}
							}
							catch(Exception e2)
							{
								DebuggerDebugger.WriteMsg(e2.ToString());
							}
						}
					} 
					else 
					{
						DebuggerDebugger.WriteMsg("ERROR: varNames and varValues have different lengths (" + this.FunctionName + ")");
					}
				}
				
				// Runs whatever happens in the branches above.
				this.functionLeft = functionLeft;
				this.returnValue = returnValue;
			}
		}

		public bool HasVariable(string varName)
		{
			// "$return" always reports true, even before Store has set a return value.
			if (varName == "$return")
			{
				return true;
			}
			
			// Stored vars take precedence over the bags, and the bags over "$page".
			if (vars.ContainsKey(varName.ToLower())) 
			{
				return true;
			}
			else if (varsCollection != null)
			{
				foreach (VarsBag bag in varsCollection) 
				{
					if (bag.HasVariable(varName))
					{
						return true;
					}
				}
			}
			if (varName == "$page")
			{
				return page != null;
			}
			
			return false;
		}
		
		public object GetVariable(string varName)
		{
			if (varName == "$return")
			{
				return returnValue;
			}
		
			// A missing variable and a variable stored as null both return null; use HasVariable
			// to tell them apart.
			if (vars.ContainsKey(varName.ToLower())) { 
				return vars[varName.ToLower()];
			}
			else if (varsCollection != null)
			{
				foreach (VarsBag bag in varsCollection) 
				{
					if (bag.HasVariable(varName))
					{
						return bag.GetVariableValue(varName);
					}
				}
			}
			if (varName == "$page")
			{
				return page;
			}
			
			return null;
		}
	}
}
