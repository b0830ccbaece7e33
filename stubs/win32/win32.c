/*
 * Stand-in for the few Windows API functions that ToolsHelper's Win32API declares:
 * kernel32's GetPrivateProfileString/WritePrivateProfileString, working for real on
 * INI files (ConfigReg.ini and the per-device trial counters), netapi32's NetUserEnum
 * and NetApiBufferFree (the accounts of /etc/passwd with a login shell), and advapi32's
 * GetUserName (the effective user). Section and key names compare without regard to
 * case, as on Windows. kernel32's LoadLibrary/GetProcAddress/FreeLibrary load the stand-in that
 * serves a Windows DLL name (the names the assemblies' dllmaps use), from this library's folder,
 * and hand out small handles, since the program keeps them in 32-bit ints. setupapi's device
 * enumeration answers with the devices this machine has as Windows devices: none.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pwd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define MAX_LINES 4096

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t') s++;
    end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) *--end = 0;
    return s;
}

/* Opens a Windows path: backslashes become slashes. */
static FILE *open_file(const char *file, const char *mode)
{
    char path[4096], *p;
    strncpy(path, file, sizeof path - 1);
    path[sizeof path - 1] = 0;
    for (p = path; *p; p++) if (*p == '\\') *p = '/';
    return fopen(path, mode);
}

/* Reads the file into an array of lines; returns the count, or -1 when it cannot be read. */
static int read_lines(const char *file, char **lines)
{
    FILE *f = open_file(file, "r");
    char buf[8192];
    int n = 0;
    if (!f) return -1;
    while (n < MAX_LINES && fgets(buf, sizeof buf, f)) lines[n++] = strdup(buf);
    fclose(f);
    return n;
}

static int is_section(const char *line, const char *section)
{
    char tmp[8192];
    char *t, *close;
    strncpy(tmp, line, sizeof tmp - 1);
    tmp[sizeof tmp - 1] = 0;
    t = trim(tmp);
    if (*t != '[') return 0;
    close = strchr(t, ']');
    if (!close) return 0;
    *close = 0;
    return section == NULL || strcasecmp(trim(t + 1), section) == 0;
}

/* Returns the value part of "key=value" when the line holds that key, else NULL. */
static char *key_value(const char *line, const char *key, char *tmp, size_t size)
{
    char *eq;
    strncpy(tmp, line, size - 1);
    tmp[size - 1] = 0;
    eq = strchr(tmp, '=');
    if (!eq || *trim(tmp) == ';') return NULL;
    *eq = 0;
    if (strcasecmp(trim(tmp), key) != 0) return NULL;
    return trim(eq + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char *lines[MAX_LINES];
    char tmp[8192];
    const char *value = def ? def : "";
    int n = read_lines(file, lines), i, in = 0, len;
    for (i = 0; i < n; i++) {
        char *v;
        if (is_section(lines[i], NULL)) { in = is_section(lines[i], section); continue; }
        if (in && key && (v = key_value(lines[i], key, tmp, sizeof tmp))) { value = v; break; }
    }
    if (size <= 0) len = 0;
    else {
        len = (int)strlen(value);
        if (len > size - 1) len = size - 1;
        memcpy(ret, value, len);
        ret[len] = 0;
    }
    for (i = 0; i < n; i++) free(lines[i]);
    return len;
}

/* Sets a key (or deletes it when value is NULL, or the whole section when key is NULL). */
int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    char *lines[MAX_LINES];
    char tmp[8192];
    int n = read_lines(file, lines), i, in = 0, found = 0, sec = -1, last = -1;
    FILE *f;
    if (n < 0) n = 0;
    for (i = 0; i < n; i++) {
        if (is_section(lines[i], NULL)) {
            in = is_section(lines[i], section);
            if (in) sec = last = i;
            continue;
        }
        if (!in) continue;
        if (key == NULL) { free(lines[i]); lines[i] = NULL; continue; }
        if (*trim(strcpy(tmp, lines[i]))) last = i;
        if (!found && key_value(lines[i], key, tmp, sizeof tmp)) {
            free(lines[i]);
            lines[i] = NULL;
            found = 1;
            if (value) {
                lines[i] = malloc(strlen(key) + strlen(value) + 3);
                sprintf(lines[i], "%s=%s\n", key, value);
            }
        }
    }
    if (key == NULL && sec >= 0) { free(lines[sec]); lines[sec] = NULL; }
    f = open_file(file, "w");
    if (!f) { for (i = 0; i < n; i++) free(lines[i]); return 0; }
    for (i = 0; i < n; i++) {
        if (lines[i]) {
            fputs(lines[i], f);
            if (lines[i][strlen(lines[i]) - 1] != '\n') fputc('\n', f);
        }
        if (i == last && !found && key && value) fprintf(f, "%s=%s\n", key, value);
        free(lines[i]);
    }
    if (sec < 0 && key && value) fprintf(f, "[%s]\n%s=%s\n", section, key, value);
    fclose(f);
    return 1;
}

