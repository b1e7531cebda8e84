/* Stand-in for the PDF printer driver's interface cdintf250.dll (libcdintf250.so for Mono's DllImport).
   A printer writes the files it prints as PDF: PDF input is copied by qpdf, text is drawn line by line
   in a plain PDF written here. Driver events go to the named window as X11 client messages,
   which Mono's Windows Forms posts to it. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdarg.h>
#include <unistd.h>
#include <fcntl.h>
#include <spawn.h>
#include <sys/wait.h>
#include <X11/Xlib.h>

#define PRINTERS 8
#define DOCS 16
#define PARAMS 32
#define LINES 60

extern char **environ;
unsigned RegisterWindowMessage(const char *Message);

typedef struct
{
	int Used, Job, Pages, Bookmarks, Restore;
	char Name[256], Window[64], Saved[256], Keys[PARAMS][64], Values[PARAMS][1024];
} Printer;

typedef struct
{
	int Used, Bits, Permissions, Linearize, Optimize;
	char Work[128], Name[1024], Owner[256], User[256];
} Doc;

static Printer Printers[PRINTERS];
static Doc Docs[DOCS];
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
	if (status == 0 || status == 3)
		return 1;
	if (!(f = fopen(err, "r")) || !fgets(LastError, sizeof LastError, f))
		fail("%s failed", Argv[0]);
	LastError[strcspn(LastError, "\n")] = 0;
	if (f)
		fclose(f);
	return 0;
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
	if (!p || !szParam)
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

/* The process's default printer; a printer remembers the one before it */
int SetDefaultPrinter(void *hPrinter)
{
	Printer *p = printer(hPrinter);
	if (p && !p->Restore++)
		strcpy(p->Saved, DefaultPrinter);
	return p && strcpy(DefaultPrinter, p->Name);
}

int RestoreDefaultPrinter(void *hPrinter)
{
	Printer *p = printer(hPrinter);
	if (!p || !p->Restore)
		return p ? fail("No default printer to restore") : 0;
	p->Restore = 0;
	return !!strcpy(DefaultPrinter, p->Saved);
}

/* A licence activation: the stand-in has no keys and refuses every one */
int SetLicenseKey(const char *Company, const char *Code)
{
	return fail("The licence code for %s is not valid", Company ? Company : "");
}

