/*
 * Builds client-side validation script for a page. Controls register element ids and validator ids
 * under a parent edit record name. parentEditRecordValidatorsScript then emits, for each record, a
 * JavaScript array named after it that holds its element ids, and assigns that array to each
 * validator's elementsToValidate. The static members supply fixed snippets that call
 * OsPage_ClientValidate and OsValidatorOnSubmit and include _osWebValidation.js. Records are
 * emitted in Hashtable enumeration order, which is not the order they were registered in.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;

namespace BridaNia.HubEdition.RuntimePlatform.Web
{
	public class JavaScriptManager
	{
		/// <summary>
		/// Both tables map a record name to an ArrayList of ids kept in the order added; duplicate
		/// ids are kept.
		/// </summary>
		private Hashtable parentEditRecordElements = new Hashtable();
		private Hashtable parentEditRecordValidators = new Hashtable();

		private String createElementsArraysScript()
		{
			String scriptSrc = "";

			foreach (String parentEditRecord in parentEditRecordElements.Keys)
			{
				String elements = "";
				int cnt = 0;

				// A record that has elements but no validators gets no array, because cnt stays at
				// 0.
				if (parentEditRecordValidators.ContainsKey(parentEditRecord))
				{
					foreach (String id in (ArrayList) parentEditRecordElements[parentEditRecord])
					{
						if (cnt > 0) 
						{
							elements += ", ";
							// A line break follows the comma after every fifth id. For example,
							// seven ids a to g give "a", "b", "c", "d", "e", then a new line with
							// "f", "g".
							if (cnt % 5 == 0) elements += "\r\n";
						}
						elements += "\"" + id + "\"";
						cnt ++;
					}
				}
				if (cnt > 0)
				{
					// Defines a global named after the record with "Elements" appended, which the
					// validator script refers to by that name.
					scriptSrc = scriptSrc + parentEditRecord + "Elements = new Array(" + elements + ");\r\n";
				}
			}

			return scriptSrc;
		}

		private String createParentEditRecordValidatorsScript()
		{
			String scriptSrc = "";

			foreach (String parentEditRecord in parentEditRecordValidators.Keys)
			{
				bool elementsFound = parentEditRecordElements.ContainsKey(parentEditRecord);
				foreach (String id in (ArrayList) parentEditRecordValidators[parentEditRecord])
				{
					scriptSrc = scriptSrc + "document.getElementById(\"" + id + "\").elementsToValidate = ";
					// A validator whose record has no elements gets an empty array instead of a
					// reference to a name that was never defined.
					if (elementsFound) scriptSrc = scriptSrc + parentEditRecord + "Elements";
					else scriptSrc += "new Array()";

					scriptSrc += ";\r\n";				
				}
			}

			return scriptSrc;
		}
		public String parentEditRecordValidatorsScript
		{
			get
			{
				String elementsArrayScript = createElementsArraysScript();
				String parentEditRecordValidatorsScript = createParentEditRecordValidatorsScript();
				// Returns an empty string when nothing was registered, so no empty script block is
				// written.
				if (parentEditRecordValidatorsScript != "" || elementsArrayScript != "")
				{
					return "<script type=\"text/javascript\">\r\n<!--\r\n"
						+ elementsArrayScript
						+ "\r\n"
						+ parentEditRecordValidatorsScript
						+ "\r\n// -->\r\n</script>\r\n";
				}
				else return "";
			}
		}

		public void addIdToParentEditRecord(String id, String parentEditRecord)
		{
			if (!parentEditRecordElements.ContainsKey(parentEditRecord))
			{
				parentEditRecordElements.Add(parentEditRecord, new ArrayList());
			}

			((ArrayList) parentEditRecordElements[parentEditRecord]).Add(id);
		}
		public void addValidatorToParentEditRecord(String id, String parentEditRecord)
		{
			if (!parentEditRecordValidators.ContainsKey(parentEditRecord))
			{
				parentEditRecordValidators.Add(parentEditRecord, new ArrayList());
			}

			((ArrayList) parentEditRecordValidators[parentEditRecord]).Add(id);
		}

		public static String getOnClickButtonCode(String controlId)
		{
			return "OsPage_ClientValidate('" + controlId + "');";
		}
		public static String getHrefLinkButtonCode(string controlId)
		{
			// Ends with a bare if, so the caller can append the statement that should run only
			// when validation passes.
			return "if (OsPage_ClientValidate('" + controlId + "')) ";
		}

		public static String onSubmitCode
		{
			get
			{
				return "if (!OsValidatorOnSubmit()) return false;";
			}
		}
		public static String startupScript
		{
			get
			{
				// Starts with validation inactive and creates an event object with an empty
				// Validators array when no global event exists. OsValidatorOnSubmit runs the
				// common submit check only once OsPage_ValidationActive has been set to true
				// elsewhere.
				String strValidateNotActive = "\r\n<script type=\"text/javascript\">\r\n<!--\r\n"
					+ "var OsPage_ValidationActive = false;\n"
					+ "if(typeof(event) == 'undefined') {\n"
					+ "\tevent = new Object();\n"
					+ "\tevent.srcElement = new Object();\n"
					+ "\tevent.srcElement.Validators = new Array();\n"
					+ "}\n"
					+ "OsValidatorOnLoad();\n"
					+ "\n"
					+ "function OsValidatorOnSubmit() {\n"
					+ "  if (OsPage_ValidationActive) { return OsValidatorCommonOnSubmit(); }\n"
					+ "  return true;\n"
					+ "}\r\n// -->\r\n</script>\r\n";
				return strValidateNotActive;
			}
		}

		public static String clientScript
		{
			get
			{
				return "\r\n<script type=\"text/javascript\" src=\"_osWebValidation.js\" charset=\"UTF-8\"></script>";
			}
		}
	}
}
