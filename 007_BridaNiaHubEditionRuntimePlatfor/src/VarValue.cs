/*
 * Resolves and renders one debugged variable. EvaluateFields walks a path such as "a.b[1]" through
 * nested CaseInsensitiveHashtable groups, or through objects that expose an EvaluateFields method
 * found by reflection. Each step replaces Value and keeps the previous value in parent. Store then
 * writes the found value into an XML element. It calls the value's own ToXml when one exists, and
 * otherwise formats the value with ValToString. detailLevel controls how many nested levels are
 * expanded before a DeferredEvaluation placeholder is left. The static helpers split paths, trim
 * strings and append elements and attributes for the other types.
 */
using System;
using System.Xml;
using System.Reflection;
using BridaNia.HubEdition.RuntimePlatform.Db;

namespace BridaNia.HubEdition.RuntimePlatform {
	public class VarValue {

		/// <summary>
		/// Set by the Value setter. EvaluateFields clears it, and only a successful step sets it
		/// again.
		/// </summary>
		private bool found = false;
		private bool optimized = false;
		private object varValue;
		private object parent;
		private StackManager stackMngr;
		private int stackLevel;
		
		private static string toXmlMethod;
		private static string evaluateFieldsMethod;
		
		static VarValue()
		{
			// The reflected method names differ in case between the .Net server and others. Every
			// reflective call below uses these two fields.
			if (BuiltInFunction.GetApplicationServerType() == ".Net")
			{
				toXmlMethod = "ToXml";
				evaluateFieldsMethod = "EvaluateFields";
			}
			else
			{				
				toXmlMethod = "toXml";
				evaluateFieldsMethod = "evaluateFields";
			}
		}
		
		public bool Found {
			get {
				return found;
			}
			set {
				found = value;
			}
		}
		public bool Optimized {
			set {
				optimized = value;
			}
		}
		
		public object Value {
			get {
				return varValue;
			}
			set {
				// Keeps the previous value, so after each navigation step parent is the object
				// that contains the new value.
				parent = varValue;
				varValue = value;
				found = true;
			}
		}
		
		public StackManager Stack {
			get {
				return stackMngr;
			}
		}
		
		public int StackLevel {
			get {
				return stackLevel;
			}
		}
		
		public VarValue(StackManager stackMngr, int stackLevel) {
			this.stackMngr = stackMngr;
			this.stackLevel = stackLevel;
		}
		
		/// <summary>
		/// Returns the index where the head ends, or -1. fields must be non-empty, because
		/// fields[0] throws on an empty string.
		/// </summary>
		private static int GetSeparatorPos(string fields)
		{
			// This method works for structure fields and for record fields.
			// For structure fields, the separator is ".".
			// For record attributes, it is the bracket "["
			if (fields[0] == '[')
			{
				// Find the matching close bracket, considering nested brackets
				int depth = 0;
				for (int i = 0; i < fields.Length; i++)
				{
					if (fields[i] == '[')
						depth += 1;
					else if (fields[i] == ']')
						depth -= 1;
							
					if (depth == 0)
					{
						// Example: "[1].Name" closes its bracket at index 2, so 3 is returned and
						// the head is "[1]". For "[1]" alone the index equals the length, so -1 is
						// returned.
						i = i + 1;
						if (i < fields.Length)
							return i; // separator below
						else
							return -1; // no separator
					}
				}
				
				return -1; // unbalanced brackets
			}
			else
			{
				// The bracket search starts at index 1. Example: "a.b[2]" has "." at 1 and "[" at
				// 3, so 1 is returned.
				int sepa1 = fields.IndexOf(".");
				int sepa2 = fields.IndexOf("[", 1);
				
				if (sepa1 == -1)
					return sepa2;
					
				if (sepa2 == -1)
					return sepa1;
										
				if (sepa1 < sepa2)
					return sepa1; // separator is "."
				else
					return sepa2; // separator is "["
			}
		}
			
		public static string GetHead(string fields)
		{
			// This method gets the head of group.attrib.attrib, or group
			int pos = GetSeparatorPos(fields);
			if (pos == -1)
				return fields.ToLower();
			else
				return fields.Substring(0, pos).ToLower();
		}
		
		/// <summary>
		/// Only the head is lower-cased; the tail keeps its case. After "." the dot is dropped, but
		/// after "[" the bracket is kept as part of the tail.
		/// </summary>
		public static string GetTail(string fields)
		{
			// This method returns the tail of group.attrib.attrib
			int sepaPos = GetSeparatorPos(fields);
			if (sepaPos == -1)
				return null;
				
			if (fields[sepaPos] == '.')
				return fields.Substring(sepaPos + 1);
			else
				return fields.Substring(sepaPos);
		}
		
