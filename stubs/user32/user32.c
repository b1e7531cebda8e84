/* Stand-in for Windows' user32.dll (libuser32.so for Mono's DllImport): the two calls that
   CDIntfControl's EventMonitor makes. The class name of a window carries its X11 window id. */
#include <stdio.h>
#include <strings.h>

static char Names[64][256];
static unsigned Count;

/* The same name gives the same id, from 0xC000 up */
unsigned RegisterWindowMessage(const char *Message)
{
	unsigned i;
	for (i = 0; i < Count; i++)
		if (!strcasecmp(Names[i], Message))
			return 0xC000 + i;
	if (Count == 64)
		return 0;
	snprintf(Names[Count], sizeof Names[Count], "%s", Message);
	return 0xC000 + Count++;
}

int GetClassName(void *hWnd, char *ClassName, int MaxCount)
{
	return snprintf(ClassName, MaxCount, "X11Window:%lx", (unsigned long)hWnd);
}
