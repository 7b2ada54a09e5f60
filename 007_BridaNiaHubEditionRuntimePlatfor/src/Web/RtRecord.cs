/*
 * RecordRtWidget holds one record of any type. InnerToXml hands the record to VarValue.InvokeToXml
 * with detailLevel lowered by one, and EvaluateField returns it for the name record.
 * ShowRecordRtWidget adds no members and inherits all of this.
 */
using System.Xml;
using BridaNia.HubEdition.RuntimePlatform.Db;

namespace BridaNia.HubEdition.RuntimePlatform.Web {
  // ----------------------------------------------------------------------
  // RecordRtWidget
  // ----------------------------------------------------------------------
  public class RecordRtWidget : RtWidget
  { 
    public object Record;

    protected override void InnerToXml(XmlElement widgetElem, int detailLevel)
    {
      if (Record != null)
        VarValue.InvokeToXml(Record, this, widgetElem, "Record", detailLevel-1);
    }

    protected override void EvaluateField(VarValue variable, string field) {
      if (field == "record")
        variable.Value = Record;
    }
  }

  // ----------------------------------------------------------------------
  // ShowRecordRtWidget
  // ----------------------------------------------------------------------
  public class ShowRecordRtWidget : RecordRtWidget
  { 
  }
}//End BridaNia.HubEdition.RuntimePlatform.Web
