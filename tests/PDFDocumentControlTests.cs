/*
 * Tests PDFDocumentControl on PDFs that the driver prints from generated text files. The text
 * files hold 60 lines per page, so 100 lines make 2 pages and page 2 starts at "doc 61". Results
 * are checked with the external tools qpdf, pdftotext and file, and with the exported text itself.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using CDIntf;
using Xunit;
using static System.IO.File;
using static Tests.CDIntfControlTests;

namespace Tests
{
	public class PDFDocumentControlTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder.
		/// </summary>
		String Folder = CDIntfControlTests.Folder();

		// Prints Lines lines "Name i" to Name.pdf
		String Pdf(String Name, int Lines)
		{
			// Return values are not checked here; the PDF takes the text file's name because
			// DefaultFileName is left unset.
			using (CDIntfControl Printer = new CDIntfControl())
			{
				Printer.DriverInit("PDF Printer");
				Printer.DefaultDirectory = Folder;
				Printer.BatchConvert(TextFile(Folder, Name, Lines));
			}
			return Path.Combine(Folder, Name + ".pdf");
		}

		PDFDocumentControl Open(String Name, int Lines)
		{
			PDFDocumentControl Document = new PDFDocumentControl();
			Assert.True(Document.Open(Pdf(Name, Lines), ""));
			return Document;
		}

		/// <summary>
		/// Always writes saved.pdf in the folder and closes the document, so a document can be
		/// reopened afterwards.
		/// </summary>
		String Saved(PDFDocumentControl Document)
		{
			String File = Path.Combine(Folder, "saved.pdf");
			Assert.True(Document.Save(File));
			Assert.True(Document.Close());
			return File;
		}

		[Fact]
		public void OpenSaveCloseAndTheirErrors()
		{
			PDFDocumentControl Document = new PDFDocumentControl();
			// Close fails when no document is open, and also on a second Close.
			Assert.False(Document.Close());
			Assert.False(Document.Open(Path.Combine(Folder, "missing.pdf"), ""));
			// The open error is read through a new CDIntfControl, so the last error message is not
			// tied to one instance.
			Assert.EndsWith("missing.pdf: No such file or directory", new CDIntfControl().GetLastErrorMsg());
			Assert.False(Document.Open(TextFile(Folder, "text", 1), ""));
			Assert.True(Document.Open(Pdf("doc", 1), ""));
			// A failed Save leaves the document open, so Saved below can still save and close it.
			Assert.False(Document.Save("/nonexistent/saved.pdf"));
			Assert.Contains("doc 1", Run("pdftotext", Saved(Document), "-"));
			Assert.False(Document.Close());
		}

		[Fact]
		public void AppendAddsThePages()
		{
			PDFDocumentControl Document = Open("doc", 100);
			// Two pages plus one appended page give 3, and the appended text lands on page 3.
			Assert.True(Document.Append(Pdf("more", 1), ""));
			Assert.False(Document.Append(Path.Combine(Folder, "missing.pdf"), ""));
			String File = Saved(Document);
			Assert.Equal("3", Run("qpdf", "--show-npages", File));
			Assert.Contains("more 1", Run("pdftotext", "-f", "3", File, "-"));
		}

		[Fact]
		public void MergeRepeatsAboveThePages()
		{
			PDFDocumentControl Document = Open("doc", 100);
			// The page count stays at 2 after the merge, and page 2 shows both the stamp text and
			// its own line "doc 62".
			Assert.True(Document.Merge(Pdf("stamp", 1), "", 3));
			String File = Saved(Document);
			Assert.Equal("2", Run("qpdf", "--show-npages", File));
			Assert.Contains("stamp", Run("pdftotext", "-f", "2", File, "-"));
			Assert.Contains("doc 62", Run("pdftotext", "-f", "2", File, "-"));
		}

		[Fact]
		public void EncryptedFileOpensWithItsPasswordOnly()
		{
			PDFDocumentControl Document = Open("doc", 1);
			Document.Encrypt("owner", "user", 4);
			// Encrypt produces revision 2 and Encrypt128 produces revision 3 security handlers;
			// both open with the user password.
			Assert.Contains("R = 2", Run("qpdf", "--show-encryption", "--password=user", Saved(Document)));
			Document = Open("doc", 1);
			Document.Encrypt128("owner", "user", 4 + 16);
			String File = Saved(Document);
			Assert.Contains("R = 3", Run("qpdf", "--show-encryption", "--password=user", File));
			// A wrong password fails, while the user password and the owner password both open the
			// file.
			Assert.False(Document.Open(File, "wrong"));
			Assert.True(Document.Open(File, "user"));
			Assert.True(Document.Close());
			Assert.True(Document.Open(File, "owner"));
		}

		[Fact]
		public void LinearizeAndOptimize()
		{
			PDFDocumentControl Document = Open("doc", 100);
			Assert.True(Document.Linearize());
			Document.Optimize(1);
			String File = Saved(Document);
			Assert.Contains("no linearization errors", Run("qpdf", "--check-linearization", File));
			// After Optimize(1), the saved file contains object streams (/ObjStm).
			Assert.Contains("/ObjStm", ReadAllText(File));
		}

		[Fact]
		public void PrintSendsThePagesToThePrinter()
		{
			PDFDocumentControl Document = Open("doc", 130);
			using (CDIntfControl Printer = new CDIntfControl())
			{
				// The output folder and file name are set on the session for "Other Printer",
				// which the document then prints to.
				Printer.DriverInit("Other Printer");
				Printer.DefaultDirectory = Folder;
				Printer.DefaultFileName = "printed.pdf";
				// Printing pages 2–3 twice gives 4 pages, and the last of them is page 3, holding
				// "doc 121".
				Assert.True(Document.Print("Other Printer", 2, 3, 2));
				Assert.False(Document.Print("Unknown Printer", 1, 1, 1));
				Assert.Equal("No printer Unknown Printer", Printer.GetLastErrorMsg());
			}
			String File = Path.Combine(Folder, "printed.pdf");
			Assert.Equal("4", Run("qpdf", "--show-npages", File));
			Assert.Contains("doc 121", Run("pdftotext", "-f", "4", File, "-"));
		}

		[Fact]
		public void ExportsToRtfHtmlJpegAndExcel()
		{
			PDFDocumentControl Document = Open("doc", 100);
			String File = Path.Combine(Folder, "export");
			Assert.True(Document.ExportToRTF(File + ".rtf", acRtfExportOptions.acRtfExportOptionsFullRTF, true));
			// The full RTF export starts with {\rtf1, and page 2's first line ends in a \par mark.
			Assert.Matches("(?s)^\\{\\\\rtf1.*doc 61\\\\par", ReadAllText(File + ".rtf"));
			Assert.True(Document.ExportToRTF(File + ".txt", acRtfExportOptions.acRtfExportOptionsText, false));
			Assert.StartsWith("doc 1\n", ReadAllText(File + ".txt"));
			Assert.True(Document.ExportToHTML(File + "1.html", acHtmlExportOptions.acHtmlExportOptionsLayers));
			Assert.True(Document.ExportToHTML(File + "2.html", acHtmlExportOptions.acHtmlExportOptionsSinglePage));
			Assert.True(Document.ExportToHTML(File + "3.html", acHtmlExportOptions.acHtmlExportOptionsMultiplePages));
			Assert.Contains("position:absolute", ReadAllText(File + "1.html"));
			// Multiple-page HTML export writes one file per page, named with "-" and the page
			// number, as in export3-2.html.
			Assert.Contains("doc 61", ReadAllText(File + "3-2.html"));
			Assert.True(Document.ExportToJPEG(File + ".jpg", acJpegExportOptions.acJpegExportOptionsLow));
			// JPEG export writes one image per page in the same "-n" naming, here 1275x1650
			// pixels.
			Assert.Contains("1275x1650", Run("file", File + "-2.jpg"));
			Assert.True(Document.ExportToEXCEL(File + ".xml", acExcelExportOptions.acExcelExportOptionsSingleSheet));
			Assert.True(Document.ExportToEXCEL(File + "s.xml", acExcelExportOptions.acExcelExportOptionsMultipleSheets));
			// The single-sheet export holds one Worksheet, and the multiple-sheet export holds one
			// per page, which makes two here.
			Assert.Single(Regex.Matches(ReadAllText(File + ".xml"), "<Worksheet"));
			Assert.Equal(2, Regex.Matches(ReadAllText(File + "s.xml"), "<Worksheet").Count);
			Assert.Contains("<Cell><Data ss:Type=\"String\">doc 61</Data></Cell>", ReadAllText(File + ".xml"));
		}
	}
}
