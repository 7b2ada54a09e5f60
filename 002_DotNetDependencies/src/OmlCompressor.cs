/*
 * Exposes archive and compression operations to COM by forwarding each interface call directly to
 * a static ZCompressor method, passing arguments and returning results unchanged. The class keeps
 * no fields, so an instance carries no state between calls.
 */
using System;
using BridaNia.HubEdition.Compressor;
using System.Runtime.InteropServices;

namespace DotNetDependencies
{
	[Guid("E1689B3D-37B4-452d-9B9E-B375F7C06A88")]
	public interface IOmlCompressor
	{
		void Zip(String zipFile, String directoryPath, String pattern, Int32 compressionLevel);
		Boolean Unzip(String file, String destinationPath);
		void Compress(String inputFilename, String outputFilename);
		String Decompress(String inputFilename);
		void DecompressToFile(String inputFilename, String outputFilename);
		Boolean RecreateFullXmlFromFile(String inputFilename, String outputFilename);
		void RecreateFullXmlFromDirectory(String directory, String outputFilename);
		String GetRealXml(String directory, String key, Int32 maxDepth);
	}


	[Guid("d5fdcc99-5203-4a76-a478-58ebe216e90f")]
	[ClassInterface(ClassInterfaceType.None)]
	public class OmlCompressor : IOmlCompressor
	{

		void IOmlCompressor.Zip(String zipFile, String directoryPath, String pattern, Int32 compressionLevel)
		{
			// The meaning of pattern and the accepted compressionLevel range are decided entirely
			// by ZCompressor.Zip.
			ZCompressor.Zip(zipFile, directoryPath, pattern, compressionLevel);
		}
		Boolean IOmlCompressor.Unzip(String file, String destinationPath)
		{
			return ZCompressor.Unzip(file, destinationPath);
		}
		void IOmlCompressor.Compress(String inputFilename, String outputFilename)
		{
			ZCompressor.CompressFile(inputFilename, outputFilename);
		}
		/// <summary>
		/// Decompress returns the result as a string from ZCompressor.Decompress, while
		/// DecompressToFile forwards to ZCompressor.DecompressFile with an output path.
		/// </summary>
		String IOmlCompressor.Decompress(String inputFilename)
		{
			return ZCompressor.Decompress(inputFilename);
		}
		void IOmlCompressor.DecompressToFile(String inputFilename, String outputFilename)
		{
			ZCompressor.DecompressFile(inputFilename, outputFilename);
		}
		Boolean IOmlCompressor.RecreateFullXmlFromFile(String inputFilename, String outputFilename)
		{
			return ZCompressor.RecreateFullXmlFromFile(inputFilename, outputFilename);
		}
		void IOmlCompressor.RecreateFullXmlFromDirectory(String directory, String outputFilename)
		{
			ZCompressor.RecreateFullXmlFromDirectory(directory, outputFilename);
		}
		String IOmlCompressor.GetRealXml(String directory, String key, Int32 maxDepth)
		{
			// The key and maxDepth values pass through unchanged, so any depth limit is applied
			// inside ZCompressor.GetRealXml.
			return ZCompressor.GetRealXml(directory, key, maxDepth);
		}
	}
}
