/*
 * Sends one set of XML parts through every compressor call: zip and unzip, rebuild the full XML
 * from the archive and from the folder, then compress and decompress it. Every route must yield
 * the same text as Full.
 */
using System.IO;
using DotNetDependencies;
using NUnit.Framework;

namespace Backend.Tests {
  public class OmlCompressorTests : TempFolder {

    [Test]
    public void Each_call_reaches_ZCompressor() {
      IOmlCompressor oml = new OmlCompressor();
      string parts = WriteParts("parts", false), zip = PathOf("m.oml");
      oml.Zip(zip, parts, "*.xml", 9);
      Assert.IsTrue(oml.Unzip(zip, PathOf("out")));
      Assert.IsTrue(File.Exists(PathOf("out/Part1.xml")));
      Assert.IsTrue(oml.RecreateFullXmlFromFile(zip, PathOf("a.xml")));
      oml.RecreateFullXmlFromDirectory(parts, PathOf("b.xml"));
      oml.Compress(PathOf("a.xml"), PathOf("a.z"));
      oml.DecompressToFile(PathOf("a.z"), PathOf("c.xml"));
      // Three files built by three different routes must all hold identical text.
      foreach (string file in new[] { "a.xml", "b.xml", "c.xml" }) {
        Assert.AreEqual(Full, File.ReadAllText(PathOf(file)));
      }
      Assert.AreEqual(Full, oml.Decompress(PathOf("a.z")));
      Assert.AreEqual(Full, oml.GetRealXml(parts, "eSpace", -1));
    }
  }
}
