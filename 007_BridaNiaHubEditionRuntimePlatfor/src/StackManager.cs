using System;
using System.Collections;
using System.Web;
using System.Xml;
using System.Web.UI;
using BridaNia.HubEdition.RuntimePlatform.Web;

namespace BridaNia.HubEdition.RuntimePlatform
{
	/// <summary>
	/// The stack of local states
	/// </summary>
	public class StackManager
	{
		private const string TIMER = "timer";
		private const string SESSION = "session";
		private const string SITE = "site";
		private const string LOCAL = "local";

		private const string STACK = "Stack";
		private const string STACK_ELEM = "StackElem";
		private const string ESP = "eSpace";
		private const string FUNCTION = "function";
		private const string FUNCTION_ID = "functionId";
		private const string FUNCTION_HASH = "functionHash";
		private const string TYPE = "type";
		private const string BREAKPOINT = "breakpoint";
		private const string PREVIOUS_BREAKPOINT = "previousBreakpoint";
		private const string BREAKPOINT_TYPE = "breakpointType";

		// keeps the current callstack
		private ArrayList	callStack = new ArrayList();
		private SessionInfo session;
		private SitePropertiesInfo siteProperties;

		/// <summary>
		/// Creates an empty stack
		/// </summary>
		public StackManager() {
			// Failure is logged and leaves session and siteProperties null, so SESSION and SITE
			// evaluation would then fail.
			try 
			{
				// Saves the Session and the SiteProperties, since they also need to be evaluated
				AppInfo appInfo = AppInfo.GetAppInfo();
				session = appInfo.OsContext.Session;	//get this session, session variables are entangled within this one object
				siteProperties = appInfo.Tenant.SiteProperties;
			} catch (Exception e) {
				DebuggerDebugger.WriteMsg(e.ToString());
			}
		}

		/// <summary>
		/// Returns a clone of this object.
		/// </summary>
		/// <returns></returns>
		public StackManager CloneStack() 
		{
			StackManager newStack = new StackManager();
			newStack.session = this.session;
			newStack.siteProperties = this.siteProperties;
			// Shallow copy; clones share LocalState frames with the original.
			newStack.callStack = (ArrayList) callStack.Clone();
			return newStack;
		}

		public LocalState Push(string eSpaceName, string functionId, string functionName, string functionType, 
			string[] varNames) 
		{
			SetThreadName();
			LocalState newState =  new LocalState(eSpaceName, functionId, functionName, functionType, varNames);
			callStack.Add(newState);
			return newState;
		}

		/// <summary>
		/// Adds a new local state to the stack
		/// </summary>
		public LocalState Push(string eSpaceName, string functionId, string functionName, string functionType, 
			object page, VarsBag localVars, VarsBag outputVars) 
		{
			SetThreadName();
			LocalState newState =  new LocalState(eSpaceName, functionId, functionName, functionType, page, localVars, outputVars);
			callStack.Add(newState);
			return newState;
		}

		public void Push(LocalState state) 
		{
			callStack.Add(state);
		}

		private void SetThreadName() 
		{
			// Named once per thread, from the number of active requests at its first push.
			if (Debugger.ThreadData.ThreadName != null) return;	// to not ask so many times
			int activeRequests = Debugger.ActiveThreadsCount;
			if (activeRequests == 1) {
				Debugger.ThreadData.ThreadName = "Request";
			} else {
				Debugger.ThreadData.ThreadName = "Request ("+activeRequests+")";
			}
		}

		/// <summary>
		/// Removes a local state (and all the states after it) from the stack
		/// </summary>
		/// <param name="stateToPop">Local state to be removed</param>
		/// <returns></returns>
		public bool Pop(LocalState stateToPop) 
		{
			if (callStack.Count == 0 || stateToPop == null)
				return false;

			int foundPos = callStack.IndexOf(stateToPop);
			if (foundPos == -1)
				return false;

			// Removes the given frame and every frame above it. Example: count 5 and found at 2
			// gives 3 removals.
			int nStates = callStack.Count - foundPos;
			for (int i=0; i<nStates; i++) 
			{
				callStack.RemoveAt(callStack.Count-1);
			}
			return true;
		}

		/// <summary>
		/// Clears the stack
		/// </summary>
		public void PopAll() 
		{
			callStack.Clear();
		}

		/// <summary>
		/// The stack depth
		/// </summary>
		public int Depth 
		{
			get 
			{
				return callStack.Count;
			}
		}

		/// <summary>
		/// Returns the top of the stack
		/// </summary>
		public LocalState Top 
		{
			get 
			{
				if (callStack.Count == 0)
					return null;
				return (LocalState) callStack[callStack.Count-1];
			}
		}

		public ArrayList Elements
		{
			get 
			{
				return callStack;
			}
		}

