/*
 * Base for objects whose public fields are exposed to the debugger by display name. Init pairs
 * each display name with a runtime field name by index. Lookups are case-insensitive, and values
 * are read by reflection on the subclass's fields. ToXml and EvaluateFields are the methods
 * VarValue finds by reflection, so nested bags render and navigate like groups.
 */
using System;
using System.Reflection;

namespace BridaNia.HubEdition.RuntimePlatform
{
	public class VarsBag
	{
		private string[] varNames;
		private string[] varRtNames; // RtNames is the var name after replacing dots with underscores, e.g. "Record.Attr" => "Record_Attr"
		
		private System.Collections.Hashtable _cache;

		public VarsBag()
		{}
		
		public string[] VarNames 
		{
			get { return varNames; }
		}

		protected void Init(string[] varNames, string[] varRtNames)
		{
			// Arrays of different lengths are ignored silently and the names stay null. Lookups
			// then find nothing, and ToXml at detail 1 or more throws on the null array.
			if (varNames.Length == varRtNames.Length)
			{
				this.varNames = varNames;
				this.varRtNames = varRtNames;
			}
		}

		private int GetVariableIndex(string varName)
		{
			if (varNames == null)
					return -1;

			// The lookup is a linear scan that ignores case; the first matching name wins.
			varName = varName.ToLower();
					
			for (int i = 0; i < varNames.Length; ++i)
			{
				if (varNames[i].ToLower() == varName)
				{
					return i;
				}
			}
			
			return -1;
		}

		public bool HasVariable(string varName)
		{
			return GetVariableIndex(varName) != -1;
		}
		
		public object GetVariableValue(string varName)
		{
			FieldInfo field;			
			
			if (_cache == null)
			{
				_cache = new System.Collections.Hashtable();
			}
			
			if (_cache.ContainsKey(varName))
			{
				field = (FieldInfo)_cache[varName];
			}
			else {
				// An unknown name returns null. A known name whose runtime field is missing makes
				// getVariableField throw.
				field = getVariableField(GetVariableIndex(varName));
				if (field == null)
					return null;
			}
			
			return GetFieldValue(field);			
		}
		
		/// <summary>
		/// Reads the field from this instance; subclasses may override it to read values another
		/// way.
		/// </summary>
		protected virtual object GetFieldValue(FieldInfo field)
		{
			return field.GetValue(this);
		}
		
		private object GetVariableValue(int varIndex)
		{
			return GetVariableValue(varNames[varIndex]);
		}
		
		private FieldInfo getVariableField(int varIndex)
		{
			if (varIndex != -1)
			{
				FieldInfo field = this.GetType().GetField(varRtNames[varIndex]);
				if (field != null)
					return field;
				else
					throw new Exception("Field '" + varRtNames[varIndex] + "' does not exist");
			}
			
			return null;
		}

		public void ToXml(object parent, System.Xml.XmlElement baseElem, string fieldName, int detailLevel) 
		{
			// Follows the same detail-level rules as VarValue.Store for groups. Each variable is
			// rendered by its own ToXml when it has one, and otherwise as an attribute.
			if (detailLevel >= 0) {
				System.Xml.XmlElement variable = RuntimePlatform.VarValue.AppendChild(baseElem, "Execute.Action");
				if (detailLevel >= 1) {
					for (int varIndex = 0; varIndex < this.varNames.Length; varIndex++)
					{
						object attributeValue = GetVariableValue(varIndex);
						if (! RuntimePlatform.VarValue.InvokeToXml(attributeValue, this, variable, this.varNames[varIndex], detailLevel-1 ))
						{
							RuntimePlatform.VarValue.AppendAttribute(variable, varNames[varIndex], attributeValue, detailLevel-1);
						}
					}					
				}
				else {
					RuntimePlatform.VarValue.AppendDeferredEvaluationElement(variable);
				}
			}
			else {
				RuntimePlatform.VarValue.AppendDeferredEvaluationElement(baseElem);
			}
		}
		
		/**
		* Method required by the VarValue, which enables the ability to evaluate values of intended "subfields"
		*/
		public void EvaluateFields(VarValue variable, object parent, string baseName, string fields)
		{
			string head = RuntimePlatform.VarValue.GetHead(fields);
			string tail = RuntimePlatform.VarValue.GetTail(fields);
			// Found stays false when the head is not in this bag. Otherwise the Value setter sets
			// it, and any tail is resolved on the fetched value with this bag as its parent.
			variable.Found = false;
			if (HasVariable(head))
				variable.Value = GetVariableValue(head);
			
			if (variable.Found && tail != null)
			{
				variable.EvaluateFields(this,  head, tail);
			}
		}
	}
}
