/*
 * Stand-in for the Windows kernel32.dll profile functions used by CIni.cs
 * (GetPrivateProfileString(W), WritePrivateProfileString(W)), so that
 * PrinterCalibration runs under Mono on Linux; it is not the original.
 *
 * CIni imports the wide functions (...W), which take UTF-16LE strings and
 * convert them to call the UTF-8 ones, to which Mono passes the strings as
 * UTF-8 char * and the StringBuilder as a char buffer of nSize + 1 bytes.
 * The Windows rules the program relies on:
 *  - section and key names are compared without regard to case;
 *  - whitespace around keys and values is ignored, and a value wrapped in
 *    matching quotes is returned without them;
 *  - a missing file, section or key gives the default (trailing blanks
 *    removed), cut like a value to nSize - 1 bytes;
 *  - a write replaces the value of an existing key in place, adds a new key
 *    after the last line of its section and a new section at the end of the
 *    file, which is created if missing; a NULL key deletes the section and a
 *    NULL value deletes the key;
 *  - a file that starts with a UTF-16LE byte order mark is read and written
 *    as UTF-16LE with the mark; any other file is UTF-8 (a UTF-8 mark is
 *    kept);
 *  - file names may use '\' and differ in case from the names on disk.
 * Sections and keys are not listed (NULL section or key in a read gives the
 * default), and the file is read anew on every call.
 */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <iconv.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

enum encoding { ENC_UTF8, ENC_UTF8_BOM, ENC_UTF16 };

static pthread_mutex_t profile_lock = PTHREAD_MUTEX_INITIALIZER;

/* Where a component of path is not found, use a name in its directory that differs only in case. */
static void match_case(char *path, char *comp)
{
	const char *dir = ".";
	struct dirent *e;
	DIR *d;

	if (comp > path) {
		comp[-1] = '\0';
		dir = comp - 1 == path ? "/" : path;
	}
	d = opendir(dir);
	if (comp > path)
		comp[-1] = '/';
	if (!d)
		return;
	while ((e = readdir(d)) != NULL) {
		if (strcasecmp(e->d_name, comp) == 0) {
			memcpy(comp, e->d_name, strlen(comp));
			break;
		}
	}
	closedir(d);
}

