/*
 * Widget that holds a byte array, a Type string and a Filename string. InnerToXml writes all three
 * fields as attributes of the widget element. EvaluateField answers the lower-case names content,
 * type and filename.
 */
using System;
using System.Xml;

namespace BridaNia.HubEdition.RuntimePlatform.Web {

  // ----------------------------------------------------------------------
  // InputFilenameRtWidget
  // ----------------------------------------------------------------------
  public class InputFilenameRtWidget : RtWidget
  { 
    public byte[] Content;
    public string Type="";
    public string Filename="";

    protected override void InnerToXml(XmlElement widgetElem, int detailLevel)
    {
      VarValue.AppendAttribute(widgetElem, "Content", Content);
      VarValue.AppendAttribute(widgetElem, "Type", Type);
      VarValue.AppendAttribute(widgetElem, "Filename", Filename);
    }

    /// <summary>
    /// Names are compared case-sensitively; any other name sets nothing here, so the base class can
    /// try Control next.
    /// </summary>
    protected override void EvaluateField(VarValue variable, string field) {
      if (field == "content") 
        variable.Value = Content;
      else if (field == "type") 
        variable.Value = Type;
      else if (field == "filename") 
        variable.Value = Filename;
    }
  }
}//End BridaNia.HubEdition.RuntimePlatform.Web 