		/// <summary>
		/// Does nothing unless a value has been found. Each hashtable step recurses with the tail,
		/// and a missing key leaves Found false.
		/// </summary>
		public void EvaluateFields(object parent, string baseName, string fields) {

			try
			{	
				if (Value == null || ! Found)
				{
					return;
				}
				
				Found = false;
				// Odd: Java apparently doesn't remove the first dot when passing the field name
				if (fields[0] == '.')
					fields = fields.Substring(1);
						
				if (varValue is CaseInsensitiveHashtable )
				{
					CaseInsensitiveHashtable struc = (CaseInsensitiveHashtable)varValue;
					string head = GetHead(fields);
					string tail = GetTail(fields);
			
					// We're in VarValue.EvaluateFields.
					// This means the variable is a structure, and we have to find the value of one of its "fields" (which could be structure attributes or record attributes).
					if (struc.ContainsKey(head))
					{
						// The Value setter sets Found back to true and moves the current value
						// into parent.
						Value = struc[head];
						if (tail != null)
						{
							EvaluateFields(Value, null, tail);
						}
					}
				}
				else {
					Type valueType;
					// A Type value is treated as the type whose method is called, with the Type
					// object passed as the target.
					if (varValue is Type)
						valueType = (Type)Value;
					else
						valueType = Value.GetType();
					
					MethodInfo method = valueType.GetMethod(evaluateFieldsMethod);
					if (method != null)
					{
						// The reflected method is expected to set Found and Value on this
						// instance. If it does not exist, Found stays false.
						method.Invoke(varValue, new object[]{this, parent, baseName, fields});
					}
				}
			}
			catch (Exception e)
			{
				DebuggerDebugger.WriteMsg(e.ToString());
				// Storing the message sets Found to true, so the error text is shown in place of
				// the value.
				Value = e.Message;
			}
		}
		
		/// <summary>
		/// Starts navigation on parent itself rather than on the current value, and leaves Found
		/// and Value to the reflected method.
		/// </summary>
		public void InvokeEvaluateFields(object parent, string baseName, string fields) {

			try
			{	
				Type valueType = parent.GetType();
				
				MethodInfo method = valueType.GetMethod(evaluateFieldsMethod);
				if (method != null)
				{
					method.Invoke(parent, new object[]{this, parent, baseName, fields});
				}
			}
			catch (Exception e)
			{
				DebuggerDebugger.WriteMsg(e.ToString());
				Value = e.Message;
			}
		}
		
		private bool InvokeToXml(object val, XmlElement baseElem, string fieldName, int detailLevel)
		{
			return InvokeToXml(val, parent, baseElem, fieldName, detailLevel);
		}
		
		/// <summary>
		/// Returns false only when val is null or has no ToXml method. A call that throws still
		/// returns true, with the exception message written as the element text.
		/// </summary>
		public static bool InvokeToXml(object val, object parent, XmlElement baseElem, string fieldName, int detailLevel)
		{
			if (val == null)
			{
				return false;
			}

			MethodInfo method = val.GetType().GetMethod(toXmlMethod);
			if (method == null)
			{
				return false;
			}
			else
			{
				try
				{				
					method.Invoke(val, new object[]{parent, baseElem, fieldName, detailLevel});
				}
				catch (TargetInvocationException te)
				{
					DebuggerDebugger.WriteMsg(te.InnerException.ToString());
					baseElem.InnerText = te.InnerException.Message;
				}
				catch (Exception e)
				{
					DebuggerDebugger.WriteMsg(e.ToString());
					baseElem.InnerText = e.Message;
				}
			
				return true;			
			}
		}

		public void Store(XmlElement variable, int detailLevel) {
			
			// A value that was never found or not reached gets the placeholder text.
			if (Found) {
				Store(variable, varValue, detailLevel);
			}
			else {
				variable.InnerText = "-unavailable in current context-";
			}
		}
		
		private void Store(XmlElement variable, object val, int detailLevel) {
			
			if (val != null && val is CaseInsensitiveHashtable) {
				CaseInsensitiveHashtable hashtable = (CaseInsensitiveHashtable)val;
				// Below 0, only a placeholder is written. At 0, an Execute.Action element wrapping
				// a placeholder is written. At 1 or more, each key is written in insertion order
				// with its original case, at one level less of detail.
				if (detailLevel >= 0) { 
					XmlElement actionElem = AppendChild(variable, "Execute.Action");
					if (detailLevel >= 1) {
						object attributeValue;
						foreach (string attributeName in hashtable.Keys) {
							attributeValue = hashtable[attributeName];
							if (!InvokeToXml(attributeValue, actionElem, attributeName, detailLevel-1)) {
								AppendAttribute(actionElem, attributeName, attributeValue, detailLevel-1);
							}
						}
					}
					else {
						AppendDeferredEvaluationElement(actionElem);
					}
				}
				else {
					AppendDeferredEvaluationElement(variable);
				}
			}
			else {
				if (! InvokeToXml(val, variable, null, detailLevel)) {
					variable.InnerText = ValToString(detailLevel, optimized, val);				
				}
			}
		}
			