		/// <summary>
		/// Checks if the stack contains a given local state
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public bool Contains(LocalState state) 
		{
			if (callStack.Count == 0)
				return false;
			if (callStack.IndexOf(state) != -1)
				return true;
			// Besides an exact match, a state whose FunctionId equals the first or second frame's
			// also counts as contained.
			LocalState firstInStack = (LocalState) callStack[0];
			if (firstInStack.FunctionId == state.FunctionId)
				return true;
			if (callStack.Count > 1) 
			{
				LocalState secondInStack = (LocalState) callStack[1];
				if (secondInStack.FunctionId == state.FunctionId)
					return true;
			}
			return false;
		}

		public object Evaluate(string varName, int stackLevel) 
		{
			string varType;
			if (varName.StartsWith("Timer.")) {
				varType = TIMER;
			} else if (varName.StartsWith("Session.")) {
				varType = SESSION;
			}  else if (varName.StartsWith("Site.")) {
				varType = SITE;
			} else {
				varType = LOCAL;
			}
			// detailLevel -1 is passed here; the XML path passes the requested detail.
			return Evaluate(varName, varType, -1, stackLevel).Value;
		}

		public void Evaluate(XmlElement var) 
		{
			// The element's tag name selects the category (timer, session, site, local). A name
			// such as " A.B:" becomes "A.B.".
			string name = var.GetAttribute("name").Trim().Replace(":",".");	//for some reason (bug?) the attribute values ocne in a while start with a space and end with a :. Latter=has children
			int detailLevel = 0;
			// Stays -1 when the level attribute is absent, and callStack[-1] would then throw.
			int level = -1;
			bool ignoreIfUnavailable = false;
			if (var.Attributes["detail"] != null)
				detailLevel = Convert.ToInt32(var.GetAttribute("detail"));
			if (var.Attributes["level"] != null)
				level = Convert.ToInt32(var.GetAttribute("level"));
			if (var.Attributes["ignoreIfUnavailable"] != null)
				ignoreIfUnavailable = var.GetAttribute("ignoreIfUnavailable").ToLower() == "true";
			VarValue varValue = Evaluate(name, var.Name, detailLevel, level);
			// Removes the element from its parent rather than returning a not-found value.
			if (!varValue.Found && ignoreIfUnavailable) 
			{		//This happens with a ESpace variable when an exception is thrown and there are two
					//instances of the same ESpace in he stack
				var.ParentNode.RemoveChild(var);
			} else {
				varValue.Store(var, detailLevel);
			}
		}

		private VarValue Evaluate(string varName, string varType, int detailLevel, int stackLevel)
		{
			string baseVarName = varName;
			VarValue varValue = new VarValue(this, stackLevel);
			
			switch (varType) 
			{
				case TIMER:
					baseVarName = VarValue.GetHead(varName);
					varValue.Value = Debugger.Timers[baseVarName];
					break;
				case SESSION:
					// Session and site names come as "ESpace.Var.field". Everything before the
					// second dot is the key, e.g. "Session.X.Y.Z" gives the key "Session.X" and
					// leaves ".Y.Z" for field evaluation.
					int dotPos = varName.IndexOf(".");		//Skip ESpace name
					dotPos = varName.IndexOf(".", dotPos + 1);
					if (dotPos != -1) 
					{
						baseVarName = varName.Substring(0, dotPos);
					}
					object sessionValue = session[baseVarName];
					if (sessionValue == null) 
					{	// no exact variable matches, try removing the espace part
						// Falls back to the key without its first segment, e.g. "X".
						sessionValue = session[baseVarName.Substring(baseVarName.IndexOf(".") + 1)];
					}
					varValue.Value = sessionValue;
					break;
				case SITE:
					dotPos = varName.IndexOf(".");		//Skip ESpace name
					dotPos = varName.IndexOf(".", dotPos + 1);
					if (dotPos != -1) 
					{
						baseVarName = varName.Substring(0, dotPos);
					}
					object siteValue = siteProperties[baseVarName];
					if (siteValue == null) 
					{	// no exact variable matches, try removing the espace part
						siteValue = siteProperties[baseVarName.Substring(baseVarName.IndexOf(".") + 1)];
					}
					varValue.Value = siteValue;
					break;
				case LOCAL:
					baseVarName = VarValue.GetHead(varName);
					EvaluateLocalVariable(baseVarName, stackLevel, varValue);
					// Widgets are resolved through the "$page" variable of the same frame.
					object page = EvaluateLocalVariable("$page", stackLevel);
					if (page != null) 
					{		//try to evaluate widgets
						string controlId = GetControlId(page, baseVarName);
						if (controlId != null) 
						{
							if (!varValue.Found) 
							{	// a widget alone will never be "found", if it is found then it's just in an attribute
								varValue.Value = new RtWidget();
							}
							if (varValue.Value is RtWidget) 
							{
								RtWidget widget = (RtWidget)varValue.Value;
								widget.Id = controlId;
								widget.Control = GetControl(page, baseVarName);
								widget.Page = page;
							}
						}
					}
					break;
			}
			// Any rest after the base name, e.g. ".Field", is evaluated on the value found.
			if (varValue.Found && baseVarName.Length != varName.Length && varValue.Value != null) 
			{	//nested field - Note: we MUST call this even if it's a Rec. Bin. Exp. (with variables instead of expressions). These
				//will come from calls with the expression as argument
				varValue.EvaluateFields(null, null, varName.Substring(baseVarName.Length));
			}

			return varValue;
		}

