/*
 * Stand-in for 7-zip32.dll, the Common Archiver API library that WebBkAccess's Common loads
 * with LoadLibrary (Compress, Decompress, GetZipStoreList). It has the five calls Common makes
 * and hands the work on to Debian's 7z:
 *   SevenZip             runs the command line it is given through 7z ('\' taken as '/').
 *   SevenZipOpenArchive  lists the archive with "7z l -slt".
 *   SevenZipFindFirst/SevenZipFindNext  give the listed entries as INDIVIDUALINFOA.
 *   SevenZipCloseArchive frees the listing.
 * Strings are UTF-8, as Mono passes ANSI strings on Linux.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <fnmatch.h>
#include <spawn.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <errno.h>
#include <sys/wait.h>

extern char **environ;

/* INDIVIDUALINFOA as Common declares it (sequential, natural alignment). */
typedef struct {
    uint32_t dwOriginalSize;
    uint32_t dwCompressedSize;
    uint32_t dwCRC;
    uint32_t uFlag;
    uint32_t uOSType;
    uint16_t wRatio;
    uint16_t wDate;
    uint16_t wTime;
    char szFileName[512 + 4];
    char szAttribute[8];
    char szMode[8];
} INDIVIDUALINFOA;

_Static_assert(offsetof(INDIVIDUALINFOA, szFileName) == 26 && sizeof(INDIVIDUALINFOA) == 560,
               "INDIVIDUALINFOA layout");

typedef struct {
    INDIVIDUALINFOA *entries;
    size_t count;
    size_t next;
    char *wildcard;
} ARCHIVE;

static void to_slash(char *s)
{
    for (; *s; s++)
        if (*s == '\\')
            *s = '/';
}

/* Runs 7z with args (argv[0] is set here), gathering stdout and stderr into *out.
 * Returns 7z's exit code, or -1 when it could not be run. */
