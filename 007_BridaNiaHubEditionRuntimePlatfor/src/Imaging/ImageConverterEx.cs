using System;
using System.Web;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;
using System.Diagnostics;

namespace BridaNia.HubEdition.RuntimePlatform.Imaging
{
	/// <summary>
	/// Static helpers that read image size and format through System.Drawing and convert or resize
	/// images by running the external command-line tool at ImageMagicPath.
	/// </summary>
	public class ImageConverterEx
	{
		/// <summary>
		/// Must be set to the tool's executable before GenerateImage is called; it is passed
		/// unchanged as the process file name.
		/// </summary>
		public static string ImageMagicPath = "";

		protected static Hashtable _supportedMIMETypes = null;
		protected static Hashtable _supportedExtensions = null;
		protected static Hashtable _formatTypesExtensions = null;
		protected static Hashtable _formatTypesMIMETypes = null;

		#region GetImageSize()

		// GetImageSize()
		// this method returns the image size, given a byte buffer containing a loaded image
		public static Size GetImageSize(byte[] buffer)
		{
			return GetImageSize(buffer, 0, buffer.Length);
		}
		public static Size GetImageSize(byte[] buffer, int index, int count)
		{
			MemoryStream mStream;

			// create a memory stream out of the byte buffer passed as input
			mStream = new MemoryStream(buffer, index, count, false, true);
			Size ret = GetImageSize(mStream);
			mStream.Close();
			return ret;
		}

		// GetImageSize()
		// this method returns the image size, given a source stream, that allows reading its contents
		public static Size GetImageSize(Stream srcStream)
		{
			Image img;
			Size ret;

			// create a bitmap from the source stream, extract its size, and dispose the image
			img = Image.FromStream(srcStream, false);
			ret = img.Size;
			img.Dispose();
			return ret;
		}