		private static object GetControl(object page_, string widgetName) 
		{
			System.Web.UI.Control page = (System.Web.UI.Control) page_;
			// Controls are looked up by the "wt" prefix first, then by "auxwt".
			System.Web.UI.Control control = page.FindControl("wt"+widgetName);
			if (control == null) 
			{
				control = page.FindControl("auxwt"+widgetName);
			}
			return control;
		}

		private static string GetControlId(object page_, string widgetName) 
		{
			System.Web.UI.Control page = (System.Web.UI.Control) page_;
			System.Web.UI.Control control = page.FindControl("wt"+widgetName);
			if (control == null) 
			{
				control = page.FindControl("auxwt"+widgetName);
				if (control != null) 	//all top widgets have a wt prefix, while the auxiliary widgets that are not children of top widgets have auxwt
				{
					// For an "auxwt" control the reported id uses the "wt" form, not its ClientID.
					return "wt"+widgetName;
				}
			}
			if (control == null)
				return null;
			return control.ClientID;
		}

		/// <summary>
		/// Gets a local variable (including widgets) from the given stack level
		/// </summary>
		/// <param name="baseVarName"></param>
		/// <param name="stackLevel"></param>
		private void EvaluateLocalVariable(string baseVarName, int stackLevel, VarValue varValue)
		{
			// Only the upper bound is checked; a negative level throws.
			if (stackLevel >= callStack.Count)
				return;
			LocalState state = (LocalState) callStack[stackLevel];
			if (state.HasVariable(baseVarName)) 
			{	//evaluate local variable
				varValue.Value = state.GetVariable(baseVarName);
			}
		}

		/// <summary>
		/// Gets a local variable (including widgets) from the given stack level
		/// </summary>
		/// <param name="baseVarName"></param>
		/// <param name="stackLevel"></param>
		private object EvaluateLocalVariable(string baseVarName, int stackLevel) 
		{
			if (stackLevel >= callStack.Count)
				return null;
			LocalState state = (LocalState) callStack[stackLevel];
			if (state.HasVariable(baseVarName)) 
			{	//evaluate local variable
				return state.GetVariable(baseVarName);
			}
			return null;
		}

		public override string ToString() 
		{
			return null;
		}

		public void AppendXml(XmlDocument xml) 
		{
			XmlElement stack = xml.CreateElement(STACK);
			xml.DocumentElement.AppendChild(stack);
			// Each frame is nested inside the one before it, so the outermost frame is the
			// outermost element.
			for (int i=0; i<callStack.Count; i++) 
			{
				XmlElement stackElem = xml.CreateElement(STACK_ELEM);
				stack.AppendChild(stackElem);
				LocalState state = (LocalState) callStack[i];

				AddAttribute(stackElem, ESP, state.ESpaceName);
				AddAttribute(stackElem, FUNCTION, state.FunctionName);
				AddAttribute(stackElem, FUNCTION_ID, state.FunctionId);
				// Always written as an empty attribute.
				AddAttribute(stackElem, FUNCTION_HASH, "");
				AddAttribute(stackElem, TYPE, state.FunctionType);
				AddAttribute(stackElem, BREAKPOINT, state.CurrentBreakpointId);
				AddAttribute(stackElem, PREVIOUS_BREAKPOINT, state.PreviousBreakpointId);

				if (state.CurrentBreakpointType != BreakpointType.None) 
				{	// don't expose this if no breapoint (shouldn't happen, but still)
					AddAttribute(stackElem, BREAKPOINT_TYPE, state.CurrentBreakpointType.ToString());
				}

				if (state.FunctionLeft != null) 
				{
					AddAttribute(stackElem, "functionLeft", state.FunctionLeft);
				}
				stack = stackElem;
			}
		}

		private void AddAttribute(XmlElement stackElem, string name, string val) 
		{
			XmlAttribute attr = stackElem.OwnerDocument.CreateAttribute(name);
			attr.Value = val;
			stackElem.Attributes.Append(attr);
		}


	}
}
