/* Stand-in for the PDF printer driver's interface cdintf250.dll (libcdintf250.so for Mono's DllImport).
   A printer writes the files it prints as PDF: PDF input is copied by qpdf, text is drawn line by line
   in a plain PDF written here. Driver events go to the named window as X11 client messages,
   which Mono's Windows Forms posts to it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdarg.h>
#include <fcntl.h>
#include <spawn.h>
#include <sys/wait.h>
#include <X11/Xlib.h>

#define PRINTERS 8
#define PARAMS 32
#define BOOKMARKS 64
#define LINES 60

extern char **environ;
unsigned RegisterWindowMessage(const char *Message);

typedef struct
{
	int Used, Job, Pages, Bookmarks;
	char Name[256], Window[64], Saved[256], Keys[PARAMS][64], Values[PARAMS][1024];
	int Parents[BOOKMARKS];
} Printer;

static Printer Printers[PRINTERS];
static char LastError[1024], DefaultPrinter[256], Temp[64];
static int Jobs;

static int fail(const char *Format, ...)
{
	va_list a;
	va_start(a, Format);
	vsnprintf(LastError, sizeof LastError, Format, a);
	va_end(a);
	return 0;
}

static char *temp(const char *Name)
{
	static char path[8][128];
	static int n;
	if (!*Temp)
		mkdtemp(strcpy(Temp, "/tmp/cdintfXXXXXX"));
	n = (n + 1) % 8;
	snprintf(path[n], sizeof path[n], "%s/%s", Temp, Name);
	return path[n];
}

/* Runs Argv without a shell, its output to Out; a failure's message becomes the last error */
static int run(char *const Argv[], const char *Out)
{
	posix_spawn_file_actions_t fa;
	pid_t pid;
	int status = -1;
	char *err = temp("err");
	FILE *f;
	posix_spawn_file_actions_init(&fa);
	posix_spawn_file_actions_addopen(&fa, 1, Out ? Out : "/dev/null", O_WRONLY | O_CREAT | O_TRUNC, 0644);
	posix_spawn_file_actions_addopen(&fa, 2, err, O_WRONLY | O_CREAT | O_TRUNC, 0644);
	if (posix_spawnp(&pid, Argv[0], &fa, NULL, Argv, environ) == 0)
		waitpid(pid, &status, 0);
	posix_spawn_file_actions_destroy(&fa);
	status = WIFEXITED(status) ? WEXITSTATUS(status) : -1;
	if (status != 0 && status != 3 && (f = fopen(err, "r")))
	{
		if (!fgets(LastError, sizeof LastError, f))
			fail("%s failed", Argv[0]);
		LastError[strcspn(LastError, "\n")] = 0;
		fclose(f);
	}
	return status == 0 || status == 3 ? 1 : fail("%s", LastError);
}

static Printer *printer(void *h)
{
	long i = (long)h;
	if (i < 1 || i > PRINTERS || !Printers[i - 1].Used)
		return (Printer *)(long)fail("Not an open printer");
	return &Printers[i - 1];
}

void *DriverInit(const char *szPrinter)
{
	int i;
	if (!szPrinter || !*szPrinter)
		return (void *)(long)fail("No printer name given");
	for (i = 0; i < PRINTERS; i++)
		if (!Printers[i].Used)
		{
			memset(&Printers[i], 0, sizeof Printers[i]);
			Printers[i].Used = 1;
			snprintf(Printers[i].Name, sizeof Printers[i].Name, "%s", szPrinter);
			return (void *)(long)(i + 1);
		}
	return (void *)(long)fail("Too many printers open");
}

void *PDFDriverInit(const char *szPrinter)
{
	return DriverInit(szPrinter);
}

void DriverEnd(void *hIntf)
{
	Printer *p = printer(hIntf);
	if (p)
		p->Used = 0;
}

void PDFDriverEnd(void *hIntf)
{
	DriverEnd(hIntf);
}

/* Parameters are kept per printer, names compared without case */
static char *param(Printer *p, const char *Name, int Create)
{
	int i;
	for (i = 0; i < PARAMS && *p->Keys[i]; i++)
		if (!strcasecmp(p->Keys[i], Name))
			return p->Values[i];
	if (!Create)
		return "";
	if (i == PARAMS)
		return NULL;
	snprintf(p->Keys[i], sizeof p->Keys[i], "%s", Name);
	return p->Values[i];
}

int SetPrinterParamStr(void *hPrinter, const char *szParam, const char *szValue)
{
	Printer *p = printer(hPrinter);
	char *v = p && szParam ? param(p, szParam, 1) : NULL;
	if (!v)
		return fail("Cannot set %s", szParam ? szParam : "a parameter");
	snprintf(v, sizeof p->Values[0], "%s", szValue ? szValue : "");
	return 1;
}

int GetPrinterParamStr(void *hPrinter, const char *szParam, char *szValue, int nLen)
{
	Printer *p = printer(hPrinter);
	if (!p || !szParam || !szValue || nLen < 1)
		return 0;
	snprintf(szValue, nLen, "%s", param(p, szParam, 0));
	return 1;
}

