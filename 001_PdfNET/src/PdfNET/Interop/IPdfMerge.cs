/*
 * Merge interface with fixed COM dispatch IDs: add files with bookmarks, remove by index, clear,
 * count, then Process writes to a destination path, returning a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace PdfNET.Interop
{
  /// <summary>
  /// .NET Interface for the PDF-NET SDK object.
  /// </summary>
  [Guid("78E313B3-5190-49ba-B4B7-55E25F5EC8D6")]
  public interface IPdfMerge
  {
    [DispId(1)]
    int AddFile(string bookmark, string filePath);
    
    [DispId(2)]
    void Remove(int index);
    
    [DispId(3)]
    void Clear();
    
    [DispId(4)]
    int Count
    { get; }
    
    [DispId(5)]
    bool Process(string destFilePath);
  }
}
