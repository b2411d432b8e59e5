/*
 * Stand-in for the Windows shlwapi.dll PathMatchSpec used by
 * frmM5586_History.cs, so that PrinterCalibration runs under Mono on Linux;
 * it is not the original.
 *
 * Mono passes both strings as UTF-8 char *.  As on Windows, the spec may
 * hold several patterns separated by ';' (blanks before each are skipped),
 * '*' and '?' are the only wildcards, '*' also matches '\' and '/', and
 * case is ignored.  Returns non-zero (TRUE) when any pattern matches.
 */
#define _GNU_SOURCE
#include <fnmatch.h>
#include <stdlib.h>
#include <string.h>

int PathMatchSpec(const char *pszFile, const char *pszSpec)
{
	const char *p, *end;
	char *pattern, *q;
	int match = 0;

	if (!pszFile || !pszSpec)
		return 0;
	/* every character may need an escape in front of it */
	pattern = malloc(2 * strlen(pszSpec) + 1);
	if (!pattern)
		return 0;
	for (p = pszSpec; !match; p = end + 1) {
		while (*p == ' ')
			p++;
		end = strchr(p, ';');
		if (!end)
			end = p + strlen(p);
		q = pattern;
		for (; p < end; p++) {
			/* '[' and '\' have no special meaning in Windows patterns */
			if (*p == '[' || *p == ']' || *p == '\\')
				*q++ = '\\';
			*q++ = *p;
		}
		*q = '\0';
		match = q > pattern && fnmatch(pattern, pszFile, FNM_CASEFOLD) == 0;
		if (*end == '\0')
			break;
	}
	free(pattern);
	return match;
}
