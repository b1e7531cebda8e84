/*
 * Runs the BarcodeConsole program's entry point with the current directory set to a new temporary
 * folder. It then checks that barcode.bmp there is a 330x180 BMP that ZXing reads back as the
 * argument.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Reflection;
using Xunit;
using ZXing;

namespace Tests
{
	public class BarcodeConsoleTests
	{
		[Fact]
		public void WritesBarcodeOfTheArgument()
		{
			String Folder = CDIntfControlTests.Folder();
			String Previous = Environment.CurrentDirectory;
			// The program writes to the current directory, so it is switched for the call and
			// restored in finally, even if the call throws.
			Environment.CurrentDirectory = Folder;
			try
			{
				Assembly.Load("BarcodeConsole").EntryPoint.Invoke(null, new object[] { new String[] { "a b c d e f g h i j k l" } });
			}
			finally
			{
				Environment.CurrentDirectory = Previous;
			}
			using (Bitmap Image = new Bitmap(Path.Combine(Folder, "barcode.bmp")))
			{
				Assert.Equal(new Size(330, 180), Image.Size);
				Assert.Equal(ImageFormat.Bmp.Guid, Image.RawFormat.Guid);
				Assert.Equal("a b c d e f g h i j k l", new BarcodeReader().Decode(Image).Text);
			}
		}
	}
}
