using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Drawing;

namespace PdfNET
{
	/// <summary>
	/// This class merges PDF files .
	/// </summary>
	[ComVisible(false)]
	public class PdfMerge : Collection<PdfMergeFile>
	{
		private EventHandler<PdfMergeProcessingEventArgs> processing;

		private PdfExportSettings pex = new PdfExportSettings();

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfMerge"/> class.
		/// </summary>
		public PdfMerge()
			: base()
		{ }

		/// <summary>
		/// Removes all files from the merge process.
		/// </summary>
		protected override void ClearItems()
		{
			base.ClearItems();
		}

		/// <summary>
		/// Inserts a <see cref="PdfMergeFile"/> into the merge process at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The <see cref="PdfMergeFile"/> to insert.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
		protected override void InsertItem(int index, PdfMergeFile item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			base.InsertItem(index, item);
		}

		/// <summary>
		/// Removes the <see cref="PdfMergeFile"/> at the specified index from the merge process.
		/// </summary>
		/// <param name="index">The zero-based index of the element to be removed.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is greater or less than a possible value.</exception>
		protected override void RemoveItem(int index)
		{
			if (index < 0 || index >= Count)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// Replaces the <see cref="PdfMergeFile"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to be replaced.</param>
		/// <param name="item">The new <see cref="PdfMergeFile"/> value for the element at the specified index.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
		protected override void SetItem(int index, PdfMergeFile item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			base.SetItem(index, item);
		}

		/// <summary>
		/// Gets or sets <see cref="PdfExportSettings"></see>.
		/// </summary>
		/// <exception cref="ArgumentNullException">value is null</exception>
		public PdfExportSettings PdfExportSettings
		{
			get
			{
				return pex;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("PdfExportSettings");
				}

				pex = value;
			}
		}

		/// <summary>
		/// Every node's path, joined to root, must be a key in both dictionaries, or the lookup
		/// throws KeyNotFoundException. Only files with a non-empty bookmark are recorded, and keys
		/// match FilePath exactly.
		/// </summary>
		private void BuildBookmarks(PdfWriter writer, PdfOutline parentOutl, string root, IList<BookmarkTreeNode> bookmarks, Dictionary<string, int> fileToPage, Dictionary<string, ArrayList> fileToBookmark, BookmarkTreeBuilder bld)
		{
			foreach (BookmarkTreeNode bookmark in bookmarks)
			{
				// Leading backslashes are trimmed because Path.Combine returns the second path
				// alone when it is rooted, which would drop root.
				string path = Path.Combine(root, bookmark.Path.TrimStart(new char[] { '\\' }));
				int page = fileToPage[path];
				PdfDestination dest = new PdfDestination(PdfDestination.FIT);
				PdfAction action = PdfAction.GotoLocalPage(page, dest, writer);
				
				string title = Path.GetFileNameWithoutExtension(bookmark.Text);
				// A mapped original name replaces the node text as the title.
				if (bld != null && bld.PdfToOrig != null && bld.PdfToOrig.ContainsKey(path))
				{
					title = Path.GetFileNameWithoutExtension(bld.PdfToOrig[path]);
				}

				PdfOutline outl = new PdfOutline(parentOutl, action, title);

				ArrayList ol = fileToBookmark[path];
				// Source bookmarks go only under leaf nodes, so child nodes are never mixed with
				// the file's own outline.
				if (ol != null && bookmark.Nodes.Count == 0)
				{
					BuildSimpleOutlines(writer, outl, ol);
				}

				BuildBookmarks(writer, outl, root, bookmark.Nodes, fileToPage, fileToBookmark, bld);
			} 
		}

		internal void BuildSimpleOutlines(PdfWriter writer, PdfOutline parentOutline, ArrayList simpleOutlines)
		{
			foreach (Hashtable item in simpleOutlines)
			{
				BuildSimpleOutline(writer, parentOutline, item);
			} 
		}

