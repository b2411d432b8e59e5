/*
 * measurement.c - shared part of the colorimeter stand-ins. A plain C stand-in, not part of any
 * device vendor's library: it reads the measurement input that the stand-ins report as
 * measured Lab values, reads the environment switches, and runs the paced notify thread.
 *
 * Input file: $COLORIMETER_INPUT if set (a relative path is taken from the current folder,
 * which the program sets to its exe folder), else "Measurement.txt" beside the library
 * (run/Colorimeter/<Dev>/), else "Measurement.txt" one folder up (run/Colorimeter/).
 * It is read again each time a measurement starts. See measurement.h for the format.
 */
#define _GNU_SOURCE
#include "measurement.h"

#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <locale.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>

#define INPUT_ENV "COLORIMETER_INPUT"
#define INPUT_NAME "Measurement.txt"

typedef struct {
	int count;
	cm_lab *patch;
} strip_t;

static pthread_mutex_t data_lock = PTHREAD_MUTEX_INITIALIZER;
static strip_t *strips;
static int nstrips;

void cm_log(const char *device, const char *fmt, ...)
{
	va_list ap;
	fprintf(stderr, "[colorimeter stand-in %s] ", device);
	va_start(ap, fmt);
	vfprintf(stderr, fmt, ap);
	va_end(ap);
	fputc('\n', stderr);
}

/* ------------------------------------------------------------------ input file */

static void free_strips(void)
{
	for (int i = 0; i < nstrips; i++)
		free(strips[i].patch);
	free(strips);
	strips = NULL;
	nstrips = 0;
}

/* Finds the default input beside this library or one folder up; 0 when found. */
static int default_path(char *out, size_t size)
{
	Dl_info info;
	char dir[PATH_MAX];

	if (!dladdr((void *)default_path, &info) || !info.dli_fname)
		return -1;
	snprintf(dir, sizeof dir, "%s", info.dli_fname);
	for (int up = 0; up < 2; up++) {
		char *slash = strrchr(dir, '/');
		if (slash)
			*slash = '\0';
		else
			snprintf(dir, sizeof dir, ".");
		snprintf(out, size, "%s/%s", dir, INPUT_NAME);
		if (access(out, R_OK) == 0)
			return 0;
	}
	return -1;
}

/* Parses one line into *s; the numbers are read in the C locale whatever the process uses. */
static void parse_line(char *line, strip_t *s, locale_t c_locale)
{
	char *hash = strchr(line, '#');
	double v[3];
	int nv = 0, cap = 0;
	char *p = line, *end;

	if (hash)
		*hash = '\0';
	s->count = 0;
	s->patch = NULL;
	for (;;) {
		while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n' || *p == ',')
			p++;
		if (!*p)
			break;
		double d = strtod_l(p, &end, c_locale);
		if (end == p)
			break; /* not a number: the rest of the line is ignored */
		p = end;
		v[nv++] = d;
		if (nv == 3) {
			if (s->count == cap) {
				cap = cap ? cap * 2 : 16;
				s->patch = realloc(s->patch, cap * sizeof *s->patch);
				if (!s->patch) {
					s->count = 0;
					return;
				}
			}
			s->patch[s->count].L = v[0];
			s->patch[s->count].a = v[1];
			s->patch[s->count].b = v[2];
			s->count++;
			nv = 0;
		}
	}
}

int cm_load(const char *device)
{
	char path[PATH_MAX];
	const char *env = getenv(INPUT_ENV);
	FILE *fp;
	char *line = NULL;
	size_t cap = 0;
	locale_t c_locale;
	int total = 0;

	pthread_mutex_lock(&data_lock);
	free_strips();
	if (env && *env) {
		snprintf(path, sizeof path, "%s", env);
	} else if (default_path(path, sizeof path) != 0) {
		cm_log(device, "no measurement input: set %s or put %s beside the library or one "
		       "folder up", INPUT_ENV, INPUT_NAME);
		pthread_mutex_unlock(&data_lock);
		return 0;
	}
	fp = fopen(path, "r");
	if (!fp) {
		cm_log(device, "cannot read measurement input %s: %s", path, strerror(errno));
		pthread_mutex_unlock(&data_lock);
		return 0;
	}
	c_locale = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
	while (getline(&line, &cap, fp) != -1) {
		strip_t s;
		parse_line(line, &s, c_locale);
		if (s.count == 0) {
			free(s.patch);
			continue; /* blank or comment line */
		}
		strip_t *grown = realloc(strips, (nstrips + 1) * sizeof *strips);
		if (!grown) {
			free(s.patch);
			break;
		}
		strips = grown;
		strips[nstrips++] = s;
		total += s.count;
	}
	free(line);
	fclose(fp);
	if (c_locale)
		freelocale(c_locale);
	cm_log(device, "measurement input %s: %d strips, %d patches", path, nstrips, total);
	int n = nstrips;
	pthread_mutex_unlock(&data_lock);
	return n;
}

int cm_strip_count(void)
{
	pthread_mutex_lock(&data_lock);
	int n = nstrips;
	pthread_mutex_unlock(&data_lock);
	return n;
}

int cm_patch_count(int strip)
{
	int n = 0;
	pthread_mutex_lock(&data_lock);
	if (strip >= 0 && strip < nstrips)
		n = strips[strip].count;
	pthread_mutex_unlock(&data_lock);
	return n;
}

