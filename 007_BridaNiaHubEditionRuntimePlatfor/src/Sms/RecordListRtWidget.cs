namespace BridaNia.HubEdition.RuntimePlatform.Sms
{
	/// <summary>
	/// Summary description for RecordListRtWidget.
	/// </summary>
	public class RecordListRtWidget
	{
		/// <summary>
		/// Both fields are 0 until a caller assigns them.
		/// </summary>
		public int LineCount;
		public int StartIndex;

		public RecordListRtWidget()
		{

		}
	}
}
