/*
 * Stand-in for the LHA archiver DLL unlha32.dll used by CUNLHA.cs
 * (UnlhaGetVersion, UnlhaGetRunning, UnlhaCheckArchive, Unlha,
 * UnlhaSetCursorMode), so that PrinterCalibration runs under Mono on Linux;
 * it is not the original.  The archives are made by Debian's jlha (package
 * jlha-utils) and unpacked by lhasa (package lhasa), which restores the
 * files' times and checks their CRCs; both run as child processes.
 *
 * Unlha understands the two command lines CUNLHA builds:
 *   a -d1 -n1 -gm ARCHIVE DIR\         pack everything under DIR, folders
 *                                      included, with names relative to DIR
 *   x -y -n1 -c1 -gm ARCHIVE DIR\ *    unpack everything into DIR, creating
 *                                      it if missing and overwriting files
 * Names holding blanks come in double quotes, and '\' is read as '/'.  The
 * switches only say so (-d1: folders too; -y, -c1: overwrite without asking;
 * -n1, -gm: show no progress or messages), so jlha always gets "aq" and
 * lhasa "xqf"; other switches or forms are refused.  Mono passes the strings
 * as UTF-8 char *.  Unlha returns when the archiver has finished: 0 on
 * success, else non-zero (values of this stand-in's own).  jlha exits with 0
 * even when it fails, so a run also fails when the archiver writes to
 * stderr, and a packed archive must then exist and start with an LHA header.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

#define JLHA "/usr/bin/jlha"
#define LHASA "/usr/bin/lhasa"
#define MAX_ARGS 16

enum { ERR_COMMAND = 0x8001, ERR_NOT_ARCHIVE, ERR_FOLDER, ERR_RUN };

/* The Linux name of a Windows-style file name: '\' becomes '/', a relative name is made absolute. */
static int host_path(const char *name, char *path)
{
	size_t at = 0;

	if (name[0] != '\\' && name[0] != '/') {
		if (!getcwd(path, PATH_MAX - 1))
			return 0;
		at = strlen(path);
		path[at++] = '/';
	}
	if (at + strlen(name) >= PATH_MAX)
		return 0;
	strcpy(path + at, name);
	for (; path[at]; at++)
		if (path[at] == '\\')
			path[at] = '/';
	return 1;
}

/* Whether the file starts with an LHA header of level 0, 1 or 2 ("-lh?-" or "-lz?-" at byte 2). */
static int is_archive(const char *path)
{
	unsigned char h[21];
	int fd = open(path, O_RDONLY), ok;

	if (fd < 0)
		return 0;
	ok = read(fd, h, sizeof h) == sizeof h && h[2] == '-' && h[3] == 'l' &&
	     (h[4] == 'h' || h[4] == 'z') && h[6] == '-' && h[20] <= 2;
	close(fd);
	return ok;
}

/* Makes the folder and any missing parents. */
static int make_folder(char *path)
{
	char *p;

	for (p = path + 1; ; p++) {
		if (*p == '/' || *p == '\0') {
			char c = *p;

			*p = '\0';
			if (mkdir(path, 0777) != 0 && errno != EEXIST) {
				*p = c;
				return 0;
			}
			*p = c;
			if (c == '\0')
				return 1;
		}
	}
}

/* Runs prog with argv in the folder dir; 0 when it exits with 0 and writes nothing to stderr. */
static int run(const char *prog, const char *dir, char *const argv[])
{
	int err[2], status;
	size_t said = 0;
	char buf[512];
	ssize_t n;
	pid_t pid;

	if (pipe2(err, O_CLOEXEC) != 0)
		return ERR_RUN;
	pid = fork();
	if (pid == 0) {
		int null = open("/dev/null", O_RDWR);
		sigset_t none;

		sigemptyset(&none);
		sigprocmask(SIG_SETMASK, &none, NULL);
		if (null >= 0 && chdir(dir) == 0 && dup2(null, 0) == 0 && dup2(null, 1) == 1 && dup2(err[1], 2) == 2)
			execv(prog, argv);
		_exit(127);
	}
	close(err[1]);
	if (pid < 0) {
		close(err[0]);
		return ERR_RUN;
	}
	/* the archiver's messages are passed on to stderr */
	while ((n = read(err[0], buf, sizeof buf)) != 0) {
		if (n < 0) {
			if (errno == EINTR)
				continue;
			break;
		}
		said += n;
		fwrite(buf, 1, n, stderr);
	}
	close(err[0]);
	while (waitpid(pid, &status, 0) < 0)
		if (errno != EINTR)
			return ERR_RUN;
	return WIFEXITED(status) && WEXITSTATUS(status) == 0 && said == 0 ? 0 : ERR_RUN;
}

