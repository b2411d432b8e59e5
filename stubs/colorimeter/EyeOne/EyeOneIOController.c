/*
 * EyeOneIOController - a plain C stand-in for the Eye-One iO scanning table controller library,
 * written from the program's callers (CControl_EyeOneIO, frmM5584_Colorimetry_EyeOneIO); it is
 * not the original library and drives no device.
 *
 * It reports a connected table (serial number 3030001) holding an Eye-One (1010001); every call
 * returns 0 (CErrorInfo.OK) on success. The program drives it: PresetSetting (stores the notify
 * callback), Calibrate, then per strip AutoScan(startX, y, endX, y) and GetScanData. Each
 * distinct y the program scans at (since PresetSetting or InitializeLibrary) becomes the next
 * strip of the measurement input, in the order first scanned, so a rescan of the same y gets the
 * same strip again. AutoScan takes COLORIMETER_INTERVAL_MS (default 1000) like a moving head.
 * GetScanData(pLab, size) writes up to *size patches of the last scanned strip and sets *size
 * to the number written (0 and return value 1 when the input lacks that strip); patches the
 * input lacks are not written (the caller's array keeps 0 0 0). Options set with
 * SetOptionValue/SetOptionProperty are kept and read back.
 *
 * Input: $COLORIMETER_INPUT, else Measurement.txt beside this library, else one folder up
 * (see measurement.h). It is read again at InitializeLibrary and PresetSetting.
 * Switches: COLORIMETER_DISCONNECTED=1|all|EyeOneIO (IsConnected 0; Calibrate, AutoScan and the
 * head moves fail with 12; InitializeLibrary still succeeds), COLORIMETER_ERROR_STRIP=n (the
 * first AutoScan of strip n, 1-based, calls notify with Error (0xFFFF) and code 5 and returns 5;
 * a rescan succeeds), COLORIMETER_INTERVAL_MS.
 */
#include "measurement.h"

#include <stdio.h>
#include <string.h>

#define DEVICE "EyeOneIO"
#define SERIAL_NO 3030001
#define I1_SERIAL_NO 1010001

enum { MSG_OFFLINE = 0x0000, MSG_ERROR = 0xFFFF };

/* CControl_EyeOneIO.OptionType */
enum {
	OPT_MAJOR, OPT_MINOR, OPT_REVISION, OPT_BUILD, OPT_SERIAL, OPT_CONNECTED, OPT_I1_SERIAL,
	OPT_HOLD_POSITION, OPT_FOIL, OPT_FOIL_BUTTON, OPT_WHITE_BASE_TIME, OPT_FIRMWARE,
	OPT_MOVE_SPEED, OPT_SCAN_SPEED, OPT_SCAN_DELAY, OPT_VISOR, OPT_COUNT
};

#define MAX_LINES 1024

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static cm_notify_fn notify;
static int option_value[OPT_COUNT];
static int option_property[OPT_COUNT];
static float pos_x, pos_y;
static float line_y[MAX_LINES]; /* the y of each strip, in the order first scanned */
static int lines;
static int current_strip = -1; /* strip of the last successful AutoScan */
static int error_done;

static int same_y(float a, float b)
{
	float d = a - b;
	if (a != a || b != b) /* NaN: a one-line chart makes the program's line height 0/0 */
		return a != a && b != b;
	return d <= 0.01f && d >= -0.01f;
}

/* Forgets the scanned lines and rereads the input; called with lock held. */
static void reset_scan(void)
{
	lines = 0;
	current_strip = -1;
	error_done = 0;
	cm_load(DEVICE);
}

static void default_options(void)
{
	memset(option_value, 0, sizeof option_value);
	memset(option_property, 0, sizeof option_property);
	option_value[OPT_MAJOR] = 1;
	option_value[OPT_SERIAL] = SERIAL_NO;
	option_value[OPT_I1_SERIAL] = I1_SERIAL_NO;
	option_value[OPT_FIRMWARE] = 100;
	option_value[OPT_MOVE_SPEED] = 10;
	option_value[OPT_SCAN_SPEED] = 10;
	option_value[OPT_SCAN_DELAY] = 100;
}

CM_EXPORT int I1iO_InitializeLibrary(void)
{
	pthread_mutex_lock(&lock);
	notify = NULL;
	default_options();
	pos_x = pos_y = 0.0f;
	reset_scan();
	pthread_mutex_unlock(&lock);
	return 0;
}

CM_EXPORT void I1iO_FreeLibrary(void)
{
	pthread_mutex_lock(&lock);
	notify = NULL;
	pthread_mutex_unlock(&lock);
}

