/*
 * EyeOneController - a plain C stand-in for the Eye-One (hand-held) controller library, written
 * from the program's callers (CControl_EyeOne, frmM5584_Colorimetry_EyeOne); it is not the
 * original library and drives no device.
 *
 * It reports a connected, calibrated Eye-One with serial number 1010001 (Init, Calibration and
 * GetSerialNo return 0 = success). GetFilterType reports 1 (CONFIG.FILTERTYPE.eUVCUT) when
 * COLORIMETER_UVCUT=1, else 0. After StartColorimetry it calls the notify callback from its own
 * thread with GetData (1) and the 0-based strip number as nType for each strip of the
 * measurement input, COLORIMETER_INTERVAL_MS apart (the first after three intervals, at least
 * 1 s, so the screen is shown by then); the screen passes that number back to GetLineData(nStrip, nIndex),
 * which answers patch nIndex of input line nStrip. ClearData keeps the data (it can be read
 * again).
 *
 * Input: $COLORIMETER_INPUT, else Measurement.txt beside this library, else one folder up
 * (see measurement.h). A patch the input lacks reads as 0 0 0 with return value 1; a strip the
 * input lacks is never reported.
 * Switches: COLORIMETER_DISCONNECTED=1|all|EyeOne (IsConnected 0; Calibration,
 * StartColorimetry and GetSerialNo fail with 12; Init still succeeds so the program reaches its
 * connection check), COLORIMETER_UVCUT=1, COLORIMETER_ERROR_STRIP=n (Error (3) with code 5
 * before strip n, 1-based, once per start; strip n follows one interval later),
 * COLORIMETER_INTERVAL_MS (default 1000).
 */
#include "measurement.h"

#include <stdlib.h>
#include <string.h>

#define DEVICE "EyeOne"
#define SERIAL_NO 1010001ULL
#define FILTER_UVCUT 1 /* CONFIG.FILTERTYPE.eUVCUT */
#define FILTER_OTHER 0

enum { MSG_GETDATA = 1, MSG_OFFLINE = 2, MSG_ERROR = 3 };

static cm_feeder feeder = CM_FEEDER(DEVICE, MSG_GETDATA, MSG_ERROR, 0);

#include "strip_device.h"

CM_EXPORT int GetFilterType(void)
{
	const char *env = getenv("COLORIMETER_UVCUT");
	return (env && strcmp(env, "1") == 0) ? FILTER_UVCUT : FILTER_OTHER;
}

CM_EXPORT void ClearData(void)
{
}

