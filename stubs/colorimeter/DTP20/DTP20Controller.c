/*
 * DTP20Controller - a plain C stand-in for the DTP20 controller library, written from the
 * program's callers (CControl_DTP20, frmM5584_Colorimetry_DTP20); it is not the original
 * library and drives no device.
 *
 * It reports a connected, calibrated DTP20 with serial number 2020001 (Init, Calibration and
 * the getters return 0 = success). After StartColorimetry it calls the notify callback from its
 * own thread: first GetTID (3), then GetData (1) with the 0-based strip number as nType for each
 * strip of the measurement input, COLORIMETER_INTERVAL_MS apart (the first after three
 * intervals, at least 1 s, so the screen is shown by then). GetLineData(nStrip, nIndex) answers patch nIndex
 * of input line nStrip; the DTP20 reads whole strips, so nIndex counts the chart's left skip
 * patches too and an input line for it holds the skip patches as well (LeftSkip + Patch +
 * RightSkip triples).
 *
 * Input: $COLORIMETER_INPUT, else Measurement.txt beside this library, else one folder up
 * (see measurement.h). A patch the input lacks reads as 0 0 0 with return value 1; a strip the
 * input lacks is never reported.
 * Switches: COLORIMETER_DISCONNECTED=1|all|DTP20 (IsConnected 0; Calibration, StartColorimetry
 * and the getters fail with 12; Init still succeeds so the program reaches its connection
 * check), COLORIMETER_ERROR_STRIP=n (Error (4) with code 5 before strip n, 1-based, once per
 * start; strip n follows one interval later), COLORIMETER_TID (up to 12 integers for GetTID,
 * default 2 0 2 0 0 0 0 0 0 0 0 1), COLORIMETER_INTERVAL_MS (default 1000).
 */
#include "measurement.h"

#include <stdlib.h>
#include <string.h>

#define DEVICE "DTP20"
#define SERIAL_NO 2020001ULL
#define TID_SIZE 12 /* CControl_DTP20.GetTIDdata passes a buffer of 12 ints */

enum { MSG_GETDATA = 1, MSG_OFFLINE = 2, MSG_GETTID = 3, MSG_ERROR = 4 };

static cm_feeder feeder = CM_FEEDER(DEVICE, MSG_GETDATA, MSG_ERROR, MSG_GETTID);

#include "strip_device.h"

CM_EXPORT int GetTID(int *pTargetID)
{
	static const int def[TID_SIZE] = { 2, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 1 };
	const char *env = getenv("COLORIMETER_TID");

	if (!pTargetID)
		return 1;
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	memcpy(pTargetID, def, sizeof def);
	if (env && *env) {
		const char *p = env;
		char *end;
		memset(pTargetID, 0, sizeof def);
		for (int i = 0; i < TID_SIZE; i++) {
			while (*p == ' ' || *p == ',')
				p++;
			long v = strtol(p, &end, 10);
			if (end == p)
				break;
			pTargetID[i] = (int)v;
			p = end;
		}
	}
	return 0;
}

CM_EXPORT void ClearError(void)
{
}

CM_EXPORT void ClearDatabase(void)
{
}

CM_EXPORT void Configuration(void)
{
}