/* Packs everything in dir into archive. */
static int pack(const char *archive, const char *dir)
{
	struct dirent **names;
	int n, i, argc = 0, ret;
	char **argv;

	n = scandir(dir, &names, NULL, alphasort);
	if (n < 0)
		return ERR_FOLDER;
	argv = malloc((n + 4) * sizeof *argv);
	if (argv) {
		argv[argc++] = "jlha";
		argv[argc++] = "aq";
		argv[argc++] = (char *)archive;
		for (i = 0; i < n; i++)
			if (strcmp(names[i]->d_name, ".") != 0 && strcmp(names[i]->d_name, "..") != 0)
				argv[argc++] = names[i]->d_name;
		argv[argc] = NULL;
	}
	if (!argv)
		ret = ERR_RUN;
	else if (argc == 3)
		ret = ERR_FOLDER;	/* nothing to pack */
	else if ((ret = run(JLHA, dir, argv)) == 0 && !is_archive(archive))
		ret = ERR_RUN;
	free(argv);
	for (i = 0; i < n; i++)
		free(names[i]);
	free(names);
	return ret;
}

unsigned short UnlhaGetVersion(void)
{
	return 100;	/* 1.00 */
}

/* Unlha returns only when the archiver has finished, so no call is ever running. */
int UnlhaGetRunning(void)
{
	return 0;
}

/* There is no cursor to set. */
int UnlhaSetCursorMode(int cursorMode)
{
	(void)cursorMode;
	return 1;
}

/* Whether the file is an LHA archive; only its first header is looked at, whatever the mode. */
int UnlhaCheckArchive(const char *szFileName, int iMode)
{
	char path[PATH_MAX];

	(void)iMode;
	return szFileName && host_path(szFileName, path) && is_archive(path);
}

int Unlha(int hwnd, const char *szCmdLine, char *szOutput, int dwSize)
{
	static const char *const switches[] = { "-d1", "-n1", "-gm", "-y", "-c1" };
	char line[3 * PATH_MAX], *args[MAX_ARGS], *p = line;
	char archive[PATH_MAX], dir[PATH_MAX];
	char *xargv[] = { "lhasa", "xqf", archive, NULL };
	int argc = 0, names = 0, i, j, len;

	(void)hwnd;
	if (szOutput && dwSize > 0)
		szOutput[0] = '\0';
	if (!szCmdLine || strlen(szCmdLine) >= sizeof line)
		return ERR_COMMAND;
	strcpy(line, szCmdLine);

	/* split at blanks, keeping what is in double quotes together */
	for (;;) {
		char *out;

		while (*p == ' ')
			p++;
		if (*p == '\0')
			break;
		if (argc == MAX_ARGS)
			return ERR_COMMAND;
		args[argc++] = out = p;
		for (; *p && *p != ' '; p++) {
			if (*p == '"') {
				while (*++p && *p != '"')
					*out++ = *p;
				if (!*p)
					break;
			} else {
				*out++ = *p;
			}
		}
		if (*p)
			p++;
		*out = '\0';
	}

	/* the command, known switches, then the archive, the folder and for x the name "*" */
	if (argc < 1 || (strcmp(args[0], "a") != 0 && strcmp(args[0], "x") != 0))
		return ERR_COMMAND;
	for (i = 1; i < argc; i++) {
		if (args[i][0] == '-') {
			for (j = 0; j < (int)(sizeof switches / sizeof switches[0]); j++)
				if (strcmp(args[i], switches[j]) == 0)
					break;
			if (j == (int)(sizeof switches / sizeof switches[0]))
				return ERR_COMMAND;
		} else {
			args[++names] = args[i];
		}
	}
	if (names < 2 || names > (args[0][0] == 'x' ? 3 : 2) || (names == 3 && strcmp(args[3], "*") != 0))
		return ERR_COMMAND;
	len = strlen(args[2]);
	if (len == 0 || (args[2][len - 1] != '\\' && args[2][len - 1] != '/'))
		return ERR_COMMAND;
	if (!host_path(args[1], archive) || !host_path(args[2], dir))
		return ERR_COMMAND;

	if (args[0][0] == 'a')
		return pack(archive, dir);
	if (!is_archive(archive))
		return ERR_NOT_ARCHIVE;
	if (!make_folder(dir))
		return ERR_FOLDER;
	return run(LHASA, dir, xargv);
}
