using System.IO;
using System.Text;
using BridaNia.HubEdition.Compressor;
using NUnit.Framework;

namespace Backend.Tests {
  // A new temp folder for each test, and the split model parts that the compressor rebuilds.
  public abstract class TempFolder {
    protected string Dir;

    // The skeleton refers to Part1, which refers to part2 (keys match names in any case);
    // the Undo attributes are dropped on the way.
    protected const string Full = "<eSpace><P><Q /></P></eSpace>";
    static readonly string[] Parts = {
      "eSpace", "<eSpace UndoIds=\"a1;b=2\"><extFile key=\"Part1\"/></eSpace>",
      "Part1", "<P UndoParentKey=\"k9\"><extFile key=\"part2\"/></P>",
      "Part2", "<Q />" };

    [SetUp]
    public void MakeDir() {
      Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(Dir);
    }

    [TearDown]
    public void RemoveDir() {
      Directory.Delete(Dir, true);
    }

    protected string PathOf(string name) {
      return Path.Combine(Dir, name);
    }

    protected string Write(string name, string text) {
      File.WriteAllText(PathOf(name), text);
      return PathOf(name);
    }

    // Writes the parts into the folder sub, as .xml or deflated as .xmlz; returns the folder.
    protected string WriteParts(string sub, bool compressed) {
      Directory.CreateDirectory(PathOf(sub));
      for (int i = 0; i < Parts.Length; i += 2) {
        byte[] data = Encoding.UTF8.GetBytes(Parts[i + 1]);
        File.WriteAllBytes(PathOf(Path.Combine(sub, Parts[i] + (compressed ? ".xmlz" : ".xml"))),
          compressed ? ZCompressor.CompressBinary(data) : data);
      }
      return PathOf(sub);
    }
  }
}
