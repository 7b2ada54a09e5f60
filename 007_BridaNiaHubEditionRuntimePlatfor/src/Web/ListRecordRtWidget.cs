/*
 * Serializable widget that keeps two ints, LineCount and StartIndex, plus a RecordList. InnerToXml
 * writes both ints as attributes and nests the list one detail level lower. EvaluateField answers
 * linecount, startindex and list.
 */
using System;
using System.Xml;
using BridaNia.HubEdition.RuntimePlatform.Db;

namespace BridaNia.HubEdition.RuntimePlatform.Web {

  // ----------------------------------------------------------------------
  // ListRecordRtWidget
  // ----------------------------------------------------------------------
  [Serializable] 
  public class ListRecordRtWidget : RtWidget
  { 
    public int LineCount;
    public int StartIndex;
    /// <summary>
    /// List is not serialized, so after deserialization it is null, and InnerToXml then writes only
    /// the two ints.
    /// </summary>
    [NonSerialized]
    public RecordList List;

    protected override void InnerToXml(XmlElement widgetElem, int detailLevel)
    {
      VarValue.AppendAttribute(widgetElem, "LineCount", LineCount);
      VarValue.AppendAttribute(widgetElem, "StartIndex", StartIndex);
      if (List != null)
        List.ToXml(this, widgetElem, "List", detailLevel-1);
    }

    protected override void EvaluateField(VarValue variable, string field) {
      if (field == "linecount")
        variable.Value = LineCount;
      else if (field == "startindex") 
        variable.Value = StartIndex;
      else if (field == "list") 
        variable.Value = List;
    }
  }
}//End BridaNia.HubEdition.RuntimePlatform.Web
