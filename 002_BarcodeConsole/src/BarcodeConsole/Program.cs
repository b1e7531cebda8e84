/*
 * Encodes the first command-line argument as a PDF417 barcode and writes it to barcode.bmp,
 * setting all encoder properties before drawing.
 */
using System;
using BarcodeLib.Barcode.PDF417;
using System.Drawing.Imaging;

namespace BarcodeConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            PDF417 barcode = new PDF417();

            // Throws IndexOutOfRangeException when run without arguments.
            string input = args[0];
            barcode.Data = input;
            string[] splitInput = input.Split(' ');

            barcode.BarWidth = 1;
            barcode.Rows = 0;

            // Column count follows the number of space-separated words, capped at 10; for example,
            // "a b c" gives 3 columns.
            if (splitInput.Length < 10)
                barcode.Columns = splitInput.Length;
            else
                barcode.Columns = 10;

            barcode.Mode = CompactionMode.TEXT;

            barcode.ECL = ErrorCorrectionLevel.LEVEL0;
            barcode.Compact = false;

            barcode.ImageFormat = ImageFormat.Bmp;
            barcode.updateProperties();
            barcode.ImageWidth = 330;
            barcode.ImageHeight = 180;
            barcode.drawBarcode(@"barcode.bmp");
        }
    }
}
