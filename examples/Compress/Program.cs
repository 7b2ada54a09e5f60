using System;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using BridaNia.HubEdition.Compressor;
using DotNetDependencies;

namespace Compress {
  // Runs the jobs of 001, 002 and 003 on the files and folders named on the command line.
  // The file jobs go through OmlCompressor (002), which hands each call to ZCompressor (001).
  public static class Program {
    const string Usage = @"usage: Compress.exe
  compress <in> <out> | decompress <in> <out> | text <in> | bytes <in>
  zip <zipfile> <dir> <pattern> <level> | unzip <zipfile> <dir>
  fullxml <zipfile or dir> <out> | xmlbytes <zipfile> | realxml <dir> <key> <depth>
  regex <pattern> <input> [s][m][i] | installer";

    public static int Main(string[] args) {
      IOmlCompressor oml = new OmlCompressor();
      switch (args.Length > 0 ? args[0] : "") {
        case "compress":
          oml.Compress(args[1], args[2]);
          return Sizes(args[1], args[2]);
        case "decompress":
          oml.DecompressToFile(args[1], args[2]);
          return Sizes(args[1], args[2]);
        case "text":
          Console.WriteLine(oml.Decompress(args[1]));
          return 0;
        case "bytes":
          byte[] data = File.ReadAllBytes(args[1]), deflated = ZCompressor.CompressBinary(data);
          Console.WriteLine("{0} bytes, deflated {1}, back {2}", data.Length, deflated.Length,
            ZCompressor.DecompressBinary(deflated).Length);
          return 0;
        case "zip":
          oml.Zip(args[1], args[2], args[3], int.Parse(args[4]));
          return Sizes(args[1]);
        case "unzip":
          Console.WriteLine("unzipped: {0}", oml.Unzip(args[1], args[2]));
          return Sizes(Directory.Exists(args[2]) ? Directory.GetFiles(args[2]) : new string[0]);
        case "fullxml":
          if (Directory.Exists(args[1])) {
            oml.RecreateFullXmlFromDirectory(args[1], args[2]);
          } else if (!oml.RecreateFullXmlFromFile(args[1], args[2])) {
            Console.WriteLine("not a zip");
            return 1;
          }
          Console.WriteLine(File.ReadAllText(args[2]));
          return 0;
        case "xmlbytes":
          System.Xml.XmlDocument doc = ZCompressor.RecreateFullXmlFromBytes(File.ReadAllBytes(args[1]));
          Console.WriteLine(doc == null ? "not a zip" : doc.OuterXml);
          return doc == null ? 1 : 0;
        case "realxml":
          Console.WriteLine(oml.GetRealXml(args[1], args[2], int.Parse(args[3])));
          return 0;
        case "regex":
          return Regex(args[1], args[2], args.Length > 3 ? args[3] : "");
        case "installer":
          foreach (Installer installer in new xsp2.ProjectInstaller().Installers) {
            ServiceInstaller service = installer as ServiceInstaller;
            Console.WriteLine(service != null ? "ServiceInstaller " + service.ServiceName
              : "ServiceProcessInstaller " + ((ServiceProcessInstaller)installer).Account);
          }
          return 0;
      }
      Console.Error.WriteLine(Usage);
      return 2;
    }

    static int Regex(string pattern, string input, string flags) {
      IDotNetRegExp re = new DotNetRegExp();
      re.Pattern = pattern;
      re.Singleline = flags.Contains("s");
      re.Multiline = flags.Contains("m");
      re.IgnoreCase = flags.Contains("i");
      re.Init();
      Console.WriteLine("test: {0}", re.Test(input));
      Console.WriteLine("replace with [$0]: {0}", re.Replace(input, "[$0]"));
      IDotNetRegExpMatches matches = re.Execute(input);
      while (matches.MoveNext()) {
        Console.WriteLine("match {0} at {1}", matches.CurrentValue, matches.CurrentIndex);
      }
      return 0;
    }

    static int Sizes(params string[] files) {
      foreach (string file in files) {
        Console.WriteLine("{0}: {1} bytes", file, new FileInfo(file).Length);
      }
      return 0;
    }
  }
}