int cm_get(int strip, int index, cm_lab *out)
{
	int ret = -1;
	if (!out)
		return -1;
	out->L = out->a = out->b = 0.0;
	pthread_mutex_lock(&data_lock);
	if (strip >= 0 && strip < nstrips && index >= 0 && index < strips[strip].count) {
		*out = strips[strip].patch[index];
		ret = 0;
	}
	pthread_mutex_unlock(&data_lock);
	return ret;
}

/* ------------------------------------------------------------------ switches */

int cm_connected(const char *device)
{
	const char *env = getenv("COLORIMETER_DISCONNECTED");
	char list[256];
	char *save = NULL;

	if (!env || !*env || strcmp(env, "0") == 0)
		return 1;
	if (strcmp(env, "1") == 0 || strcasecmp(env, "all") == 0)
		return 0;
	snprintf(list, sizeof list, "%s", env);
	for (char *tok = strtok_r(list, ", ", &save); tok; tok = strtok_r(NULL, ", ", &save))
		if (strcasecmp(tok, device) == 0)
			return 0;
	return 1;
}

int cm_error_strip(void)
{
	const char *env = getenv("COLORIMETER_ERROR_STRIP");
	int n = env ? atoi(env) : 0;
	return n > 0 ? n - 1 : -1;
}

int cm_interval_ms(void)
{
	const char *env = getenv("COLORIMETER_INTERVAL_MS");
	int ms = (env && *env) ? atoi(env) : 1000;
	if (ms < 0)
		ms = 0;
	if (ms > 10000)
		ms = 10000; /* every call must return well within the program's 30 s */
	return ms;
}

int cm_first_delay_ms(void)
{
	/* The screens start measuring in their constructor and their Notify posts to the window with
	 * BeginInvoke, which needs the window to exist: never sooner than 1 s. */
	int ms = 3 * cm_interval_ms();
	return ms < 1000 ? 1000 : ms;
}

void cm_sleep_ms(int ms)
{
	struct timespec ts = { ms / 1000, (long)(ms % 1000) * 1000000L };
	while (ms > 0 && nanosleep(&ts, &ts) == -1 && errno == EINTR)
		;
}

/* ------------------------------------------------------------------ notify thread */

/* Waits ms or until stop is asked; returns 1 when stopping. */
static int feeder_wait(cm_feeder *f, int ms)
{
	struct timespec deadline;
	int stop;

	clock_gettime(CLOCK_REALTIME, &deadline);
	deadline.tv_sec += ms / 1000;
	deadline.tv_nsec += (long)(ms % 1000) * 1000000L;
	if (deadline.tv_nsec >= 1000000000L) {
		deadline.tv_sec++;
		deadline.tv_nsec -= 1000000000L;
	}
	pthread_mutex_lock(&f->lock);
	while (!f->stop && ms > 0 &&
	       pthread_cond_timedwait(&f->cond, &f->lock, &deadline) != ETIMEDOUT)
		;
	stop = f->stop;
	pthread_mutex_unlock(&f->lock);
	return stop;
}

/* Calls the program unless stop was asked; the lock is not held during the call. */
static int feeder_notify(cm_feeder *f, int msg, int type)
{
	pthread_mutex_lock(&f->lock);
	int stop = f->stop;
	pthread_mutex_unlock(&f->lock);
	if (stop)
		return 1;
	f->notify(msg, type);
	return 0;
}

static void *feeder_main(void *arg)
{
	cm_feeder *f = arg;
	int interval = cm_interval_ms();
	int error_strip = cm_error_strip();
	int n = cm_strip_count();

	if (feeder_wait(f, cm_first_delay_ms()))
		return NULL;
	if (f->msg_tid) {
		if (feeder_notify(f, f->msg_tid, 0) || feeder_wait(f, interval))
			return NULL;
	}
	for (int s = 0; s < n; s++) {
		if (s == error_strip) {
			if (feeder_notify(f, f->msg_error, CM_ERR_MEASURE) || feeder_wait(f, interval))
				return NULL;
		}
		if (feeder_notify(f, f->msg_data, s))
			return NULL;
		if (s + 1 < n && feeder_wait(f, interval))
			return NULL;
	}
	return NULL; /* all strips handed over; the next start begins again at strip 0 */
}

static void feeder_stop_locked(cm_feeder *f)
{
	if (!f->running)
		return;
	pthread_mutex_lock(&f->lock);
	f->stop = 1;
	pthread_cond_broadcast(&f->cond);
	pthread_mutex_unlock(&f->lock);
	if (pthread_equal(pthread_self(), f->thread))
		pthread_detach(f->thread); /* stopped from inside the callback: it returns right after */
	else
		pthread_join(f->thread, NULL);
	f->running = 0;
}

int cm_feeder_start(cm_feeder *f, cm_notify_fn notify)
{
	int ret;

	if (!notify)
		return -1;
	pthread_mutex_lock(&f->ctl);
	feeder_stop_locked(f);
	f->notify = notify;
	f->stop = 0;
	ret = pthread_create(&f->thread, NULL, feeder_main, f);
	f->running = (ret == 0);
	pthread_mutex_unlock(&f->ctl);
	return ret == 0 ? 0 : -1;
}

void cm_feeder_cancel(cm_feeder *f)
{
	pthread_mutex_lock(&f->lock);
	f->stop = 1;
	pthread_cond_broadcast(&f->cond);
	pthread_mutex_unlock(&f->lock);
}

void cm_feeder_stop(cm_feeder *f)
{
	pthread_mutex_lock(&f->ctl);
	feeder_stop_locked(f);
	pthread_mutex_unlock(&f->ctl);
}
