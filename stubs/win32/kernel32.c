/* Stand-in for the kernel32.dll functions the launcher calls (Disk.Native, UserData.Native),
 * for running under Mono on Linux; not Windows code. Mapped by <dllmap> in the launcher's
 * .exe.config. Each call does the real work with POSIX calls (rename, link, lstat, fstat,
 * unlink). On failure errno is set to the Windows error code, since Mono hands errno back as
 * the last Win32 error. Strings arrive as UTF-16; BOOL results are 1 or 0. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

enum { NOT_FOUND = 2, PATH_NOT_FOUND = 3, ACCESS_DENIED = 5, INVALID_HANDLE = 6, GEN_FAILURE = 31,
       NOT_SAME_DEVICE = 17, SHARING_VIOLATION = 32, INVALID_PARAMETER = 87, DIR_NOT_EMPTY = 145,
       FILENAME_TOO_LONG = 206, ALREADY_EXISTS = 183 };

static int32_t fail(int code) { errno = code; return 0; }

/* The Windows code for the errno a POSIX call left. */
static int32_t fail_posix(void)
{
    switch (errno) {
    case ENOENT: return fail(NOT_FOUND);
    case ENOTDIR: return fail(PATH_NOT_FOUND);
    case EACCES: case EPERM: case EROFS: case EISDIR: return fail(ACCESS_DENIED);
    case EXDEV: return fail(NOT_SAME_DEVICE);
    case EBUSY: case ETXTBSY: return fail(SHARING_VIOLATION);
    case EEXIST: return fail(ALREADY_EXISTS);
    case ENOTEMPTY: return fail(DIR_NOT_EMPTY);
    case ENAMETOOLONG: return fail(FILENAME_TOO_LONG);
    case EINVAL: return fail(INVALID_PARAMETER);
    default: return fail(GEN_FAILURE);
    }
}

/* Frees the strings and keeps errno as the failed call left it. */
static int32_t done(int32_t ok, char *a, char *b)
{
    int e = errno;
    free(a); free(b);
    errno = e;
    return ok;
}

/* UTF-16 to a malloc'd UTF-8 string. */
static char *utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(4 * n + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 0x3F); *o++ = 0x80 | (c >> 6 & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

/* MOVEFILE_REPLACE_EXISTING (1): without it an existing target is refused.
 * MOVEFILE_WRITE_THROUGH (8): the folder that now holds the name is synced. */
int32_t MoveFileExW(const uint16_t *existing, const uint16_t *newName, uint32_t flags)
{
    char *from = utf8(existing), *to = utf8(newName);
    struct stat st;
    int32_t ok;
    if (!(flags & 1) && lstat(to, &st) == 0) ok = fail(ALREADY_EXISTS);
    else if (rename(from, to) != 0) ok = fail_posix();
    else {
        ok = 1;
        if (flags & 8) {
            char *copy = strdup(to);
            int dir = open(dirname(copy), O_RDONLY | O_DIRECTORY);
            if (dir >= 0) { fsync(dir); close(dir); }
            free(copy);
        }
    }
    return done(ok, from, to);
}

/* The new name comes first, the existing file second. */
int32_t CreateHardLinkW(const uint16_t *newName, const uint16_t *existing, void *securityAttributes)
{
    char *to = utf8(newName), *from = utf8(existing);
    return done(link(from, to) == 0 ? 1 : fail_posix(), to, from);
}

/* Handles from CreateFileW only name a path for SetFileInformationByHandle (the launcher opens
 * files this way only to delete them). They are tokens, not descriptors, because Mono closes a
 * released SafeFileHandle as one of its own: a real descriptor would leak or close another file.
 * A ring of slots, reused in turn. */
#define SLOTS 1024
#define TOKEN_BASE 0x40000000
static char *slots[SLOTS];
static uint32_t next_slot;

intptr_t CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *securityAttributes,
                     uint32_t creation, uint32_t flags, void *templateFile)
{
    char *path = utf8(name);
    struct stat st;
    if (lstat(path, &st) != 0) { done(fail_posix(), path, NULL); return -1; }
    uint32_t slot = __atomic_fetch_add(&next_slot, 1, __ATOMIC_SEQ_CST) % SLOTS;
    free(__atomic_exchange_n(&slots[slot], path, __ATOMIC_SEQ_CST));
    return TOKEN_BASE + slot;
}

/* Only FileDispositionInfoEx (21) with the delete flag: unlink removes this one name at once
 * even while it is open, whatever its read-only bit, and a symbolic link without its target. */
int32_t SetFileInformationByHandle(intptr_t handle, int32_t infoClass, uint32_t *info, uint32_t size)
{
    if (handle < TOKEN_BASE || handle >= TOKEN_BASE + SLOTS) return fail(INVALID_HANDLE);
    char *path = __atomic_exchange_n(&slots[handle - TOKEN_BASE], NULL, __ATOMIC_SEQ_CST);
    if (!path) return fail(INVALID_HANDLE);
    return done(infoClass != 21 || !(*info & 1) ? fail(INVALID_PARAMETER)
                : unlink(path) == 0 ? 1 : fail_posix(), path, NULL);
}

/* BY_HANDLE_FILE_INFORMATION: 13 DWORDs. */
typedef struct {
    uint32_t attributes, creationLow, creationHigh, accessLow, accessHigh, writeLow, writeHigh;
    uint32_t volumeSerial, sizeHigh, sizeLow, links, indexHigh, indexLow;
} FileInformation;

/* Seconds since 1970 as a FILETIME: 100 ns units since 1601. */
static void filetime(struct timespec t, uint32_t *low, uint32_t *high)
{
    uint64_t v = (uint64_t)t.tv_sec * 10000000u + t.tv_nsec / 100 + 116444736000000000ull;
    *low = (uint32_t)v; *high = (uint32_t)(v >> 32);
}

/* Under Mono a FileStream's handle is its file descriptor. */
int32_t GetFileInformationByHandle(intptr_t handle, FileInformation *out)
{
    struct stat st;
    if (fstat((int)handle, &st) != 0) return fail(INVALID_HANDLE);
    uint32_t attributes = (S_ISDIR(st.st_mode) ? 0x10 : 0) | (st.st_mode & 0222 ? 0 : 1);
    out->attributes = attributes ? attributes : 0x80;
    filetime(st.st_ctim, &out->creationLow, &out->creationHigh);
    filetime(st.st_atim, &out->accessLow, &out->accessHigh);
    filetime(st.st_mtim, &out->writeLow, &out->writeHigh);
    out->volumeSerial = (uint32_t)st.st_dev;
    out->sizeHigh = (uint32_t)((uint64_t)st.st_size >> 32);
    out->sizeLow = (uint32_t)st.st_size;
    out->links = (uint32_t)st.st_nlink;
    out->indexHigh = (uint32_t)((uint64_t)st.st_ino >> 32);
    out->indexLow = (uint32_t)st.st_ino;
    return 1;
}

/* Answers 0, no process: Mono wraps any other value in a SafeProcessHandle that it crashes
 * on when released. So no process is ever seen as running here. */
intptr_t OpenProcess(uint32_t access, int32_t inheritHandle, int32_t processId)
{
    errno = INVALID_PARAMETER;
    return 0;
}

/* No handle from OpenProcess is valid, so there is never a process to name. */
int32_t QueryFullProcessImageNameW(intptr_t process, uint32_t flags, uint16_t *name, uint32_t *size)
{
    return fail(INVALID_HANDLE);
}