static int run_7z(char **argv, char **out)
{
    posix_spawn_file_actions_t actions;
    int fds[2], status = -1;
    size_t len = 0, cap = 4096;
    ssize_t n;
    pid_t pid;

    *out = malloc(cap);
    if (*out == NULL)
        return -1;
    **out = '\0';
    if (pipe2(fds, O_CLOEXEC) != 0)
        return -1;
    argv[0] = "7z";
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_adddup2(&actions, fds[1], 1);
    posix_spawn_file_actions_adddup2(&actions, fds[1], 2);
    if (posix_spawnp(&pid, "7z", &actions, NULL, argv, environ) != 0)
        pid = -1;
    posix_spawn_file_actions_destroy(&actions);
    close(fds[1]);
    for (;;) {
        if (len + 1 >= cap) {
            char *bigger = realloc(*out, cap *= 2);
            if (bigger == NULL)
                break;
            *out = bigger;
        }
        n = read(fds[0], *out + len, cap - len - 1);
        if (n < 0 && errno == EINTR)
            continue;
        if (n <= 0)
            break;
        len += n;
    }
    (*out)[len] = '\0';
    close(fds[0]);
    if (pid == -1) {
        snprintf(*out, cap, "7z could not be started\n");
        return -1;
    }
    while (waitpid(pid, &status, 0) < 0 && errno == EINTR)
        ;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

/* Command: a command line as 7-zip32 takes it, split the way 7-Zip does (blanks part the
 * arguments, '"' turns quoting on and off). "-hide" (no progress window) has no meaning for 7z
 * and is dropped. 7z's output goes to szOutput; returns 0 on success, else 7z's exit code. */
int SevenZip(void *hWnd, const char *szCmdLine, char *szOutput, int dwSize)
{
    size_t len = strlen(szCmdLine);
    char *buf = malloc(len + 1), **argv = calloc(len / 2 + 3, sizeof(char *)), *output = NULL;
    char *w = buf, *arg;
    const char *r = szCmdLine;
    int argc = 1, quoted = 0, result;

    if (buf == NULL || argv == NULL) {
        free(buf);
        free(argv);
        return -1;
    }
    while (*r) {
        while (*r == ' ' || *r == '\t')
            r++;
        if (!*r)
            break;
        arg = w;
        for (; *r && (quoted || (*r != ' ' && *r != '\t')); r++) {
            if (*r == '"')
                quoted = !quoted;
            else
                *w++ = *r;
        }
        *w++ = '\0';
        to_slash(arg);
        if (strcasecmp(arg, "-hide") != 0)
            argv[argc++] = arg;
    }
    argv[argc] = NULL;
    result = run_7z(argv, &output);
    if (szOutput != NULL && dwSize > 0)
        snprintf(szOutput, dwSize, "%s", output != NULL ? output : "");
    free(output);
    free(argv);
    free(buf);
    return result;
}

/* Copies up to the first blank, within size. */
static void copy_word(char *dst, size_t size, const char *src)
{
    size_t n = strcspn(src, " ");

    if (n >= size)
        n = size - 1;
    memcpy(dst, src, n);
    dst[n] = '\0';
}

/* Reads the entries of "7z l -slt" output (after the "----------" line): one "Key = Value"
 * block an entry, starting at "Path". Only what Common reads is kept: the name (with '\', a
 * folder's ending in '\') and the method in szMode. */
static void parse_listing(ARCHIVE *a, char *text)
{
    char *line = strstr(text, "\n----------\n"), *next, *value;
    INDIVIDUALINFOA *e = NULL;
    size_t cap = 0;

    for (line = line ? line + 12 : NULL; line && *line; line = next) {
        next = strchr(line, '\n');
        if (next)
            *next++ = '\0';
        value = strstr(line, " = ");
        if (value == NULL)
            continue;
        *value = '\0';
        value += 3;
        if (strcmp(line, "Path") == 0) {
            if (a->count == cap) {
                INDIVIDUALINFOA *bigger = realloc(a->entries, (cap = cap ? cap * 2 : 64) * sizeof *bigger);
                if (bigger == NULL)
                    return;
                a->entries = bigger;
            }
            e = &a->entries[a->count++];
            memset(e, 0, sizeof *e);
            snprintf(e->szFileName, sizeof e->szFileName - 1, "%s", value);
            for (value = e->szFileName; *value; value++)
                if (*value == '/')
                    *value = '\\';
        } else if (e == NULL) {
            continue;
        } else if (strcmp(line, "Folder") == 0 && strcmp(value, "+") == 0) {
            strcat(e->szFileName, "\\");
        } else if (strcmp(line, "Method") == 0) {
            copy_word(e->szMode, sizeof e->szMode, value);
        }
    }
}

/* Returns the archive's handle, or NULL when 7z cannot list it. uMode is not used. */
void *SevenZipOpenArchive(void *hWnd, const char *szFileName, unsigned int uMode)
{
    char *path = strdup(szFileName), *argv[] = { NULL, "l", "-slt", "--", path, NULL }, *output = NULL;
    ARCHIVE *a = calloc(1, sizeof *a);

    if (path == NULL || a == NULL) {
        free(path);
        free(a);
        return NULL;
    }
    to_slash(path);
    if (run_7z(argv, &output) == 0) {
        parse_listing(a, output);
    } else {
        free(a);
        a = NULL;
    }
    free(output);
    free(path);
    return a;
}

/* Gives the next entry whose name matches the wildcard: 0, or -1 at the end. */
int SevenZipFindNext(void *hArc, INDIVIDUALINFOA *lpSubInfo)
{
    ARCHIVE *a = hArc;

    memset(lpSubInfo, 0, sizeof *lpSubInfo);
    if (a == NULL || a->wildcard == NULL)
        return -1;
    while (a->next < a->count) {
        INDIVIDUALINFOA *e = &a->entries[a->next++];
        if (fnmatch(a->wildcard, e->szFileName, FNM_NOESCAPE) == 0) {
            *lpSubInfo = *e;
            return 0;
        }
    }
    return -1;
}

/* Starts over at the first entry, keeping szWildName for SevenZipFindNext. */
int SevenZipFindFirst(void *hArc, const char *szWildName, INDIVIDUALINFOA *lpSubInfo)
{
    ARCHIVE *a = hArc;

    if (a != NULL) {
        free(a->wildcard);
        a->wildcard = strdup(szWildName);
        a->next = 0;
    }
    return SevenZipFindNext(hArc, lpSubInfo);
}

int SevenZipCloseArchive(void *hArc)
{
    ARCHIVE *a = hArc;

    if (a == NULL)
        return -1;
    free(a->wildcard);
    free(a->entries);
    free(a);
    return 0;
}