		// GetImageSize()
		// this method returns the image size, given the name of an image file
		public static Size GetImageSize(string srcFilename)
		{
			FileStream fStream;
			Size ret;

			// open the the specified file, extract the image size and close it
			fStream = new FileStream(srcFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
			try {
				ret = GetImageSize(fStream);
			} finally {
				fStream.Close();
			}
			return ret;
		}
		#endregion

		#region GetImageExtension()
		// GetImageExtension()
		// this method returns the image file-extension of a given image format
		public static string GetImageExtension(ImageFormat imgfmt)
		{
			if (imgfmt.Guid == ImageFormat.Bmp.Guid)
				return "bmp";
			if (imgfmt.Guid == ImageFormat.Gif.Guid)
				return "gif";
			if (imgfmt.Guid == ImageFormat.Jpeg.Guid)
				return "jpg";
			if (imgfmt.Guid == ImageFormat.Png.Guid)
				return "png";
			// unknown file format
			return "";
		}

		// GetImageExtension()
		// this method returns the image extension of an image format for a given image
		public static string GetImageExtension(Image img)
		{
			return GetImageExtension(img.RawFormat);
		}

		// GetImageExtension()
		// this method returns the image format of an image loaded in a given stream (seekable and with GetInfo())
		public static string GetImageExtension(Stream stream)
		{
			string ext;
			Image img;

			// load the bmp from the stream, and get its extension info through its format and close it
			img = (Bitmap)(Image.FromStream(stream));
			ext = GetImageExtension(img.RawFormat);
			img.Dispose();
			return ext;
		}

		// GetImageExtension()
		// this method returns the image extension of an image format, through it's content in a byte buffer
		public static string GetImageExtension(byte[] buffer)
		{
			return GetImageExtension(buffer, 0, buffer.Length);
		}

		public static string GetImageExtension(byte[] buffer, int index, int position)
		{
			MemoryStream mStream;
			string ret;

			// create a memory stream out of the buffer passed as input
			mStream = new MemoryStream(buffer, index, position, false, false);
			ret = GetImageExtension(mStream);
			mStream.Close();
			return ret;
		}
		#endregion

		#region GenerateImage()
		public static void GenerateImage(string srcFilename, string dstFilename, ImageFormatType dstImageFormatType)
		{
			// A zero size with resize false means no -resize option is emitted, so the tool keeps
			// the source dimensions.
			InternalGenerateImage(srcFilename, dstFilename, dstImageFormatType, new Size(0, 0), false);
		}

		public static void GenerateImage(string srcFilename, string dstFilename, ImageFormatType dstImageFormatType, Size dstSize)
		{
			InternalGenerateImage(srcFilename, dstFilename, dstImageFormatType, dstSize, true);
		}

		// wraps a file name as a single command line argument
		private static string QuoteArgument(string value)
		{
			if (value == null)
				return "";
			// Embedded double quotes are removed rather than escaped, so a file name cannot close
			// the quoted argument early.
			return "\"" + value.Replace("\"", "") + "\"";
		}

		protected static void InternalGenerateImage(string srcFilename, string dstFilename, ImageFormatType dstImageFormatType, Size dstTargetSize, bool resize)
		{

			// The argument order is source, options, destination, because the tool applies options
			// to the image read before them.
			string cmd=QuoteArgument(srcFilename);

			//image magick doesnt grow to fit, so lets allow it to resize the image so it grows to fit it we must force the h and w but lock the image ratio
			if (resize)
				cmd += " -resize " + dstTargetSize.Width + "x" + dstTargetSize.Height + "!";

			if (dstImageFormatType == ImageFormatType.WBMP)
				cmd+=" -dither FloydSteinberg -monochrome";

			if (dstImageFormatType == ImageFormatType.PNG || dstImageFormatType == ImageFormatType.JPG)
				cmd+=" -quality 90";

			cmd+=" "+QuoteArgument(dstFilename);
			Process p=null;
			String errString;
			//imagemagic works on the command line
			p = new Process();
			p.StartInfo = new ProcessStartInfo(ImageMagicPath, cmd);
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			p.Start();
			// Both streams are read in the background so that a full pipe cannot block the tool,
			// and a tool that hangs with its error stream open still meets the time limit below.
			p.StandardOutput.ReadToEndAsync();
			System.Threading.Tasks.Task<string> errRead = p.StandardError.ReadToEndAsync();
			// If the tool has not exited within 60 seconds it is killed and an exception is
			// thrown, carrying the tool's error text when there is any, otherwise the command
			// line.
			if (!p.WaitForExit (60000)) { //1 minute.
				p.Kill();
				errString = errRead.Wait(1000) ? errRead.Result : "";
				p.Close();

				if (errString!=""){
					throw new Exception(errString);
				}
				else{
					throw new Exception("Error trying to convert image " + srcFilename + ". Command: " + ImageMagicPath+" " + cmd);
				}
			}
			errString = errRead.Result;
			try{
				p.Close();
			}catch (Exception e){
				errString = e.Message;
			}
			// Any text the tool wrote to standard error counts as a failure, even when it exited
			// normally.
			if (errString!=""){
				throw new Exception(errString);
			}
		}


		#endregion


		//static initializer
		static ImageConverterEx()
		{
			_supportedMIMETypes = new Hashtable();
			_supportedMIMETypes["image/bmp"] = ImageFormatType.BMP;
			_supportedMIMETypes["image/vnd.wap.wbmp"] = ImageFormatType.WBMP;
			_supportedMIMETypes["image/gif"] = ImageFormatType.GIF;
			_supportedMIMETypes["image/jpg"] = ImageFormatType.JPG;
			_supportedMIMETypes["image/jpeg"] = ImageFormatType.JPG;
			_supportedMIMETypes["image/png"] = ImageFormatType.PNG;

			_supportedExtensions = new Hashtable();
			_supportedExtensions["bmp"] = ImageFormatType.BMP;
			_supportedExtensions["wbmp"] = ImageFormatType.WBMP;
			_supportedExtensions["gif"] = ImageFormatType.GIF;
			_supportedExtensions["jpg"] = ImageFormatType.JPG;
			_supportedExtensions["jpeg"] = ImageFormatType.JPG;
			_supportedExtensions["png"] = ImageFormatType.PNG;

			_formatTypesMIMETypes = new Hashtable();
			_formatTypesMIMETypes[ImageFormatType.BMP] = "image/bmp";
			_formatTypesMIMETypes[ImageFormatType.WBMP] = "image/vnd.wap.wbmp";
			_formatTypesMIMETypes[ImageFormatType.GIF] = "image/gif";
			_formatTypesMIMETypes[ImageFormatType.JPG] = "image/jpg";
			_formatTypesMIMETypes[ImageFormatType.PNG] = "image/png";

			_formatTypesExtensions = new Hashtable();
			_formatTypesExtensions[ImageFormatType.BMP] = "bmp";
			_formatTypesExtensions[ImageFormatType.WBMP] = "wbmp";
			_formatTypesExtensions[ImageFormatType.GIF] = "gif";
			_formatTypesExtensions[ImageFormatType.JPG] = "jpg";
			_formatTypesExtensions[ImageFormatType.PNG] = "png";
		}



		public static bool IsSupportedMIMEType(string mimetype)
		{
			// Keys are case-sensitive, so "image/PNG" or "PNG" are reported as unsupported.
			return _supportedMIMETypes[mimetype]!=null;
		}

		public static bool IsSupportedExtension(string extension)
		{
			return _supportedExtensions[extension]!=null;
		}

		public static string GetExtension(ImageFormatType imageformat)
		{
			object obj = _formatTypesExtensions[imageformat];

			if (obj == null)
				return "";

			return obj.ToString();
		}

		public static string GetMIMEType(ImageFormatType imageformat)
		{
			object obj = _formatTypesMIMETypes[imageformat];

			if (obj == null)
				return "";

			return obj.ToString();
		}

		public static ImageFormatType GetImageFormatTypeFromExtension(string extension)
		{
			object obj = _supportedExtensions[extension];

			if (obj == null)
				return ImageFormatType.None;

			return (ImageFormatType)obj;
		}

		public static ImageFormatType GetImageFormatTypeFromMIMEType(string mimetype)
		{
			object obj = _supportedMIMETypes[mimetype];

			if (obj == null)
				return ImageFormatType.None;

			return (ImageFormatType)obj;
		}
	}
}