		/// <summary>
		/// Only GoTo entries with a page and a title are added. A skipped entry drops its kids too.
		/// </summary>
		private void BuildSimpleOutline(PdfWriter writer, PdfOutline parentOutline, Hashtable hash)
		{
			if ("GoTo".Equals( hash["Action"]))
			{
				string page = hash["Page"] as string;
				if (!string.IsNullOrEmpty(page))
				{
					page = page.Trim();
					// The page number is the text before the first space, e.g. "5 XYZ 0 792 0"
					// gives 5. A value with no space is skipped, and a non-numeric first token
					// makes int.Parse throw.
					int pos = page.IndexOf(' ');
					if (pos > 0)
					{
						int topage = int.Parse(page.Substring(0, pos).Trim());

						PdfDestination dest = new PdfDestination(PdfDestination.FIT); ;
						string title = hash["Title"] as string;
						if (!string.IsNullOrEmpty(title))
						{
							PdfAction action = PdfAction.GotoLocalPage(topage, dest, writer);
							PdfOutline outl = new PdfOutline(parentOutline, action, title);
							ArrayList kids = hash["Kids"] as ArrayList;
							if (kids != null)
							{
								BuildSimpleOutlines(writer, outl, kids);
							}
						}
					}
				}
			}	
		}

		/// <summary>
		/// Begins the merge process.
		/// </summary>
		/// <param name="destPdfFile">The PDF file that will be created.</param>
		/// <exception cref="InvalidOperationException">There is no files to merge.</exception>
		public void Process(string destPdfFile)
		{
			Process(destPdfFile, null);
		}

		/// <summary>
		/// Begins the merge process.
		/// </summary>
		/// <param name="destPdfFile">The PDF file that will be created.</param>
		/// <param name="builder">A BookmarkTreeBuilder object that will be used to create a bookmark tree in the output PDF file.</param>
		/// <exception cref="InvalidOperationException">There is no files to merge.</exception>
		public void Process(string destPdfFile, BookmarkTreeBuilder builder)
		{
			// Validation failures throw before the Start event, so neither Start nor End is raised
			// for them.
			if (this.Count == 0)
			{
				throw new InvalidOperationException("At least one file should be added to the merge process");
			}

			if (string.IsNullOrEmpty(destPdfFile))
			{
				throw new ArgumentNullException("destPdfFile");
			}


			Dictionary<string, int> fileToPage = new Dictionary<string,int>();
			Dictionary<string, ArrayList> fileToBookmark = new Dictionary<string,ArrayList>();

			this.OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.Start, null));
			try
			{
				Document doc = null;
				FileStream fs = null;
				PdfCopy pdfCpy = null;
				PdfDemo demo = null;

				try
				{
					// Output pages are 1-based, so pageOffset is where the current file starts.
					// bmOffset is the number of pages already written, used to shift that file's
					// own bookmarks. With files of 3 and 5 pages, the second starts at page 4 and
					// its bookmarks shift by 3.
					int pageOffset = 1;
					int bmOffset = 0;
					for (int i = 0; i <  Count ; i++)
					{
						string bFilePath = this[i].FilePath;
						string bBookmark = this[i].Bookmark;
						this.OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.ProcessFile, this[i]));

						PdfReader reader = new PdfReader(bFilePath);
						int pgCount = reader.NumberOfPages;
						try
						{
							reader.ConsolidateNamedDestinations();
							// The output is created only for the first file, whose first page
							// gives the document's initial page size. The demo object is also
							// created once here.
							if (doc == null)
							{
								doc = new Document(reader.GetPageSizeWithRotation(1));
								fs = new FileStream(destPdfFile, FileMode.Create);
								pdfCpy = new PdfCopy(doc, fs);
								pex.Metadata.Apply(pdfCpy);

								doc.Open();

								demo = PdfDemo.CreateDemo(Features.MergeFiles, pdfCpy.DirectContent, new SizeF(600, 600));
							}

							for (int pg = 1; pg <= reader.NumberOfPages; pg++)
							{
								pdfCpy.AddPage(pdfCpy.GetImportedPage(reader, pg));
							}

							// Form fields are copied only from files that have a form.
							if (reader.AcroForm != null)
							{
								pdfCpy.CopyAcroForm(reader);
							}
						}
						finally
						{
							reader.Close();
						}

						if (!string.IsNullOrEmpty(bBookmark) || builder != null)
						{
							if (builder == null)
							{
								PdfDestination dest = new PdfDestination(PdfDestination.FIT);
								PdfAction action = PdfAction.GotoLocalPage(pageOffset, dest, pdfCpy);

								PdfOutline bookmark = new PdfOutline(pdfCpy.RootOutline, action, bBookmark);

								ArrayList bookmarks = SimpleBookmark.GetBookmark(reader);
								if (bookmarks != null)
								{
									if (bmOffset != 0)
										SimpleBookmark.ShiftPageNumbers(bookmarks, bmOffset, null);

									BuildSimpleOutlines(pdfCpy, bookmark, bookmarks);
								}
							}
							else
							{
								// With a builder, outlines are deferred until every file is
								// merged, so only page starts and shifted bookmarks are recorded
								// here.
								fileToPage[bFilePath] = pageOffset;
								ArrayList bookmarks = SimpleBookmark.GetBookmark(reader);
								if (bookmarks != null && bmOffset != 0)
									SimpleBookmark.ShiftPageNumbers(bookmarks, bmOffset, null);

								fileToBookmark[bFilePath] = bookmarks;
							}
						}

						pageOffset += pgCount;
						bmOffset += pgCount;

					}

