/* Stand-in for the camera library (mintouch) behind CameraConfigUtils and PluginCore: keeps the camera configuration in a plain text file.
 *
 * Configuration file, one item a line ('#' starts a comment line):
 *   size <width> <height>          camera image size (CameraData)
 *   x <31 integers>                calibration point sets X, Y, U, V
 *   y <31 integers>
 *   u <31 integers>
 *   v <31 integers>
 * Load returns 0, 1 when the file cannot be read, 2 when it is malformed (then the configuration
 * in use stays as it was). Save writes the configuration in use; 1 when the file cannot be written.
 * Until a file is loaded the configuration in use is size 0 0 and all points 0.
 */
#include <stdio.h>
#include <string.h>

#define POINTS 31

typedef struct {
	int width, height;
} CameraData;

typedef struct {
	CameraData data;
	int sets[4][POINTS];
} Config;

static Config current;
static const char names[] = "xyuv";

int SaveCameraConfiguration(const char *path)
{
	FILE *f = fopen(path, "w");
	if (!f) return 1;
	fprintf(f, "size %d %d\n", current.data.width, current.data.height);
	for (int s = 0; s < 4; s++) {
		fputc(names[s], f);
		for (int i = 0; i < POINTS; i++) fprintf(f, " %d", current.sets[s][i]);
		fputc('\n', f);
	}
	return fclose(f) == 0 ? 0 : 1;
}

int LoadCameraConfiguration(const char *path)
{
	FILE *f = fopen(path, "r");
	char line[2048], key[16];
	Config c;
	int seen = 0;
	if (!f) return 1;
	memset(&c, 0, sizeof c);
	while (fgets(line, sizeof line, f)) {
		int n = 0;
		const char *k;
		if (sscanf(line, "%15s %n", key, &n) < 1 || key[0] == '#') continue;
		if (!strcmp(key, "size")) {
			if (sscanf(line + n, "%d %d", &c.data.width, &c.data.height) == 2) seen |= 16;
		} else if (strlen(key) == 1 && (k = strchr(names, key[0])) != NULL) {
			int s = (int)(k - names), i, m;
			const char *p = line + n;
			for (i = 0; i < POINTS && sscanf(p, "%d%n", &c.sets[s][i], &m) == 1; i++) p += m;
			if (i == POINTS) seen |= 1 << s;
		}
	}
	fclose(f);
	if (seen != 31) return 2;
	current = c;
	return 0;
}

void GetCameraData(CameraData *data)
{
	*data = current.data;
}

/* Copies calibration set 0-3 (X, Y, U, V) into values; returns the number of points. */
int GetCalibrationSet(int set, int *values, int count)
{
	int n = count < POINTS ? count : POINTS;
	if (set < 0 || set > 3) return 0;
	memcpy(values, current.sets[set], n * sizeof(int));
	return n;
}

/* The XS510 camera's own entry points work on the same configuration. */
int SaveConfigFile(const char *path)
{
	return SaveCameraConfiguration(path);
}

int LoadConfigFile(const char *path)
{
	return LoadCameraConfiguration(path);
}
