/* Stand-in for UpgraderCpp.dll and for the device it upgrades, built with gcc by UpgraderCpp.targets.
 * The device is device/ in the current directory (device/version, device/busy); the update configs
 * are the .cfg files in configs/, lines of "target V", "from V" and "file NAME". */
#define _GNU_SOURCE
#include <glob.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct
{
    char path[256], target[256], from[16][256], file[16][256];
    int nfrom, nfile;
} Config;

static FILE *logFile;
static int xnLog, connected, started, skipped, done[16];
static char version[256];
static Config cfg, next;

static int logged(const char *name, int result)
{
    if (logFile)
    {
        fprintf(logFile, "%s %d\n", name, result);
    }
    return result;
}

static char *loggedText(const char *name, const char *text)
{
    if (logFile)
    {
        fprintf(logFile, "%s %s\n", name, text);
    }
    return strdup(text);
}

/* Reads the first line of path into buf (256 bytes); 1 when it is not empty. */
static int readLine(const char *path, char *buf)
{
    FILE *f = fopen(path, "r");
    buf[0] = 0;
    if (f)
    {
        fgets(buf, 256, f);
        buf[strcspn(buf, "\r\n")] = 0;
        fclose(f);
    }
    return buf[0] != 0;
}

/* Reads the whole of a firmware file in folder into a malloc'd buffer, or NULL. */
static char *readFile(const char *folder, int fileNum, char *path, long *size)
{
    snprintf(path, 600, "%s/%s", folder, cfg.file[fileNum]);
    FILE *f = fopen(path, "rb");
    char *data = NULL;
    if (f)
    {
        fseek(f, 0, SEEK_END);
        *size = ftell(f);
        rewind(f);
        data = malloc(*size + 1);
        *size = fread(data, 1, *size, f);
        fclose(f);
    }
    return data;
}

static int writeFile(const char *path, const char *data, size_t size)
{
    FILE *f = fopen(path, "wb");
    int written = f && fwrite(data, 1, size, f) == size;
    return f && fclose(f) == 0 && written;
}

static int allFilesExist(void)
{
    char path[600];
    for (int i = 0; i < cfg.nfile; i++)
    {
        snprintf(path, sizeof path, "configs/%s", cfg.file[i]);
        if (access(path, R_OK) != 0)
        {
            return 0;
        }
    }
    return cfg.nfile > 0;
}

void InitLogger(const char *serial)
{
    char name[300];
    snprintf(name, sizeof name, "upgrade-%.280s.log", serial);
    if ((logFile = fopen(name, "a")))
    {
        setvbuf(logFile, NULL, _IOLBF, 0);
    }
    logged(__func__, logFile != NULL);
}

void InitXnLogger(void) { xnLog = logged(__func__, logFile != NULL); }

void ShutdownLogger(void)
{
    logged(__func__, 1);
    if (logFile)
    {
        fclose(logFile);
    }
    logFile = NULL;
    xnLog = 0;
}

int IsServerBusy(void) { return logged(__func__, access("device/busy", F_OK) == 0); }

void Shutdown(void)
{
    connected = started = skipped = 0;
    version[0] = 0;
    memset(&cfg, 0, sizeof cfg);
    logged(__func__, 1);
}

int ConnectToDevice(void)
{
    connected = access("device", F_OK) == 0 && access("device/busy", F_OK) != 0;
    return logged(__func__, connected);
}

int IsConnected(void) { return logged(__func__, connected); }

int CheckFirmwareVersion(void)
{
    version[0] = 0;
    return logged(__func__, connected && readLine("device/version", version));
}

int IsFirmwareVersionFound(void) { return logged(__func__, version[0] != 0); }

char *GetCurrRDVersion(void) { return loggedText(__func__, version); }

int FindSuitableUpdateConfig(void)
{
    char key[256], value[256];
    glob_t found;
    memset(&cfg, 0, sizeof cfg);
    glob("configs/*.cfg", 0, NULL, &found);
    for (size_t i = 0; i < found.gl_pathc; i++)
    {
        FILE *f = fopen(found.gl_pathv[i], "r");
        memset(&next, 0, sizeof next);
        snprintf(next.path, sizeof next.path, "%s", found.gl_pathv[i]);
        while (f && fscanf(f, "%255s %255s", key, value) == 2)
        {
            if (strcmp(key, "target") == 0)
            {
                strcpy(next.target, value);
            }
            else if (strcmp(key, "from") == 0 && next.nfrom < 16)
            {
                strcpy(next.from[next.nfrom++], value);
            }
            else if (strcmp(key, "file") == 0 && next.nfile < 16)
            {
                strcpy(next.file[next.nfile++], value);
            }
        }
        if (f)
        {
            fclose(f);
        }
        if (next.target[0] && (!cfg.target[0] || strverscmp(next.target, cfg.target) > 0))
        {
            cfg = next;
        }
    }
    globfree(&found);
    return logged(__func__, cfg.target[0] != 0);
}

int IsSuitableConfigLocated(void) { return logged(__func__, cfg.target[0] != 0); }

char *GetConfigPath(void) { return loggedText(__func__, cfg.path); }

char *GetUpgradeTarget(void) { return loggedText(__func__, cfg.target); }

int IsSupported(void)
{
    int supported = 0;
    for (int i = 0; i < cfg.nfrom && version[0]; i++)
    {
        supported |= strcmp(cfg.from[i], version) == 0;
    }
    return logged(__func__, supported);
}

int IsUpToDate(void) { return logged(__func__, cfg.target[0] && version[0] && strverscmp(version, cfg.target) >= 0); }

int CheckNumFiles(void) { return logged(__func__, allFilesExist()); }

unsigned int GetNumFiles(void) { return logged(__func__, cfg.nfile); }

int PreUploadFiles(void)
{
    started = connected && allFilesExist();
    memset(done, 0, sizeof done);
    return logged(__func__, started);
}

int UploadFile(unsigned int fileNum)
{
    char from[600], to[600];
    long size = 0, oldSize = -1;
    int result = 0;
    skipped = 0;
    if (started && fileNum < (unsigned int)cfg.nfile)
    {
        char *data = readFile("configs", fileNum, from, &size), *old = readFile("device", fileNum, to, &oldSize);
        skipped = data && old && oldSize == size && memcmp(data, old, size) == 0;
        done[fileNum] = result = skipped || (data && writeFile(to, data, size));
        if (xnLog && result)
        {
            fprintf(logFile, "%s %s\n", skipped ? "skipped" : "copied", to);
        }
        free(data);
        free(old);
    }
    return logged(__func__, result);
}

int PostUploadFiles(void)
{
    int result = started;
    char line[260];
    for (int i = 0; i < cfg.nfile; i++)
    {
        result &= done[i];
    }
    snprintf(line, sizeof line, "%s\n", cfg.target);
    return logged(__func__, result && writeFile("device/version", line, strlen(line)));
}

int IsUpgraded(void)
{
    char now[256];
    return logged(__func__, readLine("device/version", now) && strcmp(now, cfg.target) == 0);
}

int IsLastFileSkipped(void) { return logged(__func__, skipped); }
