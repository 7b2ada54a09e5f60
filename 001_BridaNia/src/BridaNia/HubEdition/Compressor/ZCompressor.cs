/*
 * Compresses and inflates files and byte arrays as zlib deflate streams, builds and extracts ZIP
 * archives, and rebuilds one XML document from a set of separated parts. The rebuild path gathers
 * parts into a Hashtable keyed by lowercased file name. They come either from a ZIP (through the
 * Hashtable overload of Unzip) or from a directory (through GetDirectoryFiles). Starting at the
 * "eSpace" part or a given key, it then recursively replaces every extFile reference tag with the
 * contents of the part the tag names. Parts stored as .xmlz are inflated on the way through
 * DecompressBinary, and all copying between streams goes through PumpStream.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.IO;
using System.Text;
using System.Xml;

using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.Zip;

namespace BridaNia.HubEdition.Compressor {
  public static class ZCompressor {   

    /// <summary>
    /// Literal prefix of a reference tag; the name of the referenced part follows it up to the
    /// closing quote.
    /// </summary>
    private static String TagToFind = "<extFile key=\"";
    /// <summary>
    /// Matches UndoIds and UndoParentKey attributes, including their leading space, so they are
    /// stripped from every part before references are scanned.
    /// </summary>
    private static Regex undoIdsRegex = new Regex(" Undo(Ids|ParentKey)=\"[a-zA-Z0-9=;]*\"");
    /// <summary>
    /// Cached length of TagToFind (14), used to jump from a tag's start to its key.
    /// </summary>
    private static int TagToFindLength = TagToFind.Length;

    public static void DecompressFile(String inputFilename, String outputFilename) {
      // Always passes false, so the ZIP rebuild path is never tried here and the file is only
      // inflated.
      DecompressFile(inputFilename, outputFilename, false);
    }

    /// <summary>
    /// Writes a deflated copy of the input at best compression; with noWrap false the output
    /// carries the zlib header that the Inflater(false) readers in this class expect.
    /// </summary>
    public static void CompressFile(String inputFilename, String outputFilename) {
      FileStream inFile = null;
      FileStream outFile = null;
      try {
        inFile = File.OpenRead(inputFilename);
        outFile = File.Create(outputFilename);
        Deflater deflater = new Deflater(Deflater.BEST_COMPRESSION, false);
        DeflaterOutputStream s = new DeflaterOutputStream(outFile, deflater);
        PumpStream(inFile, s);
        s.Close();
        // Cleared after s is closed so the finally block closes outFile only when an earlier step
        // threw.
        outFile = null;
      } finally {
        if (inFile != null) {
          try {
            inFile.Close();
          } catch {}
        }
        if (outFile != null) {
          try {
            outFile.Close();
          } catch {}
        }
      }
    }

    public static byte[] DecompressBinary(byte[] input) {
      // Passes false, so the input is always treated as a raw deflate stream and never as a ZIP.
      return DecompressBinary(input, false);
    }

    /// <summary>
    /// In-memory counterpart of CompressFile; the result is complete only after s.Close flushes the
    /// deflater, which is why ToArray comes last.
    /// </summary>
    public static byte[] CompressBinary(byte[] input) {
      MemoryStream inFile = new MemoryStream(input, 0, input.Length);
      MemoryStream outFile = new MemoryStream();
      Deflater deflater = new Deflater(Deflater.BEST_COMPRESSION, false);
      DeflaterOutputStream s = new DeflaterOutputStream(outFile, deflater);
      PumpStream(inFile, s);
      inFile.Close();
      s.Close();
      return outFile.ToArray();
    }

    /// <summary>
    ///  Decompresses a deflated file and returns its contents as UTF-8 text.
    /// </summary>
    /// <param name="inputFilename">The input file name</param>
    /// <returns>The decompressed contents</returns>
    public static string Decompress(String inputFilename) {
      FileStream inFile = null;
      try {
        inFile = File.OpenRead(inputFilename);
        Inflater inF = new Inflater(false);
        InflaterInputStream s = new InflaterInputStream(inFile, inF);
        MemoryStream outFile = new MemoryStream();
        PumpStream(s, outFile);
        s.Close();
        // Cleared so the finally block closes the file only if inflating threw.
        inFile = null;
        outFile.Close();
        // ToArray still works after a MemoryStream is closed, so the buffer can be read here.
        return Encoding.UTF8.GetString(outFile.ToArray());
      } finally {
        if (inFile != null) {
          try {
            inFile.Close();
          } catch {}
        }
      }
    }

    /// <summary>
    ///  Zips all the files in a directory.
    ///  Not all directory structure is maintained, so you might lose file attributes.
    /// </summary>
    /// <param name="zipFile">The file where the resulting zip will be written.</param>
    /// <param name="directoryPath">The directory to crawl for files</param>
    /// <param name="pattern">Search pattern (ie. *.xml)</param>
    /// <param name="compressionLevel">Compression level (from 0 to 9)</param>
    public static void Zip(string zipFile, string directoryPath, string pattern, int compressionLevel) {
      FileStream fsInput = null;
      FileStream fsOutput = null;

      try {
        directoryPath = Path.GetFullPath(directoryPath);
        // get list of files
        Crc32 crc = new Crc32();
        // The whole archive is built in memory and written to zipFile only after every entry is
        // added, so zipFile is not created if reading any input throws.
        MemoryStream ms = new MemoryStream();
        ZipOutputStream zs = new ZipOutputStream(ms);
        zs.SetLevel(compressionLevel);
        // Only the top directory is searched; subdirectories are not walked.
        foreach (string file in Directory.GetFiles(directoryPath, pattern)) {
          byte[] data = null;
          fsInput = new FileStream(file, FileMode.Open, FileAccess.Read);
          data = new byte[fsInput.Length];
          fsInput.Read(data, 0, data.Length);
          fsInput.Close();
          fsInput = null;
          // Strips the directory prefix plus one separator: with directoryPath C:\d and file
          // C:\d\a.xml, relName is a.xml.
          string relName = Path.GetFullPath(file).Substring(directoryPath.TrimEnd(Path.DirectorySeparatorChar).Length+1);
          ZipEntry entry = new ZipEntry(relName);
          // The CRC is recomputed from zero for each file, then stored with the size on the entry
          // before PutNextEntry.
          crc.Reset();
          crc.Update(data);
          entry.Size = data.Length;
          entry.Crc = crc.Value;
          // Reassigns the entry's own current DateTime, so the timestamp stays as the entry was
          // created with.
          SetZipEntryTime(entry, entry.DateTime);
          zs.PutNextEntry(entry);
          zs.Write(data, 0, data.Length);
          zs.CloseEntry();
        }

        // close the stream
        zs.Finish();
        zs.Close();
        ms.Close();
        byte[] result = ms.ToArray();
        fsOutput = new FileStream(zipFile, FileMode.Create, FileAccess.Write);
        fsOutput.Write(result, 0, result.Length);

      } finally {
        if (fsInput != null) {
          try {
            fsInput.Close();
          } catch {}
        }
        if (fsOutput != null) {
          try {
            fsOutput.Close();
          } catch {}
        }
      }
    }

    /// <summary>
    ///  Unzips a protected file, WITHOUT joining it with the protected eSpace skeleton.
    ///  All files are written below the directory 'destinationPath'.
    /// </summary>
    /// <param name="file">The zipped input file</param>
    /// <param name="destinationPath">The directory where the files are written</param>
    public static bool Unzip(String file, String destinationPath) {
      // Returns false without extracting when the file is shorter than two bytes or does not begin
      // with PK.
      byte[] zipFile = ReadZipFile(file);
      if (zipFile == null) {
        return false;
      }
      return Unzip(zipFile, destinationPath);
    }

    /// <summary>
    ///  Recreates the full XML from a (separated) protected file, joining it with the protected eSpace skeleton
    /// </summary>
    /// <param name="inputFilename">The protected input file name</param>
    /// <param name="outputFilename">The full OML XML.</param>
    public static Boolean RecreateFullXmlFromFile(String inputFilename, String outputFilename) {
      Hashtable allFiles = new Hashtable();
      // Decompress incoming file (unzip)
      if (!Unzip(inputFilename, allFiles)) {
        return false;
      }

      StreamWriter writer = null;
      try {
        writer = new StreamWriter(outputFilename);
        // Starts from the part named eSpace with no depth limit.
        RecreateFullXml(writer, allFiles, "eSpace", -1);
        return true;
      } finally {
        if (writer != null) {
          try {
            writer.Close();
          } catch {}
        }
      }
    }

    /// <summary>
    ///  Recreates the full XML from a (separated) protected directory, joining it with the protected eSpace skeleton
    /// </summary>
    /// <param name="directory">The protected input directory</param>
    /// <param name="outputFilename">The full OML XML.</param>
    public static void RecreateFullXmlFromDirectory(string directory, string outputFilename) {
      StreamWriter writer = null;

      try {
        writer = new StreamWriter(outputFilename);
        // If the directory holds eSpace.xmlz, only .xmlz files are used as parts; otherwise only
        // .xml files are.
        RecreateFullXml(writer, GetDirectoryFiles(directory), "eSpace", -1);
      } finally {
        if (writer != null) {
          try {
            writer.Close();
          } catch {}
        }
      }
    }

    /// <summary>
    /// Returns a XML string that replaces the extFile tags with the reconstructed XML.
    /// </summary>    
    public static string GetRealXml(string directory, string key, int maxDepth) {
      StringWriter writer = new StringWriter();
      // maxDepth limits how many levels of references are expanded; deeper references stay as
      // extFile tags.
      RecreateFullXml(writer, GetDirectoryFiles(directory), key, maxDepth);
      return writer.ToString();
    }

    public static XmlDocument RecreateFullXmlFromBytes(byte[] oml) {
      Hashtable allFiles = new Hashtable();
      if (!Unzip(oml, allFiles)) {
        return null;
      }
      XmlDocument document = new XmlDocument();
      // With no resolver, LoadXml does not fetch external entities or DTDs named in the rebuilt
      // text.
      document.XmlResolver = null;
      StringBuilder builder = new StringBuilder();
      StringWriter writer = new StringWriter(builder);
      RecreateFullXml(writer, allFiles, "eSpace", -1);
      writer.Close();
      document.LoadXml(builder.ToString());
      return document;
    }

    private static void DecompressFile(String inputFilename, String outputFilename, bool tryUnzip) {
      // When tryUnzip is true, a ZIP input is rebuilt into full XML; the file is inflated as a
      // single deflate stream only if that returns false.
      if (tryUnzip) {
        if (RecreateFullXmlFromFile(inputFilename, outputFilename)) {
          return;
        }
      }
      FileStream inFile = null;
      FileStream outFile = null;
      try {
        inFile = File.OpenRead(inputFilename);
        Inflater inF = new Inflater(false);
        InflaterInputStream s = new InflaterInputStream(inFile, inF);
        outFile = File.Create(outputFilename);
        PumpStream(s, outFile);
        s.Close();
        // inFile is cleared after s is closed so the finally block skips it; outFile is always
        // closed there.
        inFile = null;
      } finally {
        if (inFile != null) {
          inFile.Close();
        }
        if (outFile != null) {
          outFile.Close();
        }
      }
    }

    // if asked, tries to unzip the input first; otherwise, or if that fails, inflates it.
    private static byte[] DecompressBinary(byte[] input, bool tryUnzip) {
      if (tryUnzip) {
        XmlDocument doc = RecreateFullXmlFromBytes(input);
        if (doc != null) {
          // The bytes are XmlDocument's reserialization, so they need not match the parts byte for
          // byte.
          return Encoding.UTF8.GetBytes(doc.OuterXml);
        }
      } 
      MemoryStream inFile = new MemoryStream(input, 0, input.Length);
      Inflater inF = new Inflater(false);
      InflaterInputStream s = new InflaterInputStream(inFile, inF);
      MemoryStream outFile = new MemoryStream();
      PumpStream(s, outFile);
      s.Close();
      outFile.Close();
      return outFile.ToArray();

    }

    /// <summary>
    ///  Copies the input stream to the output stream.
    /// </summary>
    /// <param name="input">The input stream.</param>
    /// <param name="output">The output stream.</param>
    private static void PumpStream(Stream input, Stream output) {
      // Reads in 64 KiB blocks until Read returns zero or less; neither stream is closed or
      // flushed, so callers do that.
      byte[] buffer = new byte[65536];
      while (true) {
        int n = input.Read(buffer, 0, buffer.Length);
        if (n <= 0)
          break;
        output.Write(buffer, 0, n);
      }
    }

    private static bool Unzip(String file, Hashtable allFiles) {
      byte[] zipFile = ReadZipFile(file);
      if (zipFile == null) {
        return false;
      }
      return Unzip(zipFile, allFiles);
    }

    /// <summary>
    /// Writes each file entry under destinationPath, creating subdirectories as needed; directory
    /// entries produce no output by themselves.
    /// </summary>
    private static bool Unzip(byte[] zipFile, String destinationPath) {
      if (!HasZipHeader(zipFile)) {
        return false;
      }

      FileStream outputStream = null;
      try {
        // Full destination path with a trailing separator, used to skip any entry whose resolved
        // path, for example one containing .., lies outside it.
        string rootPath = Path.GetFullPath(destinationPath + Path.DirectorySeparatorChar);
        MemoryStream inputStream = new MemoryStream(zipFile);
        ZipInputStream z = new ZipInputStream(inputStream);
        ZipEntry theEntry;
        while ((theEntry = z.GetNextEntry()) != null) {
          int size;
          byte[] data = new byte[1024];
          if (!theEntry.IsDirectory) {
            string name = destinationPath + Path.DirectorySeparatorChar + theEntry.Name;
            if (!Path.GetFullPath(name).StartsWith(rootPath, StringComparison.Ordinal)) {
              continue;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(name));
            // File.Create replaces an existing file of the same name.
            outputStream = File.Create(name);
            while ((size = z.Read(data, 0, data.Length)) > 0) {
              outputStream.Write(data, 0, size);
            }
            outputStream.Close();
            outputStream = null;
          }
        }
        z.Close();
        inputStream.Close();
        return true;
      } finally {
        if (outputStream != null) {
          try {
            outputStream.Close();
          } catch {}
        }
      }
    }

    /// <summary>
    /// Reads each file entry fully into memory as an OmlPart; a later entry whose name differs only
    /// in case replaces an earlier one.
    /// </summary>
    private static bool Unzip(byte[] zipFile, Hashtable allFiles) {
      if (!HasZipHeader(zipFile)) {
        return false;
      }
      MemoryStream inputStream = new MemoryStream(zipFile);
      ZipInputStream z = new ZipInputStream(inputStream);
      ZipEntry theEntry;
      while((theEntry = z.GetNextEntry()) != null) {
        if (!theEntry.IsDirectory) {
          int cur = 0, size;
          // A known size preallocates the buffer; a negative size gives an empty array, which is
          // replaced below.
          byte[] data = new byte[Math.Max(theEntry.Size, 0)];
          if (theEntry.Size < 0) {
            // Written in streaming mode: the size is known only once the entry is read.
            MemoryStream part = new MemoryStream();
            PumpStream(z, part);
            data = part.ToArray();
            cur = data.Length;
          }
          // Loops because a single Read may return fewer bytes than asked, and stops early if the
          // entry ends before its declared size.
          while (cur < data.Length) {
            size = z.Read(data, cur, data.Length-cur);
            if (size <= 0) {
              break;
            }
            cur += size;
          }
          // SharpZipLib 0.84 closes a deflated entry cleanly only after a read has returned 0.
          z.Read(new byte[1], 0, 1);
          allFiles[theEntry.Name.ToLower()] = new OmlPart(data);
        }      
      }
      z.Close();
      inputStream.Close();
      return true;
    }

    /// <summary>
    /// Returns null for files shorter than two bytes or not starting with PK; otherwise returns the
    /// whole file, header bytes included.
    /// </summary>
    private static byte[] ReadZipFile(String file) {
      FileStream fs = null;
      try {
        byte[] data = null;
        fs = new FileStream(file, FileMode.Open, FileAccess.Read);
        if (fs.Length < 2) {
          return null;
        }
        data = new byte[2];
        fs.Read(data, 0, 2);
        if (!ZCompressor.HasZipHeader(data)) {
          return null;
        }
        data = new byte[fs.Length];
        // The first two bytes were already consumed from fs and checked, so they are written back
        // as PK and the remaining Length-2 bytes are read in after them.
        ZCompressor.AddZipHeader(data);
        fs.Read(data, 2, data.Length-2);
        return data;

      } finally {
        if (fs != null) {
          try {
            fs.Close();
          } catch {}
        }
      }
    }
    
    private static bool HasZipHeader(byte[] data) {
      if (data.Length < 2) {
        return false;
      }
      // P and K are the first two bytes of the ZIP local file header signature.
      return data[0] == 'P' && data[1] == 'K';
    }

    private static void AddZipHeader(byte[] data) {
      data[0] = (byte)'P';
      data[1] = (byte)'K';
    }

    private static ZipEntry SetZipEntryTime(ZipEntry entry, DateTime time) {
      entry.DateTime = time;
      return entry;
    }

    private static Hashtable GetDirectoryFiles(string directory) {
      Hashtable allFiles = new Hashtable();
      // The presence of eSpace.xmlz picks one extension for the whole directory, so .xml and .xmlz
      // parts are never mixed.
      bool isCompressedProtected = File.Exists(directory + Path.DirectorySeparatorChar + "eSpace.xmlz");
      foreach (string file in Directory.GetFiles(directory, isCompressedProtected ? "*.xmlz" : "*.xml")) {
        // Keys are the bare lowercased file name, matching the lookups in GetFileContents.
        string fileName = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar.ToString()) + 1);
        allFiles[fileName.ToLower()] = new OmlPart(file);
      }
      return allFiles;
    }

    /// <summary>
    ///  Recreates the full XML from (separated) protected data.
    /// </summary>
    /// <param name="writer">Where the full XML is written</param>
    /// <param name="allFiles">All the separated input files</param>
    /// <param name="skeletonFile">Name of the file with the skeleton</param>
    /// <param name="maxDepth">Maximum depth of references to follow (-1 for no limit)</param>
    private static void RecreateFullXml(TextWriter writer, Hashtable allFiles, string skeletonFile, int maxDepth) {
      RecreateFullXml(writer, GetFileContents(allFiles, skeletonFile), allFiles, maxDepth, 0);
    }

    private static byte[] GetFileContents(Hashtable allFiles, string key) {
      // First check file key.xml : standard OML
      string fileName = key.ToLower() + ".xml";
      bool wasCompressed = false;
      OmlPart oml = (OmlPart)allFiles[fileName];
      if (oml == null) {
        // If not found, check file key.xmlz : compressed OML pre-5.2
        fileName += "z";
        wasCompressed = true;
        oml = (OmlPart)allFiles[fileName];
        if (oml == null) {
          return null;
        }
      }
      byte[] contents = oml.FileContents;
      if (wasCompressed) {
        contents = DecompressBinary(contents,false);
      }
      return contents;
    }

    /// <summary>
    ///  Recreates the full XML from (separated) protected data, joining data with its skeleton.
    /// </summary>
    /// <param name="data">The bytes with the input</param>
    /// <param name="inMemoryFiles">All the separated input files</param>    
    private static void RecreateFullXml(TextWriter writer, byte[] data, Hashtable inMemoryFiles, int maxDepth, int depth) {
      // Copies the text between reference tags to writer and replaces each tag with the rebuilt
      // text of the part it names, recursing with depth+1; output is streamed, not returned.
      int prevOffset = 0;
      string contents = Encoding.UTF8.GetString(data);
      contents = undoIdsRegex.Replace(contents, "");
      int off = contents.IndexOf(TagToFind);

      while (off != -1) {
        writer.Write(contents.Substring(prevOffset, off - prevOffset));
        // Position just past the tag's closing >.
        prevOffset = contents.IndexOf(">", off) + 1;
        int start = off + TagToFindLength;
        // Backs up over the closing quote, slash and > of a self-closing tag: for <extFile
        // key="abc"/> at offset 10, start is 24, prevOffset 30 and end 27, so refFile is abc.
        int end = prevOffset - 3;
        string refFile = contents.Substring(start, end - start);
        
        // With maxDepth 1, references in the skeleton (depth 0) are expanded, but references
        // inside those parts (depth 1) are written back as tags.
        if (maxDepth == -1 || depth < maxDepth) {
          RecreateFullXml(writer, GetFileContents(inMemoryFiles, refFile), inMemoryFiles, maxDepth, depth + 1);
        } else {
          // Rewrites the tag in self-closing form with the same key.
          writer.Write(TagToFind + refFile + "\"/>");
        }

        off = contents.IndexOf(TagToFind, prevOffset);
      }
      // Writes whatever follows the last tag, or the whole text when no tag was found.
      writer.Write(contents.Substring(prevOffset));
    }
  }

  /// <summary>
  /// Holds one part either as bytes or as a path; in-memory bytes win, a path is reread from disk
  /// on every FileContents access, and a part with neither yields null.
  /// </summary>
  internal class OmlPart {
    private string file;
    private byte[] data;
    public OmlPart(string file) {
      this.file = file;
    }
    public OmlPart(byte[] data) {
      this.data = data;
    }
    public byte[] FileContents {
      get {
        if (data != null) {
          return data;
        }
        if (file != null) {
          FileStream fs = null;
          byte[] fileData = null;
          try {
            fs = new FileStream(this.file, FileMode.Open, FileAccess.Read);
            fileData = new byte[fs.Length];
            fs.Read(fileData, 0, fileData.Length);
          } finally {
            if (fs != null) {
              fs.Close();
            }
          }
          return fileData;
        }
        return null;
      }
    }
  }
}
