/*
 * Declares the native library's entry points for P/Invoke as static externs with no logic of their
 * own. The driver functions take the handle from DriverInit or PDFDriverInit, and the Doc
 * functions take a document handle that DocOpen writes back. GetLastErrorMsg and SetLicenseKey
 * take neither. CDIntfControl and PDFDocumentControl interpret the int results.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace CDIntfNet
{
    public class CDintfDll
    {
		/// <summary>
		/// No CharSet is given, so strings are marshalled as ANSI; CDIntfControl treats an
		/// IntPtr.Zero result as failure.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern IntPtr DriverInit(string szPrinter);

		[DllImport("cdintf250.dll")]
		public static extern void DriverEnd(IntPtr hIntf);

		[DllImport("cdintf250.dll")]
		public static extern IntPtr PDFDriverInit(string szPrinter);

		[DllImport("cdintf250.dll")]
		public static extern void PDFDriverEnd(IntPtr hIntf);

		[DllImport("cdintf250.dll")]
		public static extern int SetPrinterParamStr(IntPtr hPrinter, string szParam, string szValue);
		
		/// <summary>
		/// [Out] marks the StringBuilder as filled by the callee; the wrapper passes the builder's
		/// capacity as nLen.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern int GetPrinterParamStr(IntPtr hPrinter, string szParam, [Out] StringBuilder szValue, int nLen);
		
		[DllImport("cdintf250.dll")]
		public static extern int SetPrinterParamInt(IntPtr hPrinter, string szParam, int nValue);
		
		[DllImport("cdintf250.dll")]
		public static extern int GetPrinterParamInt(IntPtr hPrinter, string szParam);
		
		[DllImport("cdintf250.dll")]
		public static extern int SetDefaultPrinter(IntPtr hPrinter);

		[DllImport("cdintf250.dll")]
		public static extern int GetImageOptions(IntPtr hPrinter);

		[DllImport("cdintf250.dll")]
		public static extern void SetImageOptions(IntPtr hPrinter, int nValue);

		[DllImport("cdintf250.dll")]
		public static extern int GetPrinterLanguage(IntPtr hPrinter);

		[DllImport("cdintf250.dll")]
		public static extern void SetPrinterLanguage(IntPtr hPrinter, int nValue);

		[DllImport("cdintf250.dll")]
		public static extern int RestoreDefaultPrinter(IntPtr hPrinter);
		
		[DllImport("cdintf250.dll")]
		public static extern int CaptureEvents(IntPtr hPrinter, bool bCapture);

		/// <summary>
		/// Takes a window class name; CDIntfControl passes the EventMonitor's class when capture
		/// starts and an empty string when it stops.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern int SendMessagesTo(IntPtr hPrinter,string szWndClass);

		/// <summary>
		/// Writes at most MaxMsg characters into Msg; takes no handle, so it can be called at any
		/// time.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern void GetLastErrorMsg(System.Text.StringBuilder Msg, int MaxMsg);

		[DllImport("cdintf250.dll")]
		public static extern int SetBookmark(IntPtr hDC, int Parent, string Title);

		[DllImport("cdintf250.dll")]
		public static extern int EnablePrinter(IntPtr hPrinter, String Company, String Code);

		/// <summary>
		/// The handle is passed by ref because the library writes the opened document's handle into
		/// it; PDFDocumentControl treats a negative result as failure.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern int DocOpen(ref IntPtr phDoc, String Filename, String password);

		[DllImport("cdintf250.dll")]
		public static extern int DocClose(IntPtr hDoc);

		[DllImport("cdintf250.dll")]
		public static extern int DocAppend(IntPtr hDoc, IntPtr hDocSrc);

		/// <summary>
		/// Repeat and Above are bools, marshalled by default as 4-byte Win32 BOOL values;
		/// PDFDocumentControl.Merge derives them from the 1 and 2 bits of its Options.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern int DocMerge(IntPtr hDoc, IntPtr hDocSrc, bool Repeat, bool Above);

		[DllImport("cdintf250.dll")]
		public static extern int DocEncrypt(IntPtr hDoc, String OwnerPassword, String UserPassword, int Permissions);

		[DllImport("cdintf250.dll")]
		public static extern int DocEncrypt128(IntPtr hDoc, String OwnerPassword, String UserPassword, int Permissions);

		[DllImport("cdintf250.dll")]
		public static extern int DocLinearize(IntPtr hDoc);

		[DllImport("cdintf250.dll")]
		public static extern int DocSave(IntPtr hDoc, String Filename);

		[DllImport("cdintf250.dll")]
		public static extern int DocOptimize(IntPtr hDoc, int Level);

		[DllImport("cdintf250.dll")]
		public static extern int DocConvertToHTML(IntPtr hDoc, String FileName, uint Options);

		[DllImport("cdintf250.dll")]
		public static extern int DocConvertToRTF(IntPtr hDoc, String FileName, uint Options, bool UseTab);

		/// <summary>
		/// Resolution and Level arrive already split out of an acJpegExportOptions value by
		/// ExportToJPEG.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern int DocConvertToJPEG(IntPtr hDoc, String FileName, uint Resolution, uint Level);

		[DllImport("cdintf250.dll")]
		public static extern int DocConvertToEXCEL(IntPtr hDoc, String FileName, uint Options);

		[DllImport("cdintf250.dll")]
		public static extern int DocPrint(IntPtr hDoc, String PrinterName, int lStartPage, int lEndPage, int lCopies);

		/// <summary>
		/// The bool return is read from a 4-byte BOOL by default, so any non-zero native result
		/// becomes true.
		/// </summary>
		[DllImport("cdintf250.dll")]
		public static extern bool SetLicenseKey(String Company, String Code);

		[DllImport("cdintf250.dll")]
		public static extern void SetSimPostscript(IntPtr hPrinter, bool SimPostscriptValue);

		[DllImport("cdintf250.dll")]
		public static extern int SetDefaultConfig(IntPtr hPrinter);

		[DllImport("cdintf250.dll")]
		public static extern int SetHorizontalMargin(IntPtr hPrinter, int Margin);

		[DllImport("cdintf250.dll")]
		public static extern int SetVerticalMargin(IntPtr hPrinter, int Margin);

		[DllImport("cdintf250.dll")]
		public static extern int GetHorizontalMargin(IntPtr hPrinter);

		[DllImport("cdintf250.dll")]
		public static extern int GetVerticalMargin(IntPtr hPrinter);

		[DllImport("cdintf250.dll")]
		public static extern int BatchConvertEx(IntPtr hPrinter, String FileName);
	}
}
