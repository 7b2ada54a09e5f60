/*
 * Lists five image formats, with None as the first value.
 */
namespace BridaNia.HubEdition.RuntimePlatform.Imaging {
	public enum ImageFormatType {
		None,
		BMP,
		GIF,
		WBMP,
		PNG,
		JPG
	}
}
