/* Stand-in for the Windows user32 window calls the code makes (FindWindow, GetDesktopWindow, GetActiveWindow): no Windows windows exist here. */
#include <stddef.h>

/* No window of any class or title exists, so none is found. */
int FindWindow(const char *lpClassName, const char *lpWindowName)
{
	(void)lpClassName; (void)lpWindowName;
	return 0;
}

/* The desktop is always there: handle 1. */
void *GetDesktopWindow(void)
{
	return (void *)1;
}

/* The player has no Windows window, so none is active. */
void *GetActiveWindow(void)
{
	return NULL;
}
