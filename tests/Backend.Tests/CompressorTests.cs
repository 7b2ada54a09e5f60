/*
 * Tests ZCompressor on files in a temporary folder provided by the TempFolder base class through
 * Write, PathOf and Dir. The tests cover text and binary round trips, zipping files that match a
 * pattern and unzipping them, entries whose names point above the target folder, refusal of input
 * that is not a zip, and rebuilding one full XML document from zipped or plain parts, compared
 * with Full.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BridaNia.HubEdition.Compressor;
using NUnit.Framework;

namespace Backend.Tests {
  public class CompressorTests : TempFolder {

    [Test]
    public void CompressFile_DecompressFile_and_Decompress_give_the_text_back() {
      // Non-ASCII characters check that the text's encoding survives compression and both ways
      // back.
      string text = "<a>olá ☃</a>", z = PathOf("a.z");
      ZCompressor.CompressFile(Write("a", text), z);
      ZCompressor.DecompressFile(z, PathOf("back"));
      Assert.AreEqual(text, File.ReadAllText(PathOf("back")));
      Assert.AreEqual(text, ZCompressor.Decompress(z));
    }

    [Test]
    public void CompressBinary_round_trips_more_than_one_64K_buffer() {
      // 200000 bytes is more than three 64K buffers; the fixed seed gives the same
      // hard-to-compress data on every run.
      byte[] data = new byte[200000];
      new Random(1).NextBytes(data);
      Assert.AreEqual(data, ZCompressor.DecompressBinary(ZCompressor.CompressBinary(data)));
    }

    [Test]
    public void Zip_takes_the_matching_files_and_Unzip_gives_them_back() {
      Write("a.xml", "<a/>");
      Write("b.txt", "b");
      // A trailing separator on the folder must not cut the entry names.
      ZCompressor.Zip(PathOf("z.zip"), Dir + Path.DirectorySeparatorChar, "*.xml", 9);
      Assert.IsTrue(ZCompressor.Unzip(PathOf("z.zip"), PathOf("out")));
      // Only a.xml matches "*.xml", and it lands by bare name, with no folder prefix left from the
      // trailing separator.
      CollectionAssert.AreEqual(new[] { "a.xml" }, Directory.GetFiles(PathOf("out")).Select(Path.GetFileName));
      Assert.AreEqual("<a/>", File.ReadAllText(PathOf("out/a.xml")));
    }

    [Test]
    public void Unzip_skips_an_entry_that_would_land_outside_the_folder() {
      // Out differs from out in case only, out2 shares its start: both are outside out here.
      Write("..#Out#e.txt", "evil");
      Write("..#out2#e.txt", "evil");
      Write("ok.txt", "ok");
      string zip = PathOf("z.zip");
      ZCompressor.Zip(zip, Dir, "*.txt", 0);
      Encoding latin1 = Encoding.GetEncoding(28591);
      // The files were written with '#' because a file name cannot hold '/'. Latin-1 maps each
      // byte to one character and back, so only the bytes replaced here change, and each
      // replacement keeps the length, leaving the zip's offsets valid. The entries become
      // "../Out/e.txt" and "../out2/e.txt".
      string bytes = latin1.GetString(File.ReadAllBytes(zip)).Replace("..#", "../").Replace("#e", "/e");
      File.WriteAllBytes(zip, latin1.GetBytes(bytes));
      Assert.IsTrue(ZCompressor.Unzip(zip, PathOf("out")));
      Assert.IsTrue(File.Exists(PathOf("out/ok.txt")));
      // Unzip still reports success; the two escaping entries are skipped, not written beside out.
      Assert.IsFalse(Directory.Exists(PathOf("Out")) || Directory.Exists(PathOf("out2")));
    }

    [Test]
    public void Input_that_is_not_a_zip_is_refused() {
      string text = Write("text", "plain");
      // Neither an empty file nor plain text is taken as a zip; the output file is not even
      // created, and a lone 'P' byte gives null instead of an exception.
      Assert.IsFalse(ZCompressor.Unzip(Write("empty", ""), PathOf("out")));
      Assert.IsFalse(ZCompressor.Unzip(text, PathOf("out")));
      Assert.IsFalse(ZCompressor.RecreateFullXmlFromFile(text, PathOf("full.xml")));
      Assert.IsFalse(File.Exists(PathOf("full.xml")));
      Assert.IsNull(ZCompressor.RecreateFullXmlFromBytes(new byte[] { (byte)'P' }));
    }

    [Test]
    public void RecreateFullXmlFromFile_and_FromBytes_rebuild_the_zipped_parts() {
      string zip = PathOf("m.oml");
      ZCompressor.Zip(zip, WriteParts("parts", false), "*.xml", 9);
      Assert.IsTrue(ZCompressor.RecreateFullXmlFromFile(zip, PathOf("full.xml")));
      Assert.AreEqual(Full, File.ReadAllText(PathOf("full.xml")));
      Assert.AreEqual(Full, ZCompressor.RecreateFullXmlFromBytes(File.ReadAllBytes(zip)).OuterXml);
    }

    [TestCase(false)]
    [TestCase(true)]
    public void RecreateFullXmlFromDirectory_rebuilds_xml_or_xmlz_parts(bool compressed) {
      // With compressed true the parts are written as .xmlz; the stray plain part then checks that
      // it is ignored.
      string dir = WriteParts("parts", compressed);
      if (compressed) {
        // A folder with eSpace.xmlz is read from its .xmlz parts only.
        File.WriteAllText(Path.Combine(dir, "Part2.xml"), "<stray/>");
      }
      ZCompressor.RecreateFullXmlFromDirectory(dir, PathOf("full.xml"));
      Assert.AreEqual(Full, File.ReadAllText(PathOf("full.xml")));
    }

    [Test]
    public void GetRealXml_keeps_extFile_tags_past_the_depth() {
      Assert.AreEqual("<eSpace><P><extFile key=\"part2\"/></P></eSpace>",
        ZCompressor.GetRealXml(WriteParts("parts", false), "eSpace", 1));
    }
  }
}
