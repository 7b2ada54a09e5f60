/*
 * Base widget whose fixed ToXml and EvaluateFields sequences call the subclass hooks InnerToXml
 * and EvaluateField. ToXml appends a Widget child and adds Id when set. It then lets the subclass
 * add its data and finally passes Control the same element and field name.
 */
using System.Xml;
using System;

namespace BridaNia.HubEdition.RuntimePlatform.Web {
  public class RtWidget
  {
    [NonSerialized]
    public string Id;
    [NonSerialized]
    public object Page;
    [NonSerialized]
    public object Control;

    public virtual void ToXml(object parent, XmlElement baseElem, string fieldName, int detailLevel)
    {
      XmlElement childElem = VarValue.AppendChild(baseElem, "Widget");
      if (Id != null)
        VarValue.AppendAttribute(childElem, "Id", Id);
      InnerToXml(childElem, detailLevel);
      if (Control != null)
        VarValue.InvokeToXml(Control, parent, childElem, fieldName, detailLevel);
    }

    protected virtual void InnerToXml(XmlElement widgetElem, int detailLevel) {
    }

    /// <summary>
    /// Takes the head name of fields and tries id, then the subclass hook, then Control. When a
    /// match is found and more names remain, it recurses through variable.EvaluateFields with this
    /// widget as the parent.
    /// </summary>
    public virtual void EvaluateFields(VarValue variable, object parent, string baseName, string fields)
    {
      string thisField = VarValue.GetHead(fields);
      string nextFields = VarValue.GetTail(fields);
      // Found is cleared first so that only a match made in this call counts.
      variable.Found = false;

      if ((Id != null) && (thisField == "id"))
        variable.Value = Id;
      EvaluateField(variable, thisField);
      // Control receives the whole path, not just its head, so it resolves every remaining name
      // itself.
      if ((!variable.Found) && (Control != null))
        variable.InvokeEvaluateFields(Control, baseName, fields);
      if (variable.Found && (nextFields != null))
        variable.EvaluateFields(this, thisField, nextFields);
    }

    protected virtual void EvaluateField(VarValue variable, string field)
    {
    }
  }  
}//End BridaNia.HubEdition.RuntimePlatform.Web