					if (builder != null)
					{
						List<BookmarkTreeNode> bks = new List<BookmarkTreeNode>(builder.Build());
						BuildBookmarks(pdfCpy, pdfCpy.RootOutline, builder.Root, bks, fileToPage, fileToBookmark, builder);
					}

					if (doc != null)
					{
						doc.Close();
					}

					// The stamping pass reads back the closed output, draws the demo mark over
					// each page into a temporary stream, then overwrites the destination file.
					if (demo != null)
					{
						PdfReader reader = new PdfReader(destPdfFile);
						try
						{
							using (PdfTempStream tempSteam = new PdfTempStream())
							{
								PdfStamper stamper = new PdfStamper(reader, tempSteam);

								for (int i = 1; i <= reader.NumberOfPages; i++)
								{
									iTextSharp.text.Rectangle rect = reader.GetPageSizeWithRotation(i);
									SizeF size = new SizeF(rect.Width, rect.Height);
									demo.EnableSubset();
									demo.Apply(stamper.GetOverContent(i), size);
								}

								// This keeps the temporary stream open after the stamper closes,
								// so it can still be copied.
								stamper.Writer.CloseStream = false;

								stamper.Close();
								// The reader must release the destination before it is reopened
								// with FileMode.Create. Clearing it stops the finally block from
								// closing it twice.
								reader.Close();
								reader = null;

								using (FileStream fileStream = new FileStream(destPdfFile, FileMode.Create))
								{
									tempSteam.CopyTo(fileStream);
								}
							}

						}
						catch(Exception ex)
						{
							throw new PdfMergeException("Failed to merge", ex);
						}
						finally
						{
							if (reader != null)
							{
								reader.Close();
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Each close is tried separately and its errors are dropped, so one failure
					// does not skip the rest before the original exception is rethrown.
					try
					{
						if (doc != null)
						{
							doc.Close();
						}
					}
					catch
					{ }
					finally
					{
						doc = null;
					}

					try
					{
						if (pdfCpy != null)
						{
							pdfCpy.Close();
						}
					}
					catch
					{ }
					finally
					{
						pdfCpy = null;
					}

					try
					{
						if (fs != null)
						{
							fs.Close();
						}
					}
					catch
					{ }
					finally
					{
						fs = null;
					}

					throw ex;
				}
			}
			catch (Exception ex)
			{
				// A partial output file is deleted. A failure to delete is only logged, so the
				// merge error is what the caller sees.
				try
				{
					if (!string.IsNullOrEmpty(destPdfFile))
					{
						if (File.Exists(destPdfFile))
						{
							File.Delete(destPdfFile);
						}
					}
				}
				catch (Exception ex2)
				{
					DebugLog.Append("Failed to delete the temp file #07 " + destPdfFile, ex2);
				}

				throw new PdfMergeException("The PDF merge process failed.", ex);
			}
			finally
			{
				// End is raised even when the merge fails.
				this.OnProcessing(new PdfMergeProcessingEventArgs(PdfMergeProcessingType.End, null));
			}
		}

		/// <summary>
		/// Occurs in the merge process.
		/// </summary>
		public event EventHandler<PdfMergeProcessingEventArgs> Processing
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { processing += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { processing -= value; }
		}

		/// <summary>
		/// The method can be used in derived classes to handle Processing event.
		/// </summary>
		/// <param name="e">A PdfMergeProcessingEventArgs that contains the event data.</param>
		protected virtual void OnProcessing(PdfMergeProcessingEventArgs e)
		{
			// Handler exceptions are swallowed so a failing subscriber cannot abort the merge.
			try
			{
				if (processing != null)
				{
					processing(this, e);
				}
			}
			catch
			{ }
		}
	}
}
