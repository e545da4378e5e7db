/* Stand-in for the table's detection device library (PQDetectionSDKTool): reads the table state from a feed file.
 *
 * The feed is the plain text file named by the environment variable PQ_DETECTION_FEED. It is read
 * again on every call, so a run or a test places, moves and lifts things by rewriting it (write a
 * temporary file and rename it over the feed, so that a reader never sees half a file). One item a
 * line, fields separated by blanks, numbers with a '.' decimal point, '#' starts a comment line:
 *
 *   serial PQ551234568                                   touch-frame serial number (chars 2-3: size model 55/75)
 *   status 0                                             device status (0 ok, 1 warning, 2/3 light-field sensor,
 *                                                        -3 touch frame, other: service down); default 0
 *   object <id> <status> <type> <cx> <cy> <w> <h> [description]
 *                                                        up to 16; status 2 = removed; type = ObjectType
 *                                                        (-1 unknown, 4/5 car); cx cy w h in 0..1, y down
 *   tag <id> <status> <type> <cx> <cy> <w> <h>          up to 4; type = DeskTagMgr.TagType
 *
 * Without the variable or the file there is no device: InitAndRun, GetPlatFormInfo and
 * ProcessDetectedData return -1 and GetDeviceStatus returns -1 (service down).
 */
#define _GNU_SOURCE
#include <locale.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
	int id, status, type;
	char type_description[256];
	float cx, cy, w, h;
} ObjectDetail;

typedef struct {
	int id, status, type;
	float cx, cy, w, h;
} TagDetail;

typedef struct {
	int objectsCount;
	ObjectDetail objects[16];
	int tagsCount;
	TagDetail tags[4];
} DetectionData;

typedef struct {
	char SN[64];
} DEVICE_PLATFORM_INFO;

typedef void (*PFOnDetected)(DetectionData data);

static int inited;

/* Reads the feed into the given parts (any may be NULL); returns 0, or -1 when there is no feed. */
static int read_feed(DetectionData *data, char *serial, int *status)
{
	const char *path = getenv("PQ_DETECTION_FEED");
	FILE *f = path && *path ? fopen(path, "r") : NULL;
	char line[1024], word[32];
	locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(c);
	if (!f) {
		uselocale(old);
		freelocale(c);
		return -1;
	}
	if (data) memset(data, 0, sizeof *data);
	if (serial) serial[0] = 0;
	if (status) *status = 0;
	while (fgets(line, sizeof line, f)) {
		int n = 0;
		if (sscanf(line, "%31s %n", word, &n) < 1 || word[0] == '#') continue;
		if (!strcmp(word, "serial") && serial) {
			sscanf(line + n, "%63s", serial);
		} else if (!strcmp(word, "status") && status) {
			sscanf(line + n, "%d", status);
		} else if (!strcmp(word, "object") && data && data->objectsCount < 16) {
			ObjectDetail *o = &data->objects[data->objectsCount];
			int m = 0;
			if (sscanf(line + n, "%d %d %d %f %f %f %f %n", &o->id, &o->status, &o->type, &o->cx, &o->cy, &o->w, &o->h, &m) < 7) continue;
			snprintf(o->type_description, sizeof o->type_description, "%s", line + n + m);
			o->type_description[strcspn(o->type_description, "\r\n")] = 0;
			data->objectsCount++;
		} else if (!strcmp(word, "tag") && data && data->tagsCount < 4) {
			TagDetail *t = &data->tags[data->tagsCount];
			if (sscanf(line + n, "%d %d %d %f %f %f %f", &t->id, &t->status, &t->type, &t->cx, &t->cy, &t->w, &t->h) == 7)
				data->tagsCount++;
		}
	}
	fclose(f);
	uselocale(old);
	freelocale(c);
	return 0;
}

int InitAndRun(const char *hostIP, unsigned short port, int callbackMode, PFOnDetected onDetected)
{
	(void)hostIP; (void)port; (void)onDetected;
	if (callbackMode != 0) return 4; /* only polling (DEFAULT_MODE) is served */
	if (read_feed(NULL, NULL, NULL) != 0) return -1;
	inited = 1;
	return 0;
}

void ShutdownAndRelease(void)
{
	inited = 0;
}

int ProcessDetectedData(DetectionData *data)
{
	if (!inited) return -1;
	return read_feed(data, NULL, NULL);
}

int GetPlatFormInfo(DEVICE_PLATFORM_INFO *info)
{
	char serial[64];
	if (read_feed(NULL, serial, NULL) != 0 || !serial[0]) return -1;
	memset(info, 0, sizeof *info);
	strcpy(info->SN, serial);
	return 0;
}

void ChangeRequest(int openBigPointFilter)
{
	(void)openBigPointFilter; /* no big-point filter in the feed */
}

int GetDeviceStatus(void)
{
	int status;
	return read_feed(NULL, NULL, &status) != 0 ? -1 : status;
}
