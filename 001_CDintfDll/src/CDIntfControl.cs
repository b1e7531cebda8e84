/*
 * Wraps a native printer-driver interface handle in a component. DriverInit or PDFDriverInit
 * stores the handle in hintf, the properties and methods forward printer-parameter reads and
 * writes through it, and DriverEnd or Dispose releases it. Most members test hintf first and
 * return false, zero or null when no driver is open. CaptureEvents creates a hidden EventMonitor
 * window, sends the driver's messages to that window's class and sets a broadcast bit in the
 * options parameter. The monitor's WndProc then turns each registered message into one of the
 * seven events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;

namespace CDIntf
{
	public enum acRtfExportOptions
	{
		acRtfExportOptionsAdvancedRTF = 0,
		acRtfExportOptionsFullRTF = 1,
		acRtfExportOptionsRTFText = 2,
		acRtfExportOptionsText = 3
	}

	public enum acHtmlExportOptions
	{
		acHtmlExportOptionsLayers = 1,
		acHtmlExportOptionsSinglePage = 2,
		acHtmlExportOptionsMultiplePages = 3
	}

	/// <summary>
	/// Each non-default value packs two numbers that PDFDocumentControl.ExportToJPEG splits apart;
	/// Default is 0 and is replaced by Medium before the split.
	/// </summary>
	public enum acJpegExportOptions
	{
		acJpegExportOptionsDefault = 0,
		acJpegExportOptionsLow = 0x960003,
		acJpegExportOptionsMedium = 0x12C0007,
		acJpegExportOptionsHigh = 0x2580009
	}

	public enum acExcelExportOptions
	{
		acExcelExportOptionsSingleSheet = 0,
		acExcelExportOptionsMultipleSheets = 1
	}

	/// <summary>
	/// Signatures of the driver events; all but the two parameterless ones receive the job id and
	/// device context that EventMonitor.WndProc unpacks from the message.
	/// </summary>
	public delegate void eveEnabledPre();
	public delegate void eveStartDocPre();
	public delegate void eveStartDocPost(int nJobId,IntPtr hDC);
	public delegate void eveEndDocPre(int nJobId, IntPtr hDC);
	public delegate void eveEndDocPost(int nJobId, IntPtr hDC);
	public delegate void eveStartPage(int nJobId, IntPtr hDC);
	public delegate void eveEndPage(int nJobId, IntPtr hDC);


	public class CDIntfControl : System.ComponentModel.Component
	{
		/// <summary>
		/// Bit that CaptureEvents ORs into the "options" printer parameter while capturing and
		/// clears again when capture stops.
		/// </summary>
		const uint BroadcastMessages = 0x00000020;

		public CDIntfControl(System.ComponentModel.IContainer container)
		{
			container.Add(this);

		}

		public CDIntfControl()
		{
			fCapture = false;

		}

		public bool DriverInit(String PrinterName)
		{
			hintf = CDIntfNet.CDintfDll.DriverInit(PrinterName);
			if (hintf != IntPtr.Zero)
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// Releases the handle once and zeroes hintf, so repeat calls and the guarded members
		/// become no-ops; returns true whether or not a handle was open.
		/// </summary>
		public bool DriverEnd()
		{
			if (hintf != IntPtr.Zero)
			{
				CDIntfNet.CDintfDll.DriverEnd(hintf);
				hintf = IntPtr.Zero;
			}

			return true;
		}

		/// <summary>
		/// Fills the same hintf field as DriverInit, so DriverEnd releases it and the other members
		/// use it just as after DriverInit.
		/// </summary>
		public bool PDFDriverInit(String PrinterName)
		{
			hintf = CDIntfNet.CDintfDll.PDFDriverInit(PrinterName);
			if (hintf != IntPtr.Zero)
			{
				return true;
			}
			return false;

		}

		/// <summary>
		/// The getter returns 0 and the setter does nothing when no driver is open, because the Get
		/// and Set helpers both test hintf.
		/// </summary>
		public int FileNameOptions {
			get {
				return GetPrinterParamInt("Options");
			}
			set {
				SetPrinterParamInt("Options", value);
			}
		}

		public String DefaultDirectory {
			get {
				return GetPrinterParamString("File Location");
			}
			set {
				SetPrinterParamString("File Location", value);
			}
		}

		public String DefaultFileName {
			get {
				return GetPrinterParamString("File Name");
			}
			set {
				SetPrinterParamString("File Name", value);
			}
		}

		/// <summary>
		/// Returns true only when a handle is open and the native call returns non-zero; a zero
		/// hintf skips the call by short-circuit.
		/// </summary>
		public bool SetPrinterParamString(String Name, String Value)
		{
			if (hintf != IntPtr.Zero && CDIntfNet.CDintfDll.SetPrinterParamStr(hintf, Name, Value) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads into a 512-character buffer whose capacity is passed as the length limit, and
		/// ignores the native return value; returns null rather than a string when no driver is
		/// open.
		/// </summary>
		public String GetPrinterParamString(String Name)
		{
            StringBuilder sb;
            String rslt;

			if (hintf != IntPtr.Zero)
			{
                try
                {
                    sb = new StringBuilder(512);
					CDIntfNet.CDintfDll.GetPrinterParamStr(hintf, Name, sb, sb.Capacity);
                    rslt = sb.ToString();
                }
                finally
                {
                    sb = null;
                }
			}
			else
			{
				return null;
			}
			return rslt;
		}

		public bool SetPrinterParamInt(String Name, int Value)
		{
			if (hintf != IntPtr.Zero && CDIntfNet.CDintfDll.SetPrinterParamInt(hintf, Name, Value) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns 0 without a handle, which a caller cannot tell apart from a stored value of 0.
		/// </summary>
		public int GetPrinterParamInt(String Name)
		{
			if (hintf != IntPtr.Zero)
			{
				return CDIntfNet.CDintfDll.GetPrinterParamInt(hintf, Name);
			}
			return 0;
		}

		public bool SetDefaultPrinter()
		{
			if (hintf != IntPtr.Zero && CDIntfNet.CDintfDll.SetDefaultPrinter(hintf) != 0)
			{
				return true;
			}
			return false;

		}

		public bool RestoreDefaultPrinter()
		{
			if (hintf != IntPtr.Zero && CDIntfNet.CDintfDll.RestoreDefaultPrinter(hintf) != 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true whenever a handle is open, even when the requested state already holds and
		/// nothing changes; returns false only without a handle.
		/// </summary>
		public bool CaptureEvents(bool bCapture)
		{
			if (hintf != IntPtr.Zero)
			{
				// Capture events ?
				uint fOptions = (uint)GetPrinterParamInt("options");
				// fOptions is read before either branch so both change only the broadcast bit:
				// options 0x05 becomes 0x25 when capture starts, and 0x25 becomes 0x05 when it
				// stops.
				if (bCapture && !fCapture)
				{
					// Register window
					eventMonitor = new EventMonitor(this);

					// Send Events
					CDIntfNet.CDintfDll.SendMessagesTo(hintf, eventMonitor.ClassName);

					// Set broadcast flag
					SetPrinterParamInt("options", (int)(fOptions | BroadcastMessages));

					// Set only after the window exists and the driver has its class name, since
					// WndProc ignores messages while this is false.
					fCapture = true;
				}
				else if (!bCapture && fCapture)
				{
					// Do not capture any more events
					fCapture = false;

					// Restore original options
					SetPrinterParamInt("options", (int)(fOptions & (~BroadcastMessages)));

					// Do no longer send events
					CDIntfNet.CDintfDll.SendMessagesTo(hintf, "");

					// Destroy window
					try
					{
						// fCapture was cleared first, so messages still arriving while options are
						// restored and the window is destroyed are dropped by WndProc.
						eventMonitor.DestroyHandle();
					}
					catch (InvalidCastException)
					{
						// Mono can't destroy a plain NativeWindow's handle
						eventMonitor.ReleaseHandle();
					}
					// Dropping the monitor lets a later CaptureEvents(true) build a fresh window
					// and class name.
					eventMonitor = null;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The getter returns 0 and the setter does nothing when no driver is open; PrinterLanguage
		/// and both margin properties follow the same pattern.
		/// </summary>
		public int ImageOptions {
			get {
				if (hintf != IntPtr.Zero)
				{
					return CDIntfNet.CDintfDll.GetImageOptions(hintf);
				}
				return 0;
			}
			set {
				if (hintf != IntPtr.Zero)
				{
					CDIntfNet.CDintfDll.SetImageOptions(hintf, value);
				}
			}
		}

		public int PrinterLanguage {
			get {
				if (hintf != IntPtr.Zero)
				{
					return CDIntfNet.CDintfDll.GetPrinterLanguage(hintf);
				}
				return 0;
			}
			set {
				if (hintf != IntPtr.Zero)
				{
					CDIntfNet.CDintfDll.SetPrinterLanguage(hintf, value);
				}
			}
		}

		/// <summary>
		/// Needs no driver handle; reads the library's last error text into a 1024-character
		/// buffer.
		/// </summary>
		public String GetLastErrorMsg()
		{
            StringBuilder sb;

            try
            {
                sb = new StringBuilder(1024);
                CDIntfNet.CDintfDll.GetLastErrorMsg(sb, sb.Capacity);
                return sb.ToString();
            }
            finally
            {
                sb = null;
            }
		}

		/// <summary>
		/// Works on a device context rather than hintf, so there is no handle check; the
		/// StartDocPost, StartPage, EndPage and EndDoc events supply such a DC.
		/// </summary>
		public int SetBookmark(IntPtr hDC, int Parent, String Title)
		{
			return CDIntfNet.CDintfDll.SetBookmark(hDC, Parent, Title);
		}

		/// <summary>
		/// Unlike the other wrappers, this counts only a positive native result as success, so both
		/// 0 and negative results give false.
		/// </summary>
		public bool EnablePrinter(String Company, String Code)
		{
			if (hintf != IntPtr.Zero && CDIntfNet.CDintfDll.EnablePrinter(hintf, Company, Code) > 0)
			{
				return true;
			}
			return false;

		}

		public void SetSimPostscript(bool SimPostscriptValue)
		{
			CDIntfNet.CDintfDll.SetSimPostscript(hintf, SimPostscriptValue);
		}

		public bool SetDefaultConfig()
		{
			if (hintf != IntPtr.Zero && CDIntfNet.CDintfDll.SetDefaultConfig(hintf) != 0)
			{
				return true;
			}
			return false;

		}

		public int VerticalMargin {
			get {
				if (hintf != IntPtr.Zero)
				{
					return CDIntfNet.CDintfDll.GetVerticalMargin(hintf);
				}
				return 0;
			}
			set {
				if (hintf != IntPtr.Zero)
				{
					CDIntfNet.CDintfDll.SetVerticalMargin(hintf, value);
				}
			}
		}

		public int HorizontalMargin {
			get {
				if (hintf != IntPtr.Zero)
				{
					return CDIntfNet.CDintfDll.GetHorizontalMargin(hintf);
				}
				return 0;
			}
			set {
				if (hintf != IntPtr.Zero)
				{
					CDIntfNet.CDintfDll.SetHorizontalMargin(hintf, value);
				}
			}
		}

		public int BatchConvert(String Filename)
		{
			if (hintf != IntPtr.Zero)
			{
				return CDIntfNet.CDintfDll.BatchConvertEx(hintf, Filename);
			}
			return 0;
		}

		/// <summary>
		/// Backing fields for the events; EventMonitor reads and invokes them directly because it
		/// is nested in this class.
		/// </summary>
		private eveEnabledPre EnabledPreEvent;

		private eveStartDocPre StartDocPreEvent;

		private eveStartDocPost StartDocPostEvent;

		private eveEndDocPre EndDocPreEvent;

		private eveEndDocPost EndDocPostEvent;

		private eveStartPage StartPageEvent;

		private eveEndPage EndPageEvent;

		/// <summary>
		/// Synchronized accessors lock on this instance, so concurrent subscribes and unsubscribes
		/// do not lose handlers from the delegate chain.
		/// </summary>
		public event eveEnabledPre EnabledPre
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { EnabledPreEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { EnabledPreEvent -= value; }
		}

		public event eveStartDocPre StartDocPre
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { StartDocPreEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { StartDocPreEvent -= value; }
		}

		public event eveStartDocPost StartDocPost
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { StartDocPostEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { StartDocPostEvent -= value; }
		}

		public event eveEndDocPre EndDocPre
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { EndDocPreEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { EndDocPreEvent -= value; }
		}

		public event eveEndDocPost EndDocPost
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { EndDocPostEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { EndDocPostEvent -= value; }
		}

		public event eveStartPage StartPage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { StartPageEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { StartPageEvent -= value; }
		}

		public event eveEndPage EndPage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { EndPageEvent += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { EndPageEvent -= value; }
		}

		/// <summary>
		/// Capture is switched off before DriverEnd because CaptureEvents needs a non-zero hintf to
		/// clear the broadcast bit, stop messages and destroy the window; in the reverse order it
		/// would return false and leave the window alive.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (fCapture)
				{
					CaptureEvents(false);
				}
				DriverEnd();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Hidden native window that receives the registered driver message and raises the owning
		/// control's events.
		/// </summary>
		internal class EventMonitor : NativeWindow
		{
			const int DOCUMENTEVENT_STARTDOCPRE = 0x0005;
			const int DOCUMENTEVENT_STARTDOCPOST = 0x000D;
			const int DOCUMENTEVENT_STARTPAGE = 0x0006;
			const int DOCUMENTEVENT_ENDPAGE = 0x0007;
			const int DOCUMENTEVENT_ENDDOCPRE = 0x0008;
			const int DOCUMENTEVENT_ENDDOCPOST = 0x000C;
			const int DOCUMENTEVENT_ENABLEDPRE = 0x000F;

			CDIntfControl intfCtrl;
			/// <summary>
			/// Message id from RegisterWindowMessage; Windows returns the same id to every process
			/// that registers the same string, which lets WndProc match it.
			/// </summary>
			uint nEvent;
			/// <summary>
			/// Class name of the created window, read in the constructor and handed to
			/// SendMessagesTo by CaptureEvents.
			/// </summary>
			public String ClassName;

			[DllImport("user32.dll")]
			static extern uint RegisterWindowMessage(String Message);

			[DllImport("user32.dll")]
			static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

			/// <summary>
			/// The handle must exist before GetClassName can read its class, which is why
			/// CreateHandle with an empty caption runs first.
			/// </summary>
			public EventMonitor(CDIntfControl CDintfCtrl)
			{
				nEvent = 0;
				intfCtrl = CDintfCtrl;
				nEvent = RegisterWindowMessage("PDF Driver Event");

				// Create a window
				CreateParams cp = new CreateParams();
				cp.Caption = "";
				CreateHandle(cp);
                StringBuilder sb;
                sb = new StringBuilder(256);
				GetClassName(Handle, sb, sb.Capacity);
				ClassName = sb.ToString();
			}

			/// <summary>
			/// Default processing runs first; the message is then dispatched only if it is the
			/// registered id and the control is still capturing.
			/// </summary>
			protected override void WndProc(ref Message aMessage)
			{
				base.WndProc(ref aMessage);

				if (aMessage.Msg == nEvent && intfCtrl.fCapture)
				{
					// WParam holds the event code in its low 16 bits and the job id above them:
					// WParam 0x00030006 gives Event 6, DOCUMENTEVENT_STARTPAGE, and JobId 3;
					// LParam is passed on as the device context.
					ushort Event = (ushort)((int)(aMessage.WParam) & 0xffff);
					int JobId = (int)(aMessage.WParam) >> 16;
					IntPtr DC = aMessage.LParam;
					// Codes without a case are ignored, and each handler runs only when something
					// is subscribed.
					switch(Event)
					{
					case DOCUMENTEVENT_STARTDOCPRE:
						if (intfCtrl.StartDocPreEvent != null)
						{
							intfCtrl.StartDocPreEvent();
						}
						break;
					case DOCUMENTEVENT_STARTDOCPOST:
						if (intfCtrl.StartDocPostEvent != null)
						{
							intfCtrl.StartDocPostEvent(JobId, DC);
						}
						break;
					case DOCUMENTEVENT_STARTPAGE:
						if (intfCtrl.StartPageEvent != null)
						{
							intfCtrl.StartPageEvent(JobId, DC);
						}
						break;
					case DOCUMENTEVENT_ENDPAGE:
						if (intfCtrl.EndPageEvent != null)
						{
							intfCtrl.EndPageEvent(JobId, DC);
						}
						break;
					case DOCUMENTEVENT_ENDDOCPRE:
						if (intfCtrl.EndDocPreEvent != null)
						{
							intfCtrl.EndDocPreEvent(JobId, DC);
						}
						break;
					case DOCUMENTEVENT_ENDDOCPOST:
						if (intfCtrl.EndDocPostEvent != null)
						{
							intfCtrl.EndDocPostEvent(JobId, DC);
						}
						break;
					case DOCUMENTEVENT_ENABLEDPRE:
						if (intfCtrl.EnabledPreEvent != null)
						{
							intfCtrl.EnabledPreEvent();
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Zero means no driver is open; the guarded members test this before each native call.
		/// </summary>
		private IntPtr hintf = IntPtr.Zero;
		private EventMonitor eventMonitor = null;
		/// <summary>
		/// True while capturing; EventMonitor.WndProc reads it to drop messages outside capture.
		/// </summary>
		private bool fCapture = false;
	}
}