CM_EXPORT int I1iO_IsConnected(void)
{
	return cm_connected(DEVICE) ? 1 : 0;
}

CM_EXPORT int I1iO_GetOptionValue(int keyType)
{
	int v = 0;
	if (keyType == OPT_CONNECTED)
		return I1iO_IsConnected();
	pthread_mutex_lock(&lock);
	if (keyType >= 0 && keyType < OPT_COUNT)
		v = option_value[keyType];
	pthread_mutex_unlock(&lock);
	return v;
}

CM_EXPORT int I1iO_SetOptionValue(int keyType, int value)
{
	if (keyType < 0 || keyType >= OPT_COUNT)
		return 1;
	pthread_mutex_lock(&lock);
	option_value[keyType] = value;
	pthread_mutex_unlock(&lock);
	return 0;
}

CM_EXPORT int I1iO_GetOptionProperty(int keyType)
{
	int v = 0;
	pthread_mutex_lock(&lock);
	if (keyType >= 0 && keyType < OPT_COUNT)
		v = option_property[keyType];
	pthread_mutex_unlock(&lock);
	return v;
}

CM_EXPORT int I1iO_SetOptionProperty(int keyType, int isEnabled)
{
	if (keyType < 0 || keyType >= OPT_COUNT)
		return 1;
	pthread_mutex_lock(&lock);
	option_property[keyType] = isEnabled ? 1 : 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

CM_EXPORT int I1iO_Reset(void)
{
	return cm_connected(DEVICE) ? 0 : CM_ERR_NOT_CONNECTED;
}

CM_EXPORT void I1iO_GetSDKReleaseVersion(char *buffer, unsigned int nSize)
{
	if (buffer && nSize > 0)
		snprintf(buffer, nSize, "1.0.0 (stand-in)");
}

CM_EXPORT int I1iO_GetPosition(float *positionX, float *positionY)
{
	pthread_mutex_lock(&lock);
	if (positionX)
		*positionX = pos_x;
	if (positionY)
		*positionY = pos_y;
	pthread_mutex_unlock(&lock);
	return cm_connected(DEVICE) ? 0 : CM_ERR_NOT_CONNECTED;
}

CM_EXPORT int I1iO_SetPosition(float positionX, float positionY)
{
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	pthread_mutex_lock(&lock);
	pos_x = positionX;
	pos_y = positionY;
	pthread_mutex_unlock(&lock);
	return 0;
}

CM_EXPORT int I1iO_GoToHomePosition(void)
{
	return I1iO_SetPosition(0.0f, 0.0f);
}

CM_EXPORT int I1iO_PresetSetting(cm_notify_fn pNotify)
{
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	pthread_mutex_lock(&lock);
	notify = pNotify;
	reset_scan();
	pthread_mutex_unlock(&lock);
	return 0;
}

CM_EXPORT int I1iO_Calibrate(void)
{
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	cm_sleep_ms(cm_interval_ms() / 2);
	return 0;
}

CM_EXPORT int I1iO_AutoScan(float startPosX, float startPosY, float endPosX, float endPosY)
{
	int strip, fail = 0;
	cm_notify_fn fn = NULL;

	(void)startPosX;
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;

	pthread_mutex_lock(&lock);
	for (strip = 0; strip < lines; strip++)
		if (same_y(line_y[strip], startPosY))
			break;
	if (strip == lines) {
		if (lines == MAX_LINES) {
			pthread_mutex_unlock(&lock);
			return 1;
		}
		line_y[lines++] = startPosY;
	}
	if (strip == cm_error_strip() && !error_done) {
		error_done = 1;
		fail = 1;
		fn = notify;
		current_strip = -1;
	} else {
		current_strip = strip;
	}
	pos_x = endPosX;
	pos_y = endPosY;
	pthread_mutex_unlock(&lock);

	cm_sleep_ms(cm_interval_ms());
	if (fail) {
		/* Called on the program's scanning thread, inside this call. */
		if (fn)
			fn(MSG_ERROR, CM_ERR_MEASURE);
		return CM_ERR_MEASURE;
	}
	return 0;
}

CM_EXPORT int I1iO_GetScanData(cm_lab *pLab, int *size)
{
	int strip, n, max;

	if (!pLab || !size)
		return 1;
	pthread_mutex_lock(&lock);
	strip = current_strip;
	pthread_mutex_unlock(&lock);

	max = *size;
	n = cm_patch_count(strip);
	if (n > max)
		n = max;
	if (n < 0)
		n = 0;
	for (int i = 0; i < n; i++)
		cm_get(strip, i, &pLab[i]);
	*size = n;
	return n > 0 ? 0 : 1;
}