/* The Linux name of a Windows-style file name, in malloc'd memory. */
static char *host_path(const char *name)
{
	char *path = strdup(name), *p, *slash;
	struct stat st;

	if (!path)
		return NULL;
	for (p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	for (p = path; ; p = slash + 1) {
		slash = strchr(p, '/');
		if (slash)
			*slash = '\0';
		if (*p && stat(path, &st) != 0 && errno == ENOENT)
			match_case(path, p);
		if (!slash)
			break;
		*slash = '/';
	}
	return path;
}

/* Converts len bytes between encodings; the result is NUL-terminated, its length in *outlen. */
static char *convert(const char *to, const char *from, const char *in, size_t len, size_t *outlen)
{
	size_t size = len * 2 + 4, left = size - 2;
	char *out = malloc(size), *src = (char *)in, *dst = out;
	iconv_t cd = iconv_open(to, from);

	if (cd == (iconv_t)-1 || !out || iconv(cd, &src, &len, &dst, &left) == (size_t)-1) {
		if (cd != (iconv_t)-1)
			iconv_close(cd);
		free(out);
		return NULL;
	}
	iconv_close(cd);
	*outlen = dst - out;
	dst[0] = dst[1] = '\0';
	return out;
}

/* Reads the file as NUL-terminated UTF-8 text; NULL if it cannot be read. */
static char *load(const char *path, size_t *len, enum encoding *enc)
{
	FILE *f = fopen(path, "rb");
	char *raw, *text;
	long size;
	size_t n;

	if (!f)
		return NULL;
	if (fseek(f, 0, SEEK_END) != 0 || (size = ftell(f)) < 0 || fseek(f, 0, SEEK_SET) != 0 ||
	    !(raw = malloc(size + 1))) {
		fclose(f);
		return NULL;
	}
	n = fread(raw, 1, size, f);
	fclose(f);
	if (n != (size_t)size) {
		free(raw);
		return NULL;
	}
	raw[n] = '\0';
	if (n >= 2 && (unsigned char)raw[0] == 0xFF && (unsigned char)raw[1] == 0xFE) {
		*enc = ENC_UTF16;
		text = convert("UTF-8", "UTF-16LE", raw + 2, n - 2, len);
		free(raw);
		return text;
	}
	if (n >= 3 && memcmp(raw, "\xEF\xBB\xBF", 3) == 0) {
		*enc = ENC_UTF8_BOM;
		memmove(raw, raw + 3, n - 2);
		n -= 3;
	} else {
		*enc = ENC_UTF8;
	}
	*len = n;
	return raw;
}

/* Writes UTF-8 text to the file in the given encoding; 0 on failure. */
static int save(const char *path, const char *text, size_t len, enum encoding enc)
{
	char *wide = NULL;
	size_t n = len;
	int ok;
	FILE *f;

	if (enc == ENC_UTF16 && !(wide = convert("UTF-16LE", "UTF-8", text, len, &n)))
		return 0;
	f = fopen(path, "wb");
	if (!f) {
		free(wide);
		return 0;
	}
	if (enc == ENC_UTF16)
		ok = fwrite("\xFF\xFE", 1, 2, f) == 2 && fwrite(wide, 1, n, f) == n;
	else
		ok = (enc == ENC_UTF8 || fwrite("\xEF\xBB\xBF", 1, 3, f) == 3) && fwrite(text, 1, n, f) == n;
	ok = (fclose(f) == 0) && ok;
	free(wide);
	return ok;
}

static void trim(const char **s, size_t *n)
{
	while (*n > 0 && isspace((unsigned char)**s)) {
		(*s)++;
		(*n)--;
	}
	while (*n > 0 && isspace((unsigned char)(*s)[*n - 1]))
		(*n)--;
}

static int same_name(const char *s, size_t n, const char *name)
{
	return strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/* What the file says about one section and key; offsets into the text, -1 where absent. */
struct place {
	long section;		/* start of the section's header line */
	long section_end;	/* start of the next section, or the end of the text */
	long last_line_end;	/* end of the section's last non-blank line */
	long key, key_end;	/* the key's line, end of line included */
	const char *name;	/* the key as written in the file, and its length */
	size_t name_len;
	const char *value;	/* its value, trimmed, and its length */
	size_t value_len;
};

static void find(const char *text, size_t len, const char *section, const char *key, struct place *pl)
{
	const char *p = text, *end = text + len;
	int inside = 0;

	memset(pl, 0, sizeof *pl);
	pl->section = pl->section_end = pl->last_line_end = pl->key = pl->key_end = -1;
	while (p < end) {
		const char *eol = memchr(p, '\n', end - p), *next = eol ? eol + 1 : end, *s = p, *eq;
		size_t n = (eol ? eol : end) - p;

		trim(&s, &n);
		if (n > 0 && s[0] == '[') {
			const char *close = memchr(s, ']', n);
			const char *name = s + 1;
			size_t name_len = (close ? close : s + n) - name;

			if (inside) {
				pl->section_end = p - text;
				return;
			}
			trim(&name, &name_len);
			if (pl->section < 0 && same_name(name, name_len, section)) {
				inside = 1;
				pl->section = p - text;
				pl->last_line_end = next - text;
			}
		} else if (inside && n > 0) {
			pl->last_line_end = next - text;
			eq = memchr(s, '=', n);
			if (key && eq && pl->key < 0) {
				const char *k = s, *v = eq + 1;
				size_t kn = eq - s, vn = s + n - v;

				trim(&k, &kn);
				trim(&v, &vn);
				if (same_name(k, kn, key)) {
					pl->key = p - text;
					pl->key_end = next - text;
					pl->name = k;
					pl->name_len = kn;
					pl->value = v;
					pl->value_len = vn;
				}
			}
		}
		p = next;
	}
	if (inside)
		pl->section_end = len;
}

unsigned int GetPrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpDefault,
				     char *lpReturnedString, unsigned int nSize, const char *lpFileName)
{
	const char *value = lpDefault ? lpDefault : "";
	size_t n = strlen(value), len;
	char *path, *text = NULL;
	enum encoding enc;
	struct place pl;

	if (!lpReturnedString || nSize == 0)
		return 0;
	while (n > 0 && value[n - 1] == ' ')
		n--;
	pthread_mutex_lock(&profile_lock);
	path = lpFileName ? host_path(lpFileName) : NULL;
	if (path && lpAppName && lpKeyName && (text = load(path, &len, &enc)) != NULL) {
		find(text, len, lpAppName, lpKeyName, &pl);
		if (pl.key >= 0) {
			value = pl.value;
			n = pl.value_len;
			if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
				value++;
				n -= 2;
			}
		}
	}
	if (n > nSize - 1) {
		n = nSize - 1;
		while (n > 0 && ((unsigned char)value[n] & 0xC0) == 0x80)
			n--;	/* do not split a UTF-8 character */
	}
	memcpy(lpReturnedString, value, n);
	lpReturnedString[n] = '\0';
	free(text);
	free(path);
	pthread_mutex_unlock(&profile_lock);
	return n;
}

