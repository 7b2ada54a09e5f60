/*
 * Checks how ImageConverterEx reads image bytes and files, and checks its format tables, using
 * small bitmaps that System.Drawing encodes in memory. Size and extension come from the bytes
 * themselves, whether they are a whole array, a slice of a larger buffer or a file on disk. Bytes
 * that are not an image raise ArgumentException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BridaNia.HubEdition.RuntimePlatform.Imaging;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	[TestFixture]
	public class RuntimeImagingTests
	{
		/// <summary>
		/// Builds a bitmap of width by height, sets one pixel so the image isn't blank, and returns
		/// it encoded in the given format.
		/// </summary>
		private static byte[] Image(int width, int height, ImageFormat format)
		{
			using (Bitmap bitmap = new Bitmap(width, height))
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.SetPixel(0, 0, Color.Red);
				bitmap.Save(stream, format);
				return stream.ToArray();
			}
		}

		[Test]
		public void SizeAndExtensionOfImageBytes()
		{
			byte[] png = Image(3, 2, ImageFormat.Png);
			Assert.AreEqual(new Size(3, 2), ImageConverterEx.GetImageSize(png));
			Assert.AreEqual("png", ImageConverterEx.GetImageExtension(png));
		}

		[Test]
		public void ExtensionOfEachFormat()
		{
			Assert.AreEqual("gif", ImageConverterEx.GetImageExtension(Image(1, 1, ImageFormat.Gif)));
			Assert.AreEqual("jpg", ImageConverterEx.GetImageExtension(Image(1, 1, ImageFormat.Jpeg)));
			Assert.AreEqual("bmp", ImageConverterEx.GetImageExtension(Image(1, 1, ImageFormat.Bmp)));
			// Tiff has no extension in the table, so the ImageFormat overload gives the empty
			// string.
			Assert.AreEqual("", ImageConverterEx.GetImageExtension(ImageFormat.Tiff));
		}

		[Test]
		public void SizeOfImageFile()
		{
			// GetTempFileName makes an empty .tmp file that the GIF bytes then fill, so the size
			// must come from the content rather than the file name.
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, Image(4, 5, ImageFormat.Gif));
			Assert.AreEqual(new Size(4, 5), ImageConverterEx.GetImageSize(file));
			File.Delete(file);
		}

		/// <summary>An image inside a larger buffer is read from the index given, for its count.</summary>
		[Test]
		public void ImageInsideABuffer()
		{
			byte[] png = Image(3, 2, ImageFormat.Png);
			// Adds 5 padding bytes before the PNG and 2 after it, so offset 5 with a count of
			// png.Length picks out exactly the PNG and nothing else.
			byte[] buffer = new byte[png.Length + 7];
			Array.Copy(png, 0, buffer, 5, png.Length);
			Assert.AreEqual(new Size(3, 2), ImageConverterEx.GetImageSize(buffer, 5, png.Length));
			Assert.AreEqual("png", ImageConverterEx.GetImageExtension(buffer, 5, png.Length));
		}

		[Test]
		public void BytesThatAreNoImageThrow()
		{
			Assert.Throws<ArgumentException>(delegate { ImageConverterEx.GetImageSize(new byte[] { 1, 2, 3 }); });
			Assert.Throws<ArgumentException>(delegate { ImageConverterEx.GetImageExtension(new byte[] { 1, 2, 3 }); });
		}

		/// <summary>
		/// Each format's extension and MIME type lead back to it; names are case-sensitive, and
		/// unknown ones give None or "".
		/// </summary>
		[Test]
		public void FormatTables()
		{
			foreach (ImageFormatType type in new ImageFormatType[] { ImageFormatType.BMP, ImageFormatType.GIF, ImageFormatType.WBMP, ImageFormatType.PNG, ImageFormatType.JPG })
			{
				// Round trips: type to extension and back, then type to MIME type and back.
				Assert.AreEqual(type, ImageConverterEx.GetImageFormatTypeFromExtension(ImageConverterEx.GetExtension(type)));
				Assert.AreEqual(type, ImageConverterEx.GetImageFormatTypeFromMIMEType(ImageConverterEx.GetMIMEType(type)));
			}
			// The aliases "image/jpeg" and "jpeg" also lead to JPG.
			Assert.AreEqual(ImageFormatType.JPG, ImageConverterEx.GetImageFormatTypeFromMIMEType("image/jpeg"));
			Assert.AreEqual(ImageFormatType.JPG, ImageConverterEx.GetImageFormatTypeFromExtension("jpeg"));
			Assert.IsTrue(ImageConverterEx.IsSupportedMIMEType("image/vnd.wap.wbmp"));
			// Matching is case-sensitive, so "image/PNG" is not recognised.
			Assert.IsFalse(ImageConverterEx.IsSupportedMIMEType("image/PNG"));
			Assert.AreEqual(ImageFormatType.None, ImageConverterEx.GetImageFormatTypeFromExtension("tif"));
			Assert.AreEqual("", ImageConverterEx.GetExtension(ImageFormatType.None));
		}
	}
}