int EnablePrinter(void *hPrinter, const char *Company, const char *Code)
{
	return printer(hPrinter) ? SetLicenseKey(Company, Code) : 0;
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
			if (Parent < 0 || Parent > Printers[i].Bookmarks)
				return fail("Not a bookmark of this job: %d", Parent), -2;
			return ++Printers[i].Bookmarks;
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
	long *off, x;
	int n = 0, i, more = 1;
	if (!f)
		return fail("Cannot write %s", Out);
	off = calloc(4, sizeof(long));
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

/* Copies Name without its extension to To */
static char *stem(char *To, size_t Size, const char *Name)
{
	char *dot, *slash;
	snprintf(To, Size, "%s", Name);
	dot = strrchr(To, '.');
	slash = strrchr(To, '/');
	if (dot && (!slash || dot > slash))
		*dot = 0;
	return To;
}

/* Prints File on p as a job named Name: the PDF goes to "File Name" (inside "File Location"
   unless absolute), or to Name's base name with .pdf in "File Location" */
static int job(Printer *p, const char *File, const char *Name)
{
	char out[2048], base[1024], head[5] = "", *dir = param(p, "File Location", 0), *name = param(p, "File Name", 0);
	char *count[] = { "qpdf", "--show-npages", out, NULL }, *copy[] = { "qpdf", (char *)File, out, NULL };
	FILE *f = fopen(File, "rb");
	if (!f)
		return fail("Cannot open %s", File);
	stem(base, sizeof base, strrchr(Name, '/') ? strrchr(Name, '/') + 1 : Name);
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

/* A document is worked on in a temporary copy, decrypted */
static Doc *doc(void *h)
{
	long i = (long)h;
	if (i < 1 || i > DOCS || !Docs[i - 1].Used)
		return (Doc *)(long)fail("Not an open document");
	return &Docs[i - 1];
}

int DocOpen(void **phDoc, const char *Filename, const char *password)
{
	char pw[300], work[16];
	int i;
	for (i = 0; i < DOCS && Docs[i].Used; i++)
		;
	if (i == DOCS || !Filename)
		return fail("Cannot open a document"), -1;
	memset(&Docs[i], 0, sizeof Docs[i]);
	snprintf(work, sizeof work, "doc%d.pdf", i);
	snprintf(Docs[i].Work, sizeof Docs[i].Work, "%s", temp(work));
	snprintf(Docs[i].Name, sizeof Docs[i].Name, "%s", Filename);
	snprintf(pw, sizeof pw, "--password=%s", password ? password : "");
	char *argv[] = { "qpdf", pw, "--decrypt", (char *)Filename, Docs[i].Work, NULL };
	if (!run(argv, NULL))
		return -1;
	Docs[i].Used = 1;
	*phDoc = (void *)(long)(i + 1);
	return 0;
}

int DocClose(void *hDoc)
{
	Doc *d = doc(hDoc);
	if (!d)
		return -1;
	unlink(d->Work);
	d->Used = 0;
	return 0;
}

/* Runs qpdf as Argv, then its output (argument 6) becomes d */
static int rewrite(Doc *d, Doc *Src, char **Argv)
{
	return d && Src && run(Argv, NULL) && !rename(Argv[6], d->Work) ? 0 : -1;
}

int DocAppend(void *hDoc, void *hDocSrc)
{
	Doc *d = doc(hDoc), *s = doc(hDocSrc);
	char *argv[] = { "qpdf", d ? d->Work : "", "--pages", ".", s ? s->Work : "", "--", temp("new.pdf"), NULL };
	return rewrite(d, s, argv);
}

/* Page n of the source over or under page n; with Repeat, the source's pages start over */
int DocMerge(void *hDoc, void *hDocSrc, int Repeat, int OnTop)
{
	Doc *d = doc(hDoc), *s = doc(hDocSrc);
	char *argv[] = { "qpdf", d ? d->Work : "", OnTop ? "--overlay" : "--underlay", s ? s->Work : "", Repeat ? "--repeat=1-z" : "--from=1-z", "--", temp("new.pdf"), NULL };
	return rewrite(d, s, argv);
}

/* Encryption, linearization and object streams are applied when the document is saved */
static int encrypt(void *hDoc, const char *Owner, const char *User, int Permissions, int Bits)
{
	Doc *d = doc(hDoc);
	if (!d)
		return -1;
	snprintf(d->Owner, sizeof d->Owner, "%s", Owner ? Owner : "");
	snprintf(d->User, sizeof d->User, "%s", User ? User : "");
	d->Permissions = Permissions;
	d->Bits = Bits;
	return 0;
}

int DocEncrypt(void *hDoc, const char *OwnerPassword, const char *UserPassword, int Permissions)
{
	return encrypt(hDoc, OwnerPassword, UserPassword, Permissions, 40);
}

int DocEncrypt128(void *hDoc, const char *OwnerPassword, const char *UserPassword, int Permissions)
{
	return encrypt(hDoc, OwnerPassword, UserPassword, Permissions, 128);
}

int DocLinearize(void *hDoc)
{
	Doc *d = doc(hDoc);
	return d ? (d->Linearize = 1) - 1 : -1;
}

int DocOptimize(void *hDoc, int Level)
{
	Doc *d = doc(hDoc);
	return d ? (d->Optimize = Level > 0) * 0 : -1;
}

int DocSave(void *hDoc, const char *Filename)
{
	Doc *d = doc(hDoc);
	char bits[8], print[16], modify[24], extract[16], annotate[16];
	char *argv[20] = { "qpdf", "--allow-weak-crypto", d ? d->Work : "" }, **a = argv + 3;
	int w = d && d->Bits == 40, p = d ? d->Permissions : 0;
	if (!d || !Filename)
		return -1;
	if (d->Linearize)
		*a++ = "--linearize";
	if (d->Optimize)
		*a++ = "--object-streams=generate";
	if (d->Bits)
	{
		/* PDF permission bits: 3 print, 4 modify, 5 copy, 6 annotate */
		snprintf(bits, sizeof bits, "%d", d->Bits);
		snprintf(print, sizeof print, "--print=%s", p & 4 ? (w ? "y" : "full") : (w ? "n" : "none"));
		snprintf(modify, sizeof modify, "--modify%s=%c", w ? "" : "-other", p & 8 ? 'y' : 'n');
		snprintf(extract, sizeof extract, "--extract=%c", p & 16 ? 'y' : 'n');
		snprintf(annotate, sizeof annotate, "--annotate=%c", p & 32 ? 'y' : 'n');
		char *encryption[] = { "--encrypt", d->User, d->Owner, bits, print, modify, extract, annotate, "--" };
		memcpy(a, encryption, sizeof encryption);
		a += 9;
	}
	*a = (char *)Filename;
	return run(argv, NULL) ? 0 : -1;
}

/* Pages lStartPage..lEndPage, lCopies times, as a job of the printer of that name */
int DocPrint(void *hDoc, const char *PrinterName, int lStartPage, int lEndPage, int lCopies)
{
	Doc *d = doc(hDoc);
	Printer *p = NULL;
	char range[32], *argv[6 + 2 * (lCopies > 0 ? lCopies : 0)];
	int i, n = 3;
	for (i = 0; i < PRINTERS; i++)
		if (Printers[i].Used && PrinterName && !strcmp(Printers[i].Name, PrinterName))
			p = &Printers[i];
	snprintf(range, sizeof range, "%d-%d", lStartPage, lEndPage);
	argv[0] = "qpdf";
	argv[1] = "--empty";
	argv[2] = "--pages";
	for (i = 0; i < lCopies; i++)
	{
		argv[n++] = d ? d->Work : "";
		argv[n++] = range;
	}
	argv[n++] = "--";
	argv[n] = temp("print.pdf");
	argv[n + 1] = NULL;
	return d && (p || fail("No printer %s", PrinterName ? PrinterName : "")) && run(argv, NULL) && job(p, argv[n], d->Name) > 0 ? 0 : -1;
}

/* Options: 1 positioned layers, 2 a single page, 3 a page each */
int DocConvertToHTML(void *hDoc, const char *FileName, unsigned Options)
{
	static char *options[][3] = { { "-c", "-s", "-noframes" }, { "-s", "-noframes", "-i" }, { "-c", "-i", "-q" } };
	Doc *d = doc(hDoc);
	if (!d || !FileName || Options < 1 || Options > 3)
		return -1;
	char *argv[] = { "pdftohtml", "-q", options[Options - 1][0], options[Options - 1][1], options[Options - 1][2], d->Work, (char *)FileName, NULL };
	return run(argv, NULL) ? 0 : -1;
}

/* A JPEG a page, named after FileName; Level 1-9 sets the quality */
int DocConvertToJPEG(void *hDoc, const char *FileName, unsigned Resolution, unsigned Level)
{
	Doc *d = doc(hDoc);
	char r[16], q[32], prefix[1024];
	if (!d || !FileName)
		return -1;
	snprintf(r, sizeof r, "%u", Resolution);
	snprintf(q, sizeof q, "quality=%u", Level * 11 > 100 ? 100 : Level * 11);
	char *argv[] = { "pdftoppm", "-jpeg", "-r", r, "-jpegopt", q, d->Work, stem(prefix, sizeof prefix, FileName), NULL };
	return run(argv, NULL) ? 0 : -1;
}

/* The document's text as plain text (Kind 0), RTF (1) or a SpreadsheetML workbook (2);
   with Split, runs of spaces become tabs or cells; with Sheets, a sheet a page */
static int text(void *hDoc, const char *FileName, int Kind, int Split, int Sheets)
{
	static const char *head[] = { "", "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Courier New;}}\\f0\\fs20\n",
		"<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>\n<?mso-application progid=\"Excel.Sheet\"?>\n"
		"<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\" xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n" };
	static const char *tab[] = { "\t", "\\tab ", "</Data></Cell><Cell><Data ss:Type=\"String\">" };
	static const char *end[] = { "\n", "\\par\n", "</Data></Cell></Row>\n" };
	Doc *d = doc(hDoc);
	char line[4096], *c, *txt = temp("text.txt");
	char *argv[] = { "pdftotext", "-layout", "-enc", "Latin1", d ? d->Work : "", txt, NULL };
	FILE *in, *out;
	int sheet = 0, sheets = 0;
	if (!d || !FileName || !run(argv, NULL) || !(in = fopen(txt, "r")))
		return -1;
	if (!(out = fopen(FileName, "w")))
		return fclose(in), fail("Cannot write %s", FileName), -1;
	fputs(head[Kind], out);
	while (fgets(line, sizeof line, in))
	{
		c = line;
		/* A new page */
		if (*c == '\f')
		{
			if (sheet && Sheets)
				sheet = 0, fputs("</Table></Worksheet>\n", out);
			if (!*++c)
				continue;
			if (Kind == 1)
				fputs("\\page\n", out);
		}
		if (Kind == 2 && !sheet)
			sheet = 1, fprintf(out, "<Worksheet ss:Name=\"Sheet%d\"><Table>\n", ++sheets);
		if (Kind == 2)
			fputs("<Row><Cell><Data ss:Type=\"String\">", out);
		for (; *c && *c != '\n'; c++)
			if (Split && c[0] == ' ' && c[1] == ' ')
			{
				while (c[1] == ' ')
					c++;
				fputs(tab[Kind], out);
			}
			else if (Kind == 1 && (strchr("\\{}", *c) || *c & 0x80))
				fprintf(out, *c & 0x80 ? "\\'%02x" : "\\%c", *c & 0xff);
			else if (Kind == 2 && strchr("&<>", *c))
				fprintf(out, "&#%d;", *c);
			else
				fputc(*c, out);
		fputs(end[Kind], out);
	}
	if (Kind == 2 && !sheets)
		sheet = 1, fputs("<Worksheet ss:Name=\"Sheet1\"><Table>\n", out);
	if (sheet)
		fputs("</Table></Worksheet>\n", out);
	fputs(Kind == 1 ? "}\n" : Kind == 2 ? "</Workbook>\n" : "", out);
	fclose(in);
	fclose(out);
	return 0;
}

/* Options 3: plain text */
int DocConvertToRTF(void *hDoc, const char *FileName, unsigned Options, int UseTab)
{
	return text(hDoc, FileName, Options == 3 ? 0 : 1, UseTab, 0);
}

/* Options 1: a sheet a page */
int DocConvertToEXCEL(void *hDoc, const char *FileName, unsigned Options)
{
	return text(hDoc, FileName, 2, 1, Options == 1);
}