/* USER_INFO_0 is one pointer to a UTF-16 name; the names follow the array in the same block. */
int NetUserEnum(const char *server, int level, int filter, void **bufptr, int prefmaxlen,
                int *entriesread, int *totalentries, int *resume)
{
    char names[64][64];
    struct passwd *pw;
    int n = 0, i, j, total = 0;
    char *block;
    setpwent();
    while (n < 64 && (pw = getpwent()))
        if ((pw->pw_uid == 0 || (pw->pw_uid >= 1000 && pw->pw_uid < 65534)) && !strstr(pw->pw_shell, "nologin")) {
            strncpy(names[n], pw->pw_name, 63);
            names[n][63] = 0;
            total += (int)(strlen(names[n]) + 1) * 2;
            n++;
        }
    endpwent();
    block = calloc(1, n * sizeof(void *) + total);
    {
        unsigned short *w = (unsigned short *)(block + n * sizeof(void *));
        for (i = 0; i < n; i++) {
            ((void **)block)[i] = w;
            for (j = 0; names[i][j]; j++) *w++ = (unsigned char)names[i][j];
            *w++ = 0;
        }
    }
    *bufptr = block;
    *entriesread = *totalentries = n;
    if (resume) *resume = 0;
    return 0;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}

int GetUserName(char *buffer, int *size)
{
    struct passwd *pw = getpwuid(geteuid());
    int len = pw ? (int)strlen(pw->pw_name) : 0;
    if (!pw || len + 1 > *size) return 0;
    memcpy(buffer, pw->pw_name, len + 1);
    *size = len + 1;
    return 1;
}

/* Windows DLL names and the stand-ins that serve them, as in the assemblies' dllmaps. */
static const char *dll_map[][2] = {
    { "AirTrafficHost.dll", "libairtraffic_standin.so" },
    { "CoreFoundation.dll", "libairtraffic_standin.so" },
    { "iTunesMobileDevice.dll", "libmobiledevice_standin.so" },
};
#define MAX_LIBS 64
static void *libs[MAX_LIBS];

int LoadLibrary(const char *name)
{
    char path[4096], *slash;
    const char *file = name;
    Dl_info self;
    void *h;
    int i;
    for (i = 0; i < (int)(sizeof dll_map / sizeof dll_map[0]); i++)
        if (strcasecmp(name, dll_map[i][0]) == 0) file = dll_map[i][1];
    path[0] = 0;
    if (!strchr(file, '/') && dladdr((void *)LoadLibrary, &self) && self.dli_fname
        && (slash = strrchr(self.dli_fname, '/')) != NULL && (size_t)(slash - self.dli_fname) + strlen(file) + 2 < sizeof path)
        sprintf(path, "%.*s/%s", (int)(slash - self.dli_fname), self.dli_fname, file);
    h = path[0] ? dlopen(path, RTLD_NOW) : NULL;
    if (!h) h = dlopen(file, RTLD_NOW);
    if (!h) return 0;
    for (i = 0; i < MAX_LIBS; i++)
        if (!libs[i]) { libs[i] = h; return i + 1; }
    dlclose(h);
    return 0;
}

void *GetProcAddress(int module, const char *name)
{
    return module > 0 && module <= MAX_LIBS && libs[module - 1] ? dlsym(libs[module - 1], name) : NULL;
}

int FreeLibrary(int module)
{
    if (module <= 0 || module > MAX_LIBS || !libs[module - 1]) return 0;
    dlclose(libs[module - 1]);
    libs[module - 1] = NULL;
    return 1;
}

/* SetupAPI and the configuration manager: this machine has no Windows devices, so a class's device
 * set is empty, and kernel32 knows no volume name for a mount point. */
void *SetupDiGetClassDevs(const void *guid, const void *enumerator, void *hwnd, int flags)
{
    return (void *)1;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const void *guid, int index, void *data)
{
    return 0;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    return 1;
}

int GetVolumeNameForVolumeMountPoint(const void *mountPoint, void *name, int length)
{
    return 0;
}
