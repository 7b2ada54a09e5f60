/*
 * Sets the image control's ImageUrl just before rendering, in one of three modes chosen by
 * ImageType. External uses Source as given. Database builds a handler URL from the entity,
 * attribute and id values plus Source. Dynamic builds a path from Path, the cleaned file name, a
 * size step of 1 to 3 taken from the device's screen width, and an extension from the device's
 * preferred image MIME type or from Source itself. SourcePath, Filename and Extension are derived
 * lazily from Source and cached until Source is set again.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Mobile;
using System.Web.UI.MobileControls;
using BridaNia.HubEdition.RuntimePlatform.Imaging;
using System.Text.RegularExpressions;


namespace BridaNia.HubEdition.MobileWidgets {
	public enum DynamicImageType {
		External, 
		Dynamic, 
		Database
	};

	[ToolboxData( "<{0}:DynamicImage runat=server></{0}:DynamicImage>" )]
	public class DynamicImage : System.Web.UI.MobileControls.Image{
		protected string _originalfilename = "";
	
		protected static ImageFormatType _defaultImageFormatType = ImageFormatType.PNG;
		/// <summary>
		/// Static fields are initialised before any instance field, so this reads 120 even though
		/// the default is declared on the next line.
		/// </summary>
		protected int _targetScreenSize = _defaultTargetScreenSize;
		protected static int _defaultTargetScreenSize = 120;

		protected DynamicImageType _imageType = DynamicImageType.Dynamic;
		protected string _path = "";
		protected string _sourcePath = "";
		protected string _filename = "";
		protected string _extension = "";

		protected string _entity = "";
		protected string _attribute = "";
		protected string _entityId = "";
		protected string _width = "";
		protected string _height = "";
		protected bool _autoConvert = true;
		protected bool _autoSize = true;

		public DynamicImage(){
			// Keeps the image inline, with no line break written after it.
			BreakAfter = false;
		}

		// ------------------------- Properties ------------------------- //

		public string Source{
			get { return _originalfilename;	}
			// Clears the cached parts so SourcePath, Filename and Extension are derived afresh
			// from the new value.
			set { 
				_originalfilename = value;
				_filename = "";
				_sourcePath = "";
				_extension = "";
			}
		}

		public int TargetScreenSize{
			get { return _targetScreenSize; }
			set { _targetScreenSize = value; }
		}

		public DynamicImageType ImageType{
			get { return _imageType; }
			set { _imageType = value; }
		}

		public string Entity{
			get { return _entity; }
			set { _entity = value; }
		}

		public string Attribute{
			get { return _attribute; }
			set { _attribute = value; }
		}

		public string EntityId{
			get { return _entityId; }
			set { _entityId = value; }
		}

		public string Width{
			get { return _width; }
			set { _width = value; }
		}

		public string Height{
			get { return _height; }
			set { _height = value; }
		}

		public bool AutoConvert{
			get { return _autoConvert; }
			set { _autoConvert = value; }
		}

		public bool AutoSize{
			get { return _autoSize; }
			set { _autoSize = value; }
		}

		/// <summary>
		/// Joins the base directory with Source's own directory part, e.g. "/imgs/" and
		/// "icons/a.png" give "/imgs/icons/".
		/// </summary>
		public string Path {
			get { return _path + SourcePath; }
			set { _path = value; }
		}		

		public string SourcePath {
			get {
				if ( _sourcePath == string.Empty ) {
					// The pattern strips everything up to the last slash or backslash; the directory
					// part is whatever length is left over, e.g. "img/logo.png" gives "img/".
					string extractedFilename = Regex.Replace(this._originalfilename, "^.*/|^.*\\\\", "", RegexOptions.Singleline );
					_sourcePath = _originalfilename.Substring( 0, _originalfilename.Length - extractedFilename.Length );
				}

				return _sourcePath;
			}
		}
		
		public string Filename {
			get {
				if ( _filename == string.Empty ) {
					// Drops the directory part and every character other than letters, digits,
					// dot, underscore and hyphen, then cuts at the last dot, e.g. "img/my
					// logo.png" gives "mylogo"; an empty result counts as not yet derived and is
					// worked out again on the next read.
					_filename = Regex.Replace( this._originalfilename, "^.*/|^.*\\\\|[^a-zA-Z0-9\\._\\-]", "", RegexOptions.Singleline );
					if ( _filename.LastIndexOf( '.' ) >= 0 ) {
						_filename = _filename.Substring( 0, _filename.LastIndexOf( '.' ) );
					}
				}

				return _filename;
			}
		}
				
		public string Extension {
			get {
				if ( _extension == string.Empty ) {
					_extension = Regex.Replace( this._originalfilename, "^.*/|^.*\\\\|[^a-zA-Z0-9\\._\\-]", "", RegexOptions.Singleline );
					if ( _extension.LastIndexOf( '.' ) >= 0 ) {
						// Keeps only what follows the last dot, so "a.tar.gz" gives "gz"; a name
						// with no dot has no extension.
						_extension = _extension.Substring( _extension.LastIndexOf( '.' )+1, _extension.Length - (_extension.LastIndexOf( '.' )+1) );
					}
					else
						_extension = "";
				}

				return _extension;				
			}
		}

		// ------------------------- Methods ------------------------- //
		protected override void Render( HtmlTextWriter writer ){
			// The type is read at render time, so a change made at any point before rendering
			// still applies; an unknown value throws instead of rendering.
			if(this._imageType == DynamicImageType.External){
				this.ImageUrl = this.Source;		
			}
			else if(this._imageType == DynamicImageType.Dynamic){
				this.ImageUrl = this.CalculateDynamicImageUrl();
			}
			else if(this._imageType == DynamicImageType.Database){
				this.ImageUrl = this.CalculateDatabaseImageUrl();
			}
			else throw new Exception("Unimplemented dynamic image type");

			base.Render( writer );
		}

		protected string CalculateDatabaseImageUrl(){
			// Source goes in whole as the last segment, directory part included, so the handler
			// is reached from _path alone: Path already ends with SourcePath.
			return _path + "_image.aspx/" + Entity + "/" + Attribute + "/" + EntityId + "/" + Source;
		}

		protected string CalculateDynamicImageUrl(){
			// With Path "/imgs/", Source "a.png", size step 2 and extension png, the URL is
			// "/imgs/a.2.png".
			return Path + this.Filename + "." + this.DetermineDynamicImageSize().ToString() + "." + this.DetermineDynamicImageExtension();
		}

		protected ImageFormatType DetermineDynamicImageFormatType(){
			MobileCapabilities mc = (MobileCapabilities) Page.Request.Browser;
			// The device's preferred MIME type is matched in lower case, and PNG is used when it
			// maps to no known format.
			ImageFormatType imageFormat =  ImageConverterEx.GetImageFormatTypeFromMIMEType(mc.PreferredImageMime.ToLower());
			
			if(imageFormat != ImageFormatType.None)
				return imageFormat;
			else
				return _defaultImageFormatType;
		}
		
		protected string DetermineDynamicImageExtension(){
			if(this._autoConvert)
				return ImageConverterEx.GetExtension(DetermineDynamicImageFormatType());
			else
				return Extension;
		}

		protected int DetermineDynamicImageSize(){
			MobileCapabilities mc = (MobileCapabilities) Page.Request.Browser;

			if(this._autoSize){
				// Takes log2 of the target width over the device width, rounds, adds one and
				// clamps to 1..3. A target of 120 on a 240-pixel screen gives -1+1=0, raised to 1;
				// on 60 pixels 2; on 30 pixels 3; on 15 pixels 4, lowered to 3.
				double v = Math.Log(Convert.ToDouble(this._targetScreenSize)/Convert.ToDouble(mc.ScreenPixelsWidth))/Math.Log(2.0); 
				v = Math.Round(v);
				v ++;
				v = Math.Max(v, 1.0);
				v = Math.Min(v, 3.0);
				return Convert.ToInt32(v);
			}else
				return 1;
		}
	}
}
