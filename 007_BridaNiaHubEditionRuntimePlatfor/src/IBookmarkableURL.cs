namespace BridaNia.HubEdition.RuntimePlatform
{
    /// <summary>
    /// Interface to set bookamrkable urls to the Screens.
    /// Screens that implement this interface will be publicly availabe 
    /// on the Internet for search engines to index.
    /// </summary>
	public interface IBookmarkableURL
	{
		/// <summary>
		/// Returns the public URL under which this screen is reached.
		/// </summary>
		string GetBookmarkableURL();
	}
}
