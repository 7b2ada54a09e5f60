/*
 * Widget that holds a RecordList. When List is set, InnerToXml writes it under the widget element
 * with detailLevel lowered by one. EvaluateField returns the list for the field name list.
 */
using System.Xml;
using BridaNia.HubEdition.RuntimePlatform.Db;

namespace BridaNia.HubEdition.RuntimePlatform.Web {


  // ----------------------------------------------------------------------
  // ListBoxRtWidget
  // ----------------------------------------------------------------------
  public class ListBoxRtWidget : RtWidget
  { 
    public RecordList List;

    protected override void InnerToXml(XmlElement widgetElem, int detailLevel)
    {
      if (List != null)
        List.ToXml(this, widgetElem, "List", detailLevel-1);
    }

    protected override void EvaluateField(VarValue variable, string field) {
      if (field == "list") 
        variable.Value = List;
    }
  }
}//End BridaNia.HubEdition.RuntimePlatform.Web 
