/* Stand-in for the Windows open-file dialog (Comdlg32 GetOpenFileName): the selection comes from a setting.
 *
 * The environment variable PQ_OPENFILE names what the user picks: one path, or several files picked
 * in one folder written as "folder|name1|name2". Unset or empty means the user cancelled (returns 0).
 * As Windows does, a multi-select (OFN_ALLOWMULTISELECT) of several files returns the folder first
 * and the bare names after it, and one file comes back as its full path. Without that flag only the
 * first file is picked; with OFN_FILEMUSTEXIST a missing file cannot be picked (returns 0).
 *
 * The callers read the buffer on Mono with CharSet.Auto, i.e. as UTF-8 strings, and step from one
 * entry to the next by chars*2+2 bytes, as over UTF-16. So each entry is written in UTF-8 at that
 * offset and the list ends with an empty string. An entry whose UTF-8 form is longer than its slot
 * (mostly non-Latin names) or a list longer than nMaxFile cannot be returned: 0.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct {
	int lStructSize;
	void *hwndOwner, *hInstance;
	const char *lpstrFilter;
	char *lpstrCustomFilter;
	int nMaxCustFilter, nFilterIndex;
	char *lpstrFile;
	int nMaxFile;
	char *lpstrFileTitle;
	int nMaxFileTitle;
	const char *lpstrInitialDir, *lpstrTitle;
	int Flags;
	short nFileOffset, nFileExtension;
	const char *lpstrDefExt;
	void *lCustData, *lpfnHook;
	const char *lpTemplateName;
	void *pvReserved;
	int dwReserved, FlagsEx;
} OPENFILENAME;

#define OFN_ALLOWMULTISELECT 0x200
#define OFN_FILEMUSTEXIST 0x1000

/* Number of UTF-16 code units of a UTF-8 string, as the caller's string.Length counts them. */
static size_t utf16_units(const char *s)
{
	size_t n = 0;
	for (; *s; s++) {
		unsigned char c = (unsigned char)*s;
		if ((c & 0xC0) != 0x80) n += c >= 0xF0 ? 2 : 1;
	}
	return n;
}

static int missing(const char *folder, const char *name)
{
	char path[4096];
	if (!name) return access(folder, F_OK) != 0;
	snprintf(path, sizeof path, "%s/%s", folder, name);
	return access(path, F_OK) != 0;
}

int GetOpenFileName(OPENFILENAME *ofn)
{
	const char *sel = getenv("PQ_OPENFILE");
	char *list[256], *buf, *copy;
	int n = 0, i, ok = 1;
	size_t off = 0, room = (size_t)ofn->nMaxFile * 2;
	if (!sel || !*sel) return 0;
	copy = strdup(sel);
	for (char *p = strtok(copy, "|"); p && n < 256; p = strtok(NULL, "|")) list[n++] = p;
	if (n > 2 && !(ofn->Flags & OFN_ALLOWMULTISELECT)) n = 2;
	if (n == 2) { /* one file picked: its full path */
		buf = malloc(strlen(list[0]) + strlen(list[1]) + 2);
		sprintf(buf, "%s/%s", list[0], list[1]);
		list[0] = buf;
		n = 1;
	} else buf = NULL;
	for (i = 0; i < n && ok; i++) {
		size_t len = strlen(list[i]), slot = utf16_units(list[i]) * 2 + 2;
		if ((ofn->Flags & OFN_FILEMUSTEXIST) && (n == 1 ? missing(list[0], NULL) : i > 0 && missing(list[0], list[i]))) {
			fprintf(stderr, "GetOpenFileName: no such file: %s\n", list[i]);
			ok = 0;
		} else if (len + 1 > slot || off + slot + 1 > room) {
			fprintf(stderr, "GetOpenFileName: selection does not fit the buffer: %s\n", list[i]);
			ok = 0;
		} else {
			memcpy(ofn->lpstrFile + off, list[i], len + 1);
			off += slot;
		}
	}
	if (ok) ofn->lpstrFile[off] = 0;
	free(buf);
	free(copy);
	return ok;
}
