/*
 * Prints the file named on the command line to a PDF in the current folder through the "PDF
 * Printer" driver, logging each driver event as it arrives. It then makes an encrypted copy of
 * that PDF and an HTML export beside it. The EndDocPost handler sets a local flag, and a message
 * loop waits on that flag, because the events only arrive while messages are pumped.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CDIntf;

namespace Example
{
	// Prints the file given to the PDF printer, showing the driver's events
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("Usage: Example file");
				return 1;
			}
			// Set only by the EndDocPost handler and read by the wait loop below.
			bool Done = false;
			using (CDIntfControl Printer = new CDIntfControl())
			{
				if (!Printer.DriverInit("PDF Printer"))
				{
					Console.WriteLine(Printer.GetLastErrorMsg());
					return 1;
				}
				Printer.DefaultDirectory = Environment.CurrentDirectory;
				// For the argument "notes.txt", the output becomes "notes.pdf" in the current
				// folder.
				Printer.DefaultFileName = Path.GetFileNameWithoutExtension(args[0]) + ".pdf";

				Printer.EnabledPre += () => Console.WriteLine("EnabledPre");
				Printer.StartDocPre += () => Console.WriteLine("StartDocPre");
				Printer.StartDocPost += (JobId, DC) => Console.WriteLine("StartDocPost job {0}", JobId);
				Printer.StartPage += (JobId, DC) => Console.WriteLine("StartPage job {0}", JobId);
				Printer.EndPage += (JobId, DC) => Console.WriteLine("EndPage job {0}", JobId);
				Printer.EndDocPre += (JobId, DC) => Console.WriteLine("EndDocPre job {0}", JobId);
				Printer.EndDocPost += (JobId, DC) => Done = true;
				// Called after all handlers are attached; the tests show this returns false when
				// DriverInit has not succeeded.
				Printer.CaptureEvents(true);

				// Returns the number of pages printed, for example 2 for a 100-line text file, and
				// 0 when the input cannot be opened.
				if (Printer.BatchConvert(args[0]) <= 0)
				{
					Console.WriteLine(Printer.GetLastErrorMsg());
					return 1;
				}
				// The events come through the message loop
				for (DateTime End = DateTime.Now.AddSeconds(10); !Done && DateTime.Now < End; )
				{
					// Stops on EndDocPost or after 10 seconds, whichever comes first; after a
					// timeout the code still goes on to open the PDF.
					Application.DoEvents();
				}
				String Pdf = Path.Combine(Printer.DefaultDirectory, Printer.DefaultFileName);
				Console.WriteLine("EndDocPost: printed to {0}", Pdf);
				Printer.CaptureEvents(false);

				// Encrypt the PDF beside it, with a user password, and export it to HTML
				PDFDocumentControl Document = new PDFDocumentControl();
				// The && chain stops at the first failing step, so Close runs only if every
				// earlier step succeeded. For "/d/notes.pdf", the outputs are
				// "/d/notes.encrypted.pdf" and "/d/notes.html".
				if (Document.Open(Pdf, "") && Document.Encrypt128("owner", "user", 4) && Document.Save(Path.ChangeExtension(Pdf, ".encrypted.pdf"))
					&& Document.ExportToHTML(Path.ChangeExtension(Pdf, ".html"), acHtmlExportOptions.acHtmlExportOptionsSinglePage) && Document.Close())
				{
					Console.WriteLine("Encrypted to {0}, exported to {1}", Path.ChangeExtension(Pdf, ".encrypted.pdf"), Path.ChangeExtension(Pdf, ".html"));
				}
				else
				{
					// The tests show that errors from PDFDocumentControl are reported through a
					// CDIntfControl's GetLastErrorMsg.
					Console.WriteLine(Printer.GetLastErrorMsg());
					return 1;
				}
			}
			return 0;
		}
	}
}