unsigned int WritePrivateProfileString(const char *lpAppName, const char *lpKeyName, const char *lpString,
				       const char *lpFileName)
{
	char *path, *text, *out = NULL;
	const char *eol = "\r\n", *lf;
	size_t len = 0, at = 0, cut = 0;
	enum encoding enc = ENC_UTF8;
	struct place pl;
	int ok = 0;

	if (!lpAppName || !lpFileName)
		return 0;
	pthread_mutex_lock(&profile_lock);
	if (!(path = host_path(lpFileName)))
		goto done;
	text = load(path, &len, &enc);
	if (!text) {
		if (errno != ENOENT || !(text = strdup("")))
			goto done;
		len = 0;
	}
	lf = memchr(text, '\n', len);
	if (lf && (lf == text || lf[-1] != '\r'))
		eol = "\n";
	find(text, len, lpAppName, lpKeyName, &pl);

	/* The text between at and at + cut is replaced by a new line (or by nothing). */
	if (!lpKeyName) {
		if (pl.section >= 0) {
			at = pl.section;
			cut = pl.section_end - pl.section;
		}
	} else if (pl.key >= 0) {
		at = pl.key;
		cut = pl.key_end - pl.key;
	} else {
		at = pl.section >= 0 ? (size_t)pl.last_line_end : len;
	}
	if (!lpKeyName || !lpString) {
		if (cut == 0 || (lpKeyName && pl.key < 0)) {
			ok = 1;		/* nothing to delete */
			goto done_text;
		}
		out = malloc(len + 1);
		if (out) {
			memcpy(out, text, at);
			memcpy(out + at, text + at + cut, len - at - cut);
			ok = save(path, out, len - cut, enc);
		}
	} else {
		const char *name = pl.key >= 0 ? pl.name : lpKeyName;
		size_t name_len = pl.key >= 0 ? pl.name_len : strlen(lpKeyName);
		int need_eol = at > 0 && text[at - 1] != '\n';
		size_t size = len + strlen(lpAppName) + name_len + strlen(lpString) + 16;
		int n = 0;

		out = malloc(size);
		if (out) {
			memcpy(out, text, at);
			if (need_eol)
				n += sprintf(out + at + n, "%s", eol);
			if (pl.section < 0)
				n += sprintf(out + at + n, "[%s]%s", lpAppName, eol);
			n += sprintf(out + at + n, "%.*s=%s%s", (int)name_len, name, lpString, eol);
			memcpy(out + at + n, text + at + cut, len - at - cut);
			ok = save(path, out, len - cut + n, enc);
		}
	}
done_text:
	free(out);
	free(text);
done:
	free(path);
	pthread_mutex_unlock(&profile_lock);
	return ok;
}

/* The wide entry points, which CIni imports (CharSet.Unicode): Mono passes UTF-16LE strings and
 * nSize counts UTF-16 units. They convert to UTF-8 and call the functions above. */
static char *from_utf16(const unsigned short *s)
{
	size_t n = 0, len;

	if (!s)
		return NULL;
	while (s[n])
		n++;
	return convert("UTF-8", "UTF-16LE", (const char *)s, n * 2, &len);
}

unsigned int GetPrivateProfileStringW(const unsigned short *lpAppName, const unsigned short *lpKeyName,
				      const unsigned short *lpDefault, unsigned short *lpReturnedString,
				      unsigned int nSize, const unsigned short *lpFileName)
{
	char *app = from_utf16(lpAppName), *key = from_utf16(lpKeyName), *def = from_utf16(lpDefault);
	char *file = from_utf16(lpFileName), *buf, *wide = NULL;
	size_t len = 0, n;

	if (!lpReturnedString || nSize == 0)
		n = 0;
	else {
		if ((buf = malloc(nSize * 3 + 1)) != NULL) {
			GetPrivateProfileString(app, key, def, buf, nSize * 3 + 1, file);
			wide = convert("UTF-16LE", "UTF-8", buf, strlen(buf), &len);
			free(buf);
		}
		n = wide ? len / 2 : 0;
		if (n > nSize - 1)
			n = nSize - 1;
		if (n)
			memcpy(lpReturnedString, wide, n * 2);
		lpReturnedString[n] = 0;
	}
	free(wide);
	free(app);
	free(key);
	free(def);
	free(file);
	return n;
}

unsigned int WritePrivateProfileStringW(const unsigned short *lpAppName, const unsigned short *lpKeyName,
					const unsigned short *lpString, const unsigned short *lpFileName)
{
	char *app = from_utf16(lpAppName), *key = from_utf16(lpKeyName), *value = from_utf16(lpString);
	char *file = from_utf16(lpFileName);
	/* A string that does not convert fails the write rather than deleting its key or section. */
	unsigned int ok = (!lpKeyName || key) && (!lpString || value) ? WritePrivateProfileString(app, key, value, file) : 0;

	free(app);
	free(key);
	free(value);
	free(file);
	return ok;
}