int SetPrinterParamInt(void *hPrinter, const char *szParam, int nValue)
{
	char v[16];
	snprintf(v, sizeof v, "%d", nValue);
	return SetPrinterParamStr(hPrinter, szParam, v);
}

int GetPrinterParamInt(void *hPrinter, const char *szParam)
{
	Printer *p = printer(hPrinter);
	return p && szParam ? atoi(param(p, szParam, 0)) : 0;
}

/* The other settings are parameters too */
int GetImageOptions(void *hPrinter) { return GetPrinterParamInt(hPrinter, "ImageOptions"); }
void SetImageOptions(void *hPrinter, int nValue) { SetPrinterParamInt(hPrinter, "ImageOptions", nValue); }
int GetPrinterLanguage(void *hPrinter) { return GetPrinterParamInt(hPrinter, "PrinterLanguage"); }
void SetPrinterLanguage(void *hPrinter, int nValue) { SetPrinterParamInt(hPrinter, "PrinterLanguage", nValue); }
int GetHorizontalMargin(void *hPrinter) { return GetPrinterParamInt(hPrinter, "HorizontalMargin"); }
int SetHorizontalMargin(void *hPrinter, int Margin) { return SetPrinterParamInt(hPrinter, "HorizontalMargin", Margin); }
int GetVerticalMargin(void *hPrinter) { return GetPrinterParamInt(hPrinter, "VerticalMargin"); }
int SetVerticalMargin(void *hPrinter, int Margin) { return SetPrinterParamInt(hPrinter, "VerticalMargin", Margin); }
void SetSimPostscript(void *hPrinter, int SimPostscriptValue) { SetPrinterParamInt(hPrinter, "SimPostscript", SimPostscriptValue); }

int SetDefaultConfig(void *hPrinter)
{
	Printer *p = printer(hPrinter);
	if (p)
		memset(p->Keys, 0, sizeof p->Keys);
	return p != NULL;
}

int CaptureEvents(void *hPrinter, int bCapture)
{
	int options = GetPrinterParamInt(hPrinter, "Options");
	return SetPrinterParamInt(hPrinter, "Options", bCapture ? options | 0x20 : options & ~0x20);
}

int SendMessagesTo(void *hPrinter, const char *szWndClass)
{
	Printer *p = printer(hPrinter);
	if (p)
		snprintf(p->Window, sizeof p->Window, "%s", szWndClass ? szWndClass : "");
	return p != NULL;
}

int SetDefaultPrinter(void *hPrinter)
{
	Printer *p = printer(hPrinter);
	if (!p)
		return 0;
	if (!*p->Saved)
		snprintf(p->Saved, sizeof p->Saved, "%s", *DefaultPrinter ? DefaultPrinter : "-");
	snprintf(DefaultPrinter, sizeof DefaultPrinter, "%s", p->Name);
	return 1;
}

int RestoreDefaultPrinter(void *hPrinter)
{
	Printer *p = printer(hPrinter);
	if (!p || !*p->Saved)
		return p ? fail("No default printer to restore") : 0;
	snprintf(DefaultPrinter, sizeof DefaultPrinter, "%s", strcmp(p->Saved, "-") ? p->Saved : "");
	*p->Saved = 0;
	return 1;
}

/* A licence activation: the stand-in has no keys and refuses every one */
int EnablePrinter(void *hPrinter, const char *Company, const char *Code)
{
	return printer(hPrinter) ? fail("The licence code for %s is not valid", Company ? Company : "") : 0;
}

int SetLicenseKey(const char *Company, const char *Code)
{
	return fail("The licence code for %s is not valid", Company ? Company : "");
}

void GetLastErrorMsg(char *Msg, int MaxMsg)
{
	if (Msg && MaxMsg > 0)
		snprintf(Msg, MaxMsg, "%s", LastError);
}

/* A DC stands for a page of a job: the job id above, the page below */
int SetBookmark(void *hDC, int Parent, const char *Title)
{
	long dc = (long)hDC;
	int i, page = dc & 0xffff;
	for (i = 0; i < PRINTERS; i++)
		if (Printers[i].Used && Printers[i].Job == dc >> 16 && page >= 1 && page <= Printers[i].Pages)
		{
			Printer *p = &Printers[i];
			if (Parent < 0 || Parent > p->Bookmarks || p->Bookmarks == BOOKMARKS)
				return fail("Not a bookmark of this job: %d", Parent), -2;
			p->Parents[p->Bookmarks] = Parent;
			return ++p->Bookmarks;
		}
	return fail("Not a page of a printing job"), -1;
}