		public static string ValToString(int detailLevel, bool optimized, object val) {
				
			// Optimized wins over every other case, including null.
			if (optimized)
				return "-optimized-";
			
			if (val == null)
				return "-undefined-";
					
			if (val is string) {
				string str = (string)val;
				// Trimming happens before quoting and quotes are doubled. Example: at detail 2,
				// say "hi" becomes "say ""hi""" wrapped in quotes.
				if (detailLevel <= 1) {
					str = TrimString(str);
				}
				return "\"" + str.Replace("\"", "\"\"") + "\"";
			}
				
			if (val is DateTime) 
				return "#" + RuntimePlatform.BuiltInFunction.DateTimeToText((DateTime)val) + "#";
				
			if (val is decimal) 
				return BuiltInFunction.DecimalToText((decimal)val);
				
			if (val is bool) {
				return (!(bool)val ? "false" : "true");
			}
			
			// Example: 1 byte gives "BinaryData (1 byte)" and 5 bytes give "BinaryData (5 bytes)".
			if (IsByteArray(val)) {
				byte[] ba = (byte[])val;
				return "BinaryData (" + ((ba.Length == 1) ? "1 byte" : ba.Length + " bytes") + ")";
			}
				
			if (IsHolder(val))
			{
				string str = HolderToString(val);
				
				if (detailLevel <= 1) {
					str = TrimString(str);
				}
				
				return str;
			}

			return val.ToString();
		}

		private static bool IsByteArray(object val)
		{
			return ( val.GetType() == typeof(byte[]) );
		}
		
		private static bool IsHolder(object val)
		{
			return false;
		}

		
		private static string HolderToString(object val) {
			
			return "";
		}
				
		public static string TrimString(string val) {
			// Keeps the first MAX_STRING_LENGTH characters, adds "...", and then re-appends a
			// closing quote if the original ended with one.
			if (val.Length > Debugger.MAX_STRING_LENGTH) {
				string valTrim = val.Substring(0, Debugger.MAX_STRING_LENGTH) + "...";
				if (val.EndsWith("\""))
					valTrim = valTrim + "\"";
				return valTrim;
			}
			else {
				return val;
			}
		}
		
		public static XmlElement AppendChild(XmlElement root, string name)
		{
			XmlElement variable = root.OwnerDocument.CreateElement(name);
			root.AppendChild(variable);
			return variable;
		}

		public static XmlElement AppendChild(XmlElement root, string name, object val)
		{			
			XmlElement elem = root.OwnerDocument.CreateElement(name);
			root.AppendChild(elem);
			
			if (val == null)
				elem.InnerText = "-undefined-";
			else
				elem.InnerText = val.ToString();
			
			return elem;
		}
		
		public static XmlAttribute AppendOptimizedAttribute(XmlElement root, string name)
		{			
			XmlAttribute attr = root.OwnerDocument.CreateAttribute(name);
			root.Attributes.Append(attr);
			// ValToString returns "-optimized-" here, because optimized is true.
			attr.Value = ValToString(-1, true, null);
			
			return attr;
		}
		
		public static XmlAttribute AppendAttribute(XmlElement root, string name, object val)
		{
			return AppendAttribute(root, name, val, 1) ;
		}

		public static XmlAttribute AppendAttribute(XmlElement root, string name, object val, int detailLevel)
		{			
			XmlAttribute attr = root.OwnerDocument.CreateAttribute(name);
			root.Attributes.Append(attr);
			
			// Names starting with "debug." are written with the raw ToString output; all others go
			// through ValToString.
			if (name.StartsWith("debug."))
				attr.Value = val.ToString();
			else
				attr.Value = ValToString(detailLevel, false, val);
			
			return attr;
		}
		
		public static XmlElement AppendDeferredEvaluationElement(XmlElement root)
		{			
			return AppendChild(root, "DeferredEvaluation");
		}

		public static bool FieldIsOptimized(object parent, string field)
		{
			if (parent is RecordList)
			{
				RecordList list = (RecordList)parent;
				// The field is wrapped in commas, so "Name" matches ",Name," but not ",FullName,".
				// The first and last entries match only if the list itself starts and ends with a
				// comma.
				return (list.OptimizedFields != null)	&& (list.OptimizedFields.IndexOf("," + field + ",") != -1);
			}
			return false;
		}
	}
}
