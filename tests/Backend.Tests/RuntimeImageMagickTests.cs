/*
 * Runs ImageConverterEx.GenerateImage against the installed ImageMagick tools on a fresh picture
 * for each test. SetUp draws the PNG in a new random temp folder and points ImageMagicPath at
 * convert, each test converts into that folder, and TearDown deletes the folder with everything in
 * it. Sizes and formats of the results are read back through ImageConverterEx, or through identify
 * where System.Drawing can't read them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using BridaNia.HubEdition.RuntimePlatform.Imaging;
using NUnit.Framework;

namespace BridaNia.HubEdition.RuntimePlatform.Tests
{
	/// <summary>
	/// GenerateImage through Debian's ImageMagick (convert); the picture is a 40x30 PNG made here,
	/// without alpha: from a PNG with alpha convert writes a 32-bit BMP that libgdiplus can't read.
	/// </summary>
	[TestFixture]
	public class RuntimeImageMagickTests
	{
		/// <summary>
		/// Per-test folder and source picture path, replaced by each SetUp so tests never see each
		/// other's files.
		/// </summary>
		private string dir;
		private string png;

		private static string Tool(string name)
		{
			// Prefers the absolute path under /usr/bin; otherwise it leaves the bare name for the
			// process start to look up.
			return File.Exists("/usr/bin/" + name) ? "/usr/bin/" + name : name;
		}

		[SetUp]
		public void MakePicture()
		{
			dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			png = Path.Combine(dir, "picture.png");
			using (Bitmap bitmap = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
				g.FillRectangle(Brushes.Red, 5, 5, 20, 10);
				g.FillEllipse(Brushes.Blue, 20, 12, 15, 15);
				bitmap.Save(png, ImageFormat.Png);
			}
			// Set again on every SetUp because ImageMagicPath is static, so it applies to every
			// later GenerateImage call.
			ImageConverterEx.ImageMagicPath = Tool("convert");
		}

		[TearDown]
		public void RemoveFolder()
		{
			Directory.Delete(dir, true);
		}

		private string Convert(string name, ImageFormatType type, int width, int height)
		{
			string target = Path.Combine(dir, name);
			ImageConverterEx.GenerateImage(png, target, type, new Size(width, height));
			return target;
		}

		/// <summary>The given size is forced, even where it changes the ratio.</summary>
		[Test]
		public void GifJpgAndBmpAtTheGivenSize()
		{
			string gif = Convert("small.gif", ImageFormatType.GIF, 20, 15);
			string jpg = Convert("large.jpg", ImageFormatType.JPG, 80, 60);
			string bmp = Convert("tall.bmp", ImageFormatType.BMP, 10, 50);
			Assert.AreEqual(new Size(20, 15), ImageConverterEx.GetImageSize(gif));
			Assert.AreEqual("gif", ImageConverterEx.GetImageExtension(File.ReadAllBytes(gif)));
			Assert.AreEqual(new Size(80, 60), ImageConverterEx.GetImageSize(jpg));
			Assert.AreEqual("jpg", ImageConverterEx.GetImageExtension(File.ReadAllBytes(jpg)));
			Assert.AreEqual(new Size(10, 50), ImageConverterEx.GetImageSize(bmp));
			Assert.AreEqual("bmp", ImageConverterEx.GetImageExtension(File.ReadAllBytes(bmp)));
		}

		/// <summary>System.Drawing on Mono can't read WBMP, so ImageMagick's identify checks it.</summary>
		[Test]
		public void WbmpAtTheGivenSize()
		{
			string wbmp = Convert("mono.wbmp", ImageFormatType.WBMP, 16, 12);
			// The format string prints the format name and the size, for example "WBMP 16x12". The
			// quotes keep a temp path containing spaces as one argument.
			ProcessStartInfo info = new ProcessStartInfo(Tool("identify"), "-format \"%m %wx%h\" \"" + wbmp + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process p = Process.Start(info))
			{
				// Reading all of the output before WaitForExit keeps the child from blocking on a
				// full redirected pipe.
				string output = p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				Assert.AreEqual("WBMP 16x12", output.Trim());
			}
		}

		[Test]
		public void WithoutASizeTheSourceSizeIsKept()
		{
			string gif = Path.Combine(dir, "same.gif");
			// This overload takes no Size, so the result must keep the source's 40x30.
			ImageConverterEx.GenerateImage(png, gif, ImageFormatType.GIF);
			Assert.AreEqual(new Size(40, 30), ImageConverterEx.GetImageSize(gif));
		}

		/// <summary>The tool's error text becomes the exception's message.</summary>
		[Test]
		public void AnErrorWrittenByTheToolThrows()
		{
			string missing = Path.Combine(dir, "missing.png");
			// The source file was never created, so convert fails. The thrown message must carry
			// the tool's text naming the file, and no output file may be left behind.
			Exception e = Assert.Throws<Exception>(delegate { ImageConverterEx.GenerateImage(missing, Path.Combine(dir, "out.gif"), ImageFormatType.GIF, new Size(20, 15)); });
			StringAssert.Contains("missing.png", e.Message);
			Assert.IsFalse(File.Exists(Path.Combine(dir, "out.gif")));
		}
	}
}
