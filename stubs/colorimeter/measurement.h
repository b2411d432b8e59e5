/*
 * measurement.h - shared part of the colorimeter stand-ins (plain C, not the device vendors'
 * libraries): the measurement input, the environment switches and a paced notify thread.
 * It is compiled into each stand-in library; nothing here is exported from the libraries.
 *
 * Measurement input: the file named by COLORIMETER_INPUT, else Measurement.txt beside the
 * library, else Measurement.txt one folder up (run/Colorimeter/Measurement.txt).
 * Format: one strip per line, "L a b" for each patch of the strip, in the order the device
 * reads them, whitespace separated; '#' starts a comment; blank lines are skipped; a trailing
 * incomplete triple is dropped. Strip and patch numbers are 0-based.
 */
#ifndef COLORIMETER_MEASUREMENT_H
#define COLORIMETER_MEASUREMENT_H

#include <pthread.h>
#include <stdint.h>

/* The functions the program imports. */
#define CM_EXPORT __attribute__((visibility("default")))
/* Helpers shared by the stand-ins, kept out of the libraries' export tables. */
#define CM_LOCAL __attribute__((visibility("hidden")))

/* Same layout as CColorimeterControl.Lab: three doubles, 24 bytes. */
typedef struct {
	double L, a, b;
} cm_lab;

/* The program's NotifyDelegate(int nMsg, int nType). */
typedef int (*cm_notify_fn)(int msg, int type);

/* Code sent with the error notify / returned by a failing call when COLORIMETER_ERROR_STRIP
 * makes a strip fail once. */
#define CM_ERR_MEASURE 5
/* Returned by calls that need the instrument while COLORIMETER_DISCONNECTED names it. */
#define CM_ERR_NOT_CONNECTED 12

/* (Re)reads the measurement input; returns the number of strips read (0 when none). */
CM_LOCAL int cm_load(const char *device);
CM_LOCAL int cm_strip_count(void);
CM_LOCAL int cm_patch_count(int strip);
/* Copies patch `index` of `strip` to *out: 0 when the input has it, else -1 and 0 0 0. */
CM_LOCAL int cm_get(int strip, int index, cm_lab *out);

/* 1 unless COLORIMETER_DISCONNECTED is "1"/"all" or names `device` (comma separated list). */
CM_LOCAL int cm_connected(const char *device);
/* COLORIMETER_ERROR_STRIP=n (1-based) as a 0-based strip index, -1 when unset. */
CM_LOCAL int cm_error_strip(void);
/* COLORIMETER_INTERVAL_MS, default 1000: the pause between strips. */
CM_LOCAL int cm_interval_ms(void);
/* The pause before the first strip after measuring starts: 3 intervals, at least 1 s. */
CM_LOCAL int cm_first_delay_ms(void);
CM_LOCAL void cm_sleep_ms(int ms);
/* One line on stderr, prefixed with the stand-in's name. */
CM_LOCAL void cm_log(const char *device, const char *fmt, ...) __attribute__((format(printf, 2, 3)));

/*
 * A thread that hands the strips to the program through its notify callback:
 * after the first delay it sends msg_tid (if nonzero, type 0), then for each strip s of the
 * input msg_data with type s, one interval apart. When COLORIMETER_ERROR_STRIP names strip s,
 * msg_error with CM_ERR_MEASURE comes first, and strip s follows one interval later.
 * cm_feeder_stop joins the thread: the callback is never called after it returns.
 */
typedef struct {
	const char *device;
	int msg_data;
	int msg_error;
	int msg_tid;
	/* internal */
	pthread_mutex_t ctl;  /* serialises start/stop */
	pthread_mutex_t lock; /* guards stop, with cond for the paced waits */
	pthread_cond_t cond;
	pthread_t thread;
	int running;
	int stop;
	cm_notify_fn notify;
} cm_feeder;

#define CM_FEEDER(dev, data, error, tid) \
	{ dev, data, error, tid, PTHREAD_MUTEX_INITIALIZER, PTHREAD_MUTEX_INITIALIZER, \
	  PTHREAD_COND_INITIALIZER, 0, 0, 0, 0 }

/* Stops a running feeder, then starts one calling `notify`; 0 on success. */
CM_LOCAL int cm_feeder_start(cm_feeder *f, cm_notify_fn notify);
/* Stops and joins the feeder; safe to call repeatedly and when not running. */
CM_LOCAL void cm_feeder_stop(cm_feeder *f);
/* Asks the feeder to make no further calls, without waiting (for the library's unload at
 * process exit, when joining a thread that may be in the runtime is not safe). */
CM_LOCAL void cm_feeder_cancel(cm_feeder *f);

#endif
