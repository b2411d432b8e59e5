/*
 * i1Pro3Controller - a plain C stand-in for the i1Pro3 controller library, written from the
 * program's caller (CControl_i1Pro3, driven by frmM5584_Colorimetry_EyeOne); it is not the
 * original library and drives no device.
 *
 * It reports a connected, calibrated i1Pro3 with serial number 4040001 (Init and Calibrate
 * return 0 = success). The program's own scan thread polls IsPressButton and then calls
 * ScanColorData: the stand-in "presses the button" once per strip of the measurement input,
 * the first press three COLORIMETER_INTERVAL_MS (default 1000; at least 1 s) after the first
 * poll following Calibrate (so the screen is shown by then), then one interval after each scan; a press the
 * program discards is repeated one interval later. ScanColorData(maxcnt, value) writes
 * min(maxcnt, patches of the strip) "L a b" float triples of the next strip and returns that
 * count. Calibrate (and Init/Release) start again at strip 0 and reread the input. After the
 * last strip there are no more presses.
 *
 * Input: $COLORIMETER_INPUT, else Measurement.txt beside this library, else one folder up
 * (see measurement.h). Patches the input lacks are not reported (the count is smaller).
 * Switches: COLORIMETER_DISCONNECTED=1|all|i1Pro3 (IsConnected 0, Calibrate fails with 12,
 * ScanColorData returns -12 = disconnected, GetSerialNo 0; Init still succeeds so the program
 * reaches its connection check), COLORIMETER_ERROR_STRIP=n (the first scan of strip n, 1-based,
 * returns -5, which the program reports as a scan error; the next press scans it again),
 * COLORIMETER_INTERVAL_MS.
 */
#include "measurement.h"

#include <time.h>

#define DEVICE "i1Pro3"
#define SERIAL_NO 4040001ULL

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int next_strip;      /* the strip the next scan delivers */
static long long press_due; /* ms clock of the next press; 0 = not armed yet */
static int error_done;

static long long now_ms(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

CM_EXPORT void Release(void)
{
	pthread_mutex_lock(&lock);
	next_strip = 0;
	press_due = 0;
	error_done = 0;
	pthread_mutex_unlock(&lock);
}

static void reset_session(void)
{
	Release();
	cm_load(DEVICE);
}

CM_EXPORT int Init(void)
{
	reset_session();
	return 0;
}

CM_EXPORT int Calibrate(void)
{
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	reset_session();
	cm_sleep_ms(cm_interval_ms() / 2);
	return 0;
}

CM_EXPORT uint64_t GetSerialNo(void)
{
	return cm_connected(DEVICE) ? SERIAL_NO : 0;
}

CM_EXPORT int IsConnected(void)
{
	return cm_connected(DEVICE) ? 1 : 0;
}

CM_EXPORT int IsCalibrated(void)
{
	return cm_connected(DEVICE) ? 1 : 0;
}

CM_EXPORT int IsPressButton(void)
{
	int pressed = 0;
	long long now = now_ms();

	if (!cm_connected(DEVICE))
		return 0;
	pthread_mutex_lock(&lock);
	if (next_strip < cm_strip_count()) {
		if (press_due == 0) {
			press_due = now + cm_first_delay_ms();
		} else if (now >= press_due) {
			press_due = now + cm_interval_ms();
			pressed = 1;
		}
	}
	pthread_mutex_unlock(&lock);
	return pressed;
}

CM_EXPORT int ScanColorData(int maxcnt, float *value)
{
	int strip, n;

	if (!cm_connected(DEVICE))
		return -CM_ERR_NOT_CONNECTED;
	pthread_mutex_lock(&lock);
	strip = next_strip;
	press_due = now_ms() + cm_interval_ms();
	if (strip == cm_error_strip() && !error_done) {
		error_done = 1;
		pthread_mutex_unlock(&lock);
		return -CM_ERR_MEASURE;
	}
	if (strip < cm_strip_count())
		next_strip++;
	pthread_mutex_unlock(&lock);

	n = cm_patch_count(strip);
	if (n > maxcnt)
		n = maxcnt;
	if (n < 0 || !value)
		n = 0;
	for (int i = 0; i < n; i++) {
		cm_lab lab;
		cm_get(strip, i, &lab);
		value[i * 3] = (float)lab.L;
		value[i * 3 + 1] = (float)lab.a;
		value[i * 3 + 2] = (float)lab.b;
	}
	return n;
}
