/*
 * Tests CDIntfControl: parameter round trips, failures without a session, licence and
 * default-printer errors, and a batch conversion whose events and bookmarks are recorded. The
 * static helpers for a temporary folder, text files, external tools and message pumping are shared
 * with the other test classes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CDIntf;
using Xunit;

namespace Tests
{
	public class CDIntfControlTests
	{
		/// <summary>
		/// Each call creates a new folder with a random name under the temp path.
		/// </summary>
		internal static String Folder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		// A text file of Lines lines "Name i"
		internal static String TextFile(String Folder, String Name, int Lines)
		{
			String File = Path.Combine(Folder, Name + ".txt");
			// For example, TextFile(f, "text", 3) writes the lines "text 1", "text 2" and "text 3"
			// to f/text.txt.
			System.IO.File.WriteAllLines(File, Enumerable.Range(1, Lines).Select(i => Name + " " + i));
			return File;
		}

		internal static String Run(String Program, params String[] Arguments)
		{
			// Arguments are joined with single spaces and are not quoted.
			Process Run = Process.Start(new ProcessStartInfo(Program, String.Join(" ", Arguments)) { RedirectStandardOutput = true, UseShellExecute = false });
			// All output is read before WaitForExit, so a full output pipe cannot block the child
			// while the test waits for it.
			String Output = Run.StandardOutput.ReadToEnd().Trim();
			Run.WaitForExit();
			return Output;
		}

		/// <summary>
		/// Driver events arrive through the window message loop, so this processes messages until
		/// Done returns true or the given number of seconds passes.
		/// </summary>
		static void Pump(Func<bool> Done, int Seconds)
		{
			for (DateTime End = DateTime.Now.AddSeconds(Seconds); !Done() && DateTime.Now < End; )
			{
				Application.DoEvents();
			}
		}

		[Fact]
		public void SettingsRoundTrip()
		{
			using (CDIntfControl Printer = new CDIntfControl())
			{
				Assert.True(Printer.PDFDriverInit("PDF Printer"));
				// A parameter that was never set reads as an empty string.
				Assert.Equal("", Printer.GetPrinterParamString("Unset"));
				Printer.FileNameOptions = 3;
				// The FileNameOptions property is stored as the printer parameter "options".
				Assert.Equal(3, Printer.GetPrinterParamInt("options"));
				Printer.DefaultDirectory = "/tmp";
				Printer.DefaultFileName = "out.pdf";
				Printer.ImageOptions = 2;
				Printer.PrinterLanguage = 4;
				Printer.HorizontalMargin = 10;
				Printer.VerticalMargin = 20;
				Printer.SetSimPostscript(true);
				Assert.Equal(new Object[] { "/tmp", "out.pdf", 2, 4, 10, 20 }, new Object[] { Printer.DefaultDirectory, Printer.DefaultFileName, Printer.ImageOptions, Printer.PrinterLanguage, Printer.HorizontalMargin, Printer.VerticalMargin });
				Assert.True(Printer.SetDefaultConfig());
				// SetDefaultConfig clears the file name to "" and resets the file name options,
				// image options and vertical margin to 0.
				Assert.Equal(new Object[] { "", 0, 0, 0 }, new Object[] { Printer.DefaultFileName, Printer.FileNameOptions, Printer.ImageOptions, Printer.VerticalMargin });
			}
		}

		[Fact]
		public void ExampleWithoutFileShowsUsage()
		{
			Assert.Equal(1, System.Reflection.Assembly.Load("Example").EntryPoint.Invoke(null, new Object[] { new String[0] }));
		}

		[Fact]
		public void NoSessionFails()
		{
			using (CDIntfControl Printer = new CDIntfControl())
			{
				// Without a successful DriverInit, setters return false, getters return null or 0,
				// CaptureEvents fails, and SetSimPostscript does not throw.
				Assert.False(Printer.DriverInit(""));
				Assert.Equal("No printer name given", Printer.GetLastErrorMsg());
				Assert.False(Printer.SetPrinterParamString("File Name", "a.pdf"));
				Assert.Null(Printer.DefaultDirectory);
				Assert.Equal(0, Printer.FileNameOptions);
				Assert.False(Printer.CaptureEvents(true));
				Printer.SetSimPostscript(true);
			}
		}

		[Fact]
		public void LicenceDefaultPrinterAndErrors()
		{
			using (CDIntfControl Printer = new CDIntfControl())
			{
				Assert.True(Printer.DriverInit("PDF Printer"));
				Assert.False(Printer.EnablePrinter("Company", "Code"));
				Assert.Equal("The licence code for Company is not valid", Printer.GetLastErrorMsg());
				Assert.False(new PDFDocumentControl().SetLicenseKey("Company", "Code"));
				// RestoreDefaultPrinter succeeds only once after each SetDefaultPrinter.
				Assert.False(Printer.RestoreDefaultPrinter());
				Assert.True(Printer.SetDefaultPrinter());
				Assert.True(Printer.RestoreDefaultPrinter());
				Assert.False(Printer.RestoreDefaultPrinter());
				Assert.Equal(0, Printer.BatchConvert("/nonexistent/text.txt"));
				Assert.Equal("Cannot open /nonexistent/text.txt", Printer.GetLastErrorMsg());
			}
		}

		[Fact]
		public void BatchConvertRaisesEventsAndTakesBookmarks()
		{
			String Folder = CDIntfControlTests.Folder();
			List<String> Events = new List<String>();
			List<int> Bookmarks = new List<int>();
			using (CDIntfControl Printer = new CDIntfControl())
			{
				Assert.True(Printer.DriverInit("PDF Printer"));
				Printer.DefaultDirectory = Folder;
				Printer.EnabledPre += () => Events.Add("EnabledPre");
				Printer.StartDocPre += () => Events.Add("StartDocPre");
				Printer.StartDocPost += (JobId, DC) => Events.Add("StartDocPost " + JobId);
				Printer.StartPage += (JobId, DC) =>
				{
					Events.Add("StartPage " + JobId);
					// Bookmark ids count up across the document: page 1 gets 1 and 2, page 2 gets
					// 3 and 4. A parent id that does not exist yields -2.
					int Bookmark = Printer.SetBookmark(DC, 0, "Page");
					Bookmarks.Add(Bookmark);
					Bookmarks.Add(Printer.SetBookmark(DC, Bookmark, "Child"));
					Bookmarks.Add(Printer.SetBookmark(DC, 99, "Unknown parent"));
				};
				Printer.EndPage += (JobId, DC) => Events.Add("EndPage " + JobId);
				Printer.EndDocPre += (JobId, DC) => Events.Add("EndDocPre " + JobId);
				Printer.EndDocPost += (JobId, DC) => Events.Add("EndDocPost " + JobId);
				Assert.True(Printer.CaptureEvents(true));
				// Capturing events sets FileNameOptions to 0x20; stopping the capture resets it to
				// 0.
				Assert.Equal(0x20, Printer.FileNameOptions);

				Assert.Equal(2, Printer.BatchConvert(TextFile(Folder, "text", 100)));
				// Two pages give nine events: three at the start, StartPage and EndPage for each
				// page, then EndDocPre and EndDocPost.
				Pump(() => Events.Count == 9, 10);
				// The job id is taken from StartDocPost; every event from that one on must end
				// with it.
				String Job = Events[2].Split(' ')[1];
				Assert.Equal(new[] { "EnabledPre", "StartDocPre", "StartDocPost", "StartPage", "EndPage", "StartPage", "EndPage", "EndDocPre", "EndDocPost" }, Events.Select(e => e.Split(' ')[0]));
				Assert.All(Events.Skip(2), e => Assert.EndsWith(" " + Job, e));
				Assert.Equal("2", Run("qpdf", "--show-npages", Path.Combine(Folder, "text.pdf")));
				Assert.Equal(new[] { 1, 2, -2, 3, 4, -2 }, Bookmarks);
				Assert.True(Printer.SetBookmark(IntPtr.Zero, 0, "No page") < 0);

				Assert.True(Printer.CaptureEvents(false));
				Assert.Equal(0, Printer.FileNameOptions);
				Printer.DefaultFileName = "again.pdf";
				Assert.Equal(2, Printer.BatchConvert(Path.Combine(Folder, "text.pdf")));
				// With capture off, the second conversion must add no events; the one-second pump
				// gives any late ones a chance to arrive.
				Pump(() => false, 1);
				Assert.Equal(9, Events.Count);
				Assert.Equal("2", Run("qpdf", "--show-npages", Path.Combine(Folder, "again.pdf")));
			}
		}
	}
}
