/*
 * Widget storing one string, written as the SpecialListValue attribute and returned for the field
 * name speciallistvalue.
 */
using System.Xml;

namespace BridaNia.HubEdition.RuntimePlatform.Web {

  // ----------------------------------------------------------------------
  // SelectRtWidget
  // ----------------------------------------------------------------------
  public class SelectRtWidget : RtWidget
  { 
    public string SpecialListVal = "";

    protected override void InnerToXml(XmlElement widgetElem, int detailLevel)
    {
      VarValue.AppendAttribute(widgetElem, "SpecialListValue", SpecialListVal);
    }

    protected override void EvaluateField(VarValue variable, string field) {
      if (field == "speciallistvalue") 
        variable.Value = SpecialListVal;
    }
  }
}//End BridaNia.HubEdition.RuntimePlatform.Web 
