namespace BridaNia.HubEdition.RuntimePlatform
{
    /// <summary>
    /// Summary description for SitePropertyLookupEventArgs.
    /// </summary>
    public class SitePropertyLookupEventArgs : System.EventArgs 
    {
        // Site Property Name
        public string Name; 


        // Additonal information on lookup
        // Not to abused (used to specify the exact eSpaceId eSpace that originated the RecordList)
        public object ExtraInfo; 


        // Constructor
        public SitePropertyLookupEventArgs(string name) 
        {
            // Set Site Property Name
            this.Name = name;

            // Empty ExtraInfo object
            this.ExtraInfo = null;
        }


        // Constructor with more information
        public SitePropertyLookupEventArgs(string name, object extraInfo) 
        {
            // Set Site Property Name
            this.Name = name;

            // Set Additional information
            this.ExtraInfo = extraInfo;
        }
    }
}
