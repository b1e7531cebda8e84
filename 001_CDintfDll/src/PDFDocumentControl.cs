/*
 * Wraps one native PDF document handle, hDoc, as a component. Open fills it through DocOpen, the
 * edit, export and print methods pass it to the library, and Close releases it. Every wrapper that
 * checks a result treats a negative return as failure and anything else as success. Append and
 * Merge open a second document only for the call and close it on both success and failure paths.
 */
using System;

namespace CDIntf
{
	public class PDFDocumentControl : System.ComponentModel.Component
	{
		public PDFDocumentControl(System.ComponentModel.IContainer container)
		{
			container.Add(this);

			hDoc = IntPtr.Zero;
		}

		public PDFDocumentControl()
		{
			hDoc = IntPtr.Zero;
		}

		/// <summary>
		/// DocOpen writes the new handle into hDoc through ref.
		/// </summary>
		public bool Open(String Filename, String Password)
		{
			if (CDIntfNet.CDintfDll.DocOpen(ref hDoc, Filename, Password) < 0)
			{
				return false;
			}
			return true;
		}

		public bool Close()
		{
			if (CDIntfNet.CDintfDll.DocClose(hDoc) < 0)
			{
				return false;
			}
			return true;
		}

		public bool Save(String Filename)
		{
			if (CDIntfNet.CDintfDll.DocSave(hDoc, Filename) < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// hDocSrc is local, so the source never replaces hDoc; it is closed whether DocAppend
		/// succeeds or fails, while a failed DocOpen returns before there is anything to close.
		/// </summary>
		public bool Append(String Filename, String Password)
		{
			// Open document to append to current document
			IntPtr hDocSrc = IntPtr.Zero;
			if (CDIntfNet.CDintfDll.DocOpen(ref hDocSrc, Filename, Password) < 0)
			{
				return false;
			}

			// Append all pages of source document
			if (CDIntfNet.CDintfDll.DocAppend(hDoc, hDocSrc) < 0)
			{
				CDIntfNet.CDintfDll.DocClose(hDocSrc);
				return false;
			}

			// Close source document
			CDIntfNet.CDintfDll.DocClose(hDocSrc);
			return true;
		}

		/// <summary>
		/// Options is a bit set: 1 sets Repeat and 2 sets Above, so Options 3 passes true, true and
		/// Options 2 passes false, true; other bits are ignored.
		/// </summary>
		public bool Merge(String Filename, String Password, int Options)
		{
			// Open document to merge to current document
			IntPtr hDocSrc = IntPtr.Zero;
			if (CDIntfNet.CDintfDll.DocOpen(ref hDocSrc, Filename, Password) < 0)
			{
				return false;
			}

			// Merge all pages of source document with current document
			if (CDIntfNet.CDintfDll.DocMerge(hDoc, hDocSrc, (Options & 1) == 1, (Options & 2) == 2) < 0)
			{
				CDIntfNet.CDintfDll.DocClose(hDocSrc);
				return false;
			}

			// Close source document
			CDIntfNet.CDintfDll.DocClose(hDocSrc);
			return true;
		}

		public bool Encrypt(String OwnerPassword, String UserPassword, int Permissions)
		{
			if (CDIntfNet.CDintfDll.DocEncrypt(hDoc, OwnerPassword, UserPassword, Permissions) < 0)
			{
				return false;
			}
			return true;
		}

		public bool Encrypt128(String OwnerPassword, String UserPassword, int Permissions)
		{
			if (CDIntfNet.CDintfDll.DocEncrypt128(hDoc, OwnerPassword, UserPassword, Permissions) < 0)
			{
				return false;
			}
			return true;
		}


		public bool Linearize()
		{
			if (CDIntfNet.CDintfDll.DocLinearize(hDoc) < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// The native result is discarded, so failure is not reported to the caller.
		/// </summary>
		public void Optimize(int Level)
		{
			CDIntfNet.CDintfDll.DocOptimize(hDoc, Level);
		}

		/// <summary>
		/// Uses no document handle, so it does not depend on Open.
		/// </summary>
		public bool SetLicenseKey(String Company, String Code)
		{
			return CDIntfNet.CDintfDll.SetLicenseKey(Company, Code);
		}
		
		public bool Print(String PrinterName, int StartPage, int EndPage, int Copies)
		{
			if (CDIntfNet.CDintfDll.DocPrint(hDoc, PrinterName, StartPage, EndPage, Copies) < 0)
			{
				return false;
			}
			return true;
		}

		public bool ExportToRTF(String FileName, acRtfExportOptions RtfOptions, bool UseTabs)
		{
			if (CDIntfNet.CDintfDll.DocConvertToRTF(hDoc, FileName, (uint)RtfOptions, UseTabs) < 0)
			{
				return false;
			}
			return true;
		}

		public bool ExportToHTML(String FileName, acHtmlExportOptions HtmlOptions)
		{
			if (CDIntfNet.CDintfDll.DocConvertToHTML(hDoc, FileName, (uint)HtmlOptions) < 0)
			{
				return false;
			}
			return true;
		}

		public bool ExportToJPEG(String FileName, acJpegExportOptions JpegOptions)
		{
			// Set default options
			if (JpegOptions == acJpegExportOptions.acJpegExportOptionsDefault)
			{
				JpegOptions = acJpegExportOptions.acJpegExportOptionsMedium;
			}

			// Extract resolution and compression level
			uint Options = (uint)JpegOptions;
			uint Resolution, Level;
			// Medium, 0x12C0007, yields Level 7 and Resolution 0x12C = 300; Low, 0x960003, yields
			// Level 3 and Resolution 0x96 = 150.
			Level = Options & 0xffff;
			Resolution = (Options & 0xffff0000) >> 16;

			if (CDIntfNet.CDintfDll.DocConvertToJPEG(hDoc, FileName, Resolution, Level) < 0)
			{
				return false;
			}
			return true;
		}

		public bool ExportToEXCEL(String FileName, acExcelExportOptions ExcelOptions)
		{
			if (CDIntfNet.CDintfDll.DocConvertToEXCEL(hDoc, FileName, (uint)ExcelOptions) < 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Document handle shared by all methods; starts as IntPtr.Zero and is set only by Open
		/// through DocOpen.
		/// </summary>
		IntPtr hDoc;	
	}
}
