/*
 * strip_device.h - the exports the DTP20 and EyeOne stand-ins share (both are hand-held strip
 * readers that report each strip through the notify callback). Included once by each library's
 * source after it defines DEVICE, SERIAL_NO and its cm_feeder named feeder.
 */
#ifndef COLORIMETER_STRIP_DEVICE_H
#define COLORIMETER_STRIP_DEVICE_H

CM_EXPORT int Init(void)
{
	cm_feeder_stop(&feeder);
	cm_load(DEVICE);
	return 0;
}

CM_EXPORT void End(void)
{
	cm_feeder_stop(&feeder);
}

CM_EXPORT int IsConnected(void)
{
	return cm_connected(DEVICE) ? 1 : 0;
}

CM_EXPORT int IsCalibrated(void)
{
	return cm_connected(DEVICE) ? 1 : 0;
}

CM_EXPORT int Calibration(void)
{
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	cm_sleep_ms(cm_interval_ms() / 2);
	return 0;
}

CM_EXPORT int StartColorimetry(cm_notify_fn notify)
{
	if (!cm_connected(DEVICE))
		return CM_ERR_NOT_CONNECTED;
	cm_feeder_stop(&feeder);
	cm_load(DEVICE);
	return cm_feeder_start(&feeder, notify) == 0 ? 0 : 1;
}

CM_EXPORT void EndColorimetry(void)
{
	cm_feeder_stop(&feeder);
}

CM_EXPORT int GetLineData(int nStrip, int nIndex, cm_lab *pColor)
{
	if (!pColor)
		return 1;
	return cm_get(nStrip, nIndex, pColor) == 0 ? 0 : 1;
}

CM_EXPORT int GetSerialNo(uint64_t *ulSerialNo)
{
	if (!ulSerialNo)
		return 1;
	if (!cm_connected(DEVICE)) {
		*ulSerialNo = 0;
		return CM_ERR_NOT_CONNECTED;
	}
	*ulSerialNo = SERIAL_NO;
	return 0;
}

__attribute__((destructor)) static void unload(void)
{
	cm_feeder_cancel(&feeder);
}

#endif
