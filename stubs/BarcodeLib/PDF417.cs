// Stand-in for BarcodeLib's PDF417 (BarcodeLib.Barcode.PDF417): only the members BarcodeConsole uses,
// handing the encoding and the drawing on to ZXing.Net.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.PDF417;
using ZXing.PDF417.Internal;

namespace BarcodeLib.Barcode.PDF417
{
	// Values as ZXing's Compaction
	public enum CompactionMode
	{
		TEXT = 1
	}

	// Values as ZXing's PDF417ErrorCorrectionLevel
	public enum ErrorCorrectionLevel
	{
		LEVEL0 = 0
	}

	public class PDF417
	{
		public String Data;
		public int Columns;
		// 0: as many rows as the data needs
		public int Rows;
		public CompactionMode Mode;
		public ErrorCorrectionLevel ECL;
		public bool Compact;
		// Width of one module in pixels
		public int BarWidth = 1;
		public ImageFormat ImageFormat = ImageFormat.Png;
		public int ImageWidth;
		public int ImageHeight;

		BitMatrix matrix;

		// Encodes Data and sets the image size to the barcode's own
		public void updateProperties()
		{
			PDF417EncodingOptions options = new PDF417EncodingOptions();
			options.Margin = 0;
			options.Compact = Compact;
			options.Compaction = (Compaction)Mode;
			options.ErrorCorrection = (PDF417ErrorCorrectionLevel)ECL;
			options.Dimensions = new Dimensions(Columns, Columns, Rows > 0 ? Rows : 3, Rows > 0 ? Rows : 90);
			matrix = new PDF417Writer().encode(Data, BarcodeFormat.PDF_417, 0, 0, options.Hints);
			ImageWidth = matrix.Width * BarWidth;
			ImageHeight = matrix.Height * BarWidth;
		}

		// Draws the barcode in ImageWidth x ImageHeight, centred, whole pixels a module, and saves it to FileName
		public void drawBarcode(String FileName)
		{
			int Width = Math.Max(1, ImageWidth / matrix.Width) * matrix.Width;
			using (Bitmap modules = new BarcodeWriter().Write(matrix))
			using (Bitmap image = new Bitmap(ImageWidth, ImageHeight))
			{
				using (Graphics g = Graphics.FromImage(image))
				{
					g.InterpolationMode = InterpolationMode.NearestNeighbor;
					g.PixelOffsetMode = PixelOffsetMode.Half;
					g.Clear(Color.White);
					g.DrawImage(modules, (ImageWidth - Width) / 2, 0, Width, ImageHeight);
				}
				image.Save(FileName, ImageFormat);
			}
		}
	}
}