/* Posts the job's events to the window named by SendMessagesTo, when broadcasting */
static void events(Printer *p)
{
	static const int first[] = { 0x0F, 0x05, 0x0D }, last[] = { 0x08, 0x0C };
	unsigned long w;
	Display *d;
	XClientMessageEvent e = { ClientMessage };
	int i, n = 2 * p->Pages;
	if (!(GetPrinterParamInt((void *)(long)(p - Printers + 1), "Options") & 0x20)
		|| sscanf(p->Window, "X11Window:%lx", &w) != 1 || !(d = XOpenDisplay(NULL)))
		return;
	e.window = w;
	e.format = 32;
	e.message_type = XInternAtom(d, "_SWF_PostMessageAtom", False);
	e.data.l[0] = w;
	e.data.l[1] = RegisterWindowMessage("PDF Driver Event");
	for (i = -3; i < n + 2; i++)
	{
		e.data.l[2] = (i < 0 ? first[i + 3] : i >= n ? last[i - n] : 6 + i % 2) | p->Job << 16;
		e.data.l[3] = p->Job << 16 | (i < 0 || i >= n ? 0 : i / 2 + 1);
		XSendEvent(d, w, False, 0, (XEvent *)&e);
	}
	XCloseDisplay(d);
}

/* Draws the lines of In onto pages of a PDF at Out; returns the page count */
static int textpdf(FILE *In, const char *Out)
{
	FILE *f = fopen(Out, "wb"), *m;
	char line[86], *buf, *c;
	size_t len;
	long *off = calloc(4, sizeof(long)), x;
	int n = 0, i, more = 1;
	if (!f)
		return free(off), fail("Cannot write %s", Out);
	fputs("%PDF-1.4\n", f);
	off[3] = ftell(f);
	fputs("3 0 obj <</Type/Font/Subtype/Type1/BaseFont/Courier>> endobj\n", f);
	while (more)
	{
		m = open_memstream(&buf, &len);
		fputs("BT /F1 10 Tf 12 TL 50 750 Td\n", m);
		for (i = 0; i < LINES && (more = fgets(line, sizeof line, In) != NULL); i++)
		{
			fputc('(', m);
			for (c = line; *c && *c != '\n' && *c != '\r'; c++)
				fprintf(m, strchr("()\\", *c) ? "\\%c" : "%c", *c);
			fputs(") Tj T*\n", m);
		}
		fputs("ET", m);
		fclose(m);
		if (i > 0 || n == 0)
		{
			off = realloc(off, (6 + 2 * n) * sizeof(long));
			off[4 + 2 * n] = ftell(f);
			fprintf(f, "%d 0 obj <</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 3 0 R>>>>/Contents %d 0 R>> endobj\n", 4 + 2 * n, 5 + 2 * n);
			off[5 + 2 * n] = ftell(f);
			fprintf(f, "%d 0 obj <</Length %zu>> stream\n%s\nendstream endobj\n", 5 + 2 * n, len, buf);
			n++;
		}
		free(buf);
	}
	off[2] = ftell(f);
	fprintf(f, "2 0 obj <</Type/Pages/Count %d/Kids[", n);
	for (i = 0; i < n; i++)
		fprintf(f, "%d 0 R ", 4 + 2 * i);
	fputs("]>> endobj\n", f);
	off[1] = ftell(f);
	fputs("1 0 obj <</Type/Catalog/Pages 2 0 R>> endobj\n", f);
	x = ftell(f);
	fprintf(f, "xref\n0 %d\n0000000000 65535 f \n", 4 + 2 * n);
	for (i = 1; i < 4 + 2 * n; i++)
		fprintf(f, "%010ld 00000 n \n", off[i]);
	fprintf(f, "trailer <</Size %d/Root 1 0 R>>\nstartxref\n%ld\n%%%%EOF\n", 4 + 2 * n, x);
	fclose(f);
	free(off);
	return n;
}

/* Prints File on p as a job named Name: the PDF goes to "File Name" (inside "File Location"
   unless absolute), or to Name's base name with .pdf in "File Location" */
static int job(Printer *p, const char *File, const char *Name)
{
	char out[2048], base[1024], head[5] = "", *dir = param(p, "File Location", 0), *name = param(p, "File Name", 0), *dot;
	char *count[] = { "qpdf", "--show-npages", out, NULL }, *copy[] = { "qpdf", (char *)File, out, NULL };
	FILE *f = fopen(File, "rb");
	if (!f)
		return fail("Cannot open %s", File);
	snprintf(base, sizeof base, "%s", strrchr(Name, '/') ? strrchr(Name, '/') + 1 : Name);
	if ((dot = strrchr(base, '.')))
		*dot = 0;
	if (*name == '/')
		snprintf(out, sizeof out, "%s", name);
	else
		snprintf(out, sizeof out, "%s/%s%s", *dir ? dir : ".", *name ? name : base, *name ? "" : ".pdf");
	p->Job = ++Jobs;
	p->Bookmarks = 0;
	fread(head, 1, 4, f);
	if (strcmp(head, "%PDF"))
	{
		rewind(f);
		p->Pages = textpdf(f, out);
	}
	else if (!run(copy, NULL) || !run(count, temp("pages")))
		p->Pages = 0;
	else
	{
		FILE *n = fopen(temp("pages"), "r");
		if (fscanf(n, "%d", &p->Pages) != 1)
			p->Pages = 0;
		fclose(n);
	}
	fclose(f);
	if (p->Pages > 0)
		events(p);
	return p->Pages;
}

int BatchConvertEx(void *hPrinter, const char *FileName)
{
	Printer *p = printer(hPrinter);
	return p && FileName ? job(p, FileName, FileName) : 0;
}
