/*
 * Exception type for ZIP handling errors, created with or without a message.
 */
using System;

namespace ICSharpCode.SharpZipLib {
  /// <summary>
  ///  Exception for Zip
  /// </summary>
  public class ZipException : Exception {
    
    public ZipException() : base() { }
    public ZipException(string msg) : base(msg) {}
  }

}
