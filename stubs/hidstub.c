/*
 * Stand-in for Windows' setupapi.dll, hid.dll, kernel32.dll and user32.dll, and for a USB HID
 * device, so that Win32Usb runs under Mono: only the functions that Win32Usb declares.
 * The folder named by HID_STUB_DEVICES holds one file per plugged-in device; the file's full
 * path is its device path, and deleting the file unplugs it. A device echoes: each output
 * report written to it comes back as an input report to every handle open on it.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define REPORT_LENGTH 65 /* report ID and 64 bytes, in and out */
#define QUEUE_LENGTH 32  /* input reports a handle keeps, as Windows' HID driver does */

typedef int BOOL;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID InterfaceClassGuid; uint32_t Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, Rest[28]; } HIDP_CAPS;

static const GUID hid_guid = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

/* What SetupDiGetClassDevs lists: the device paths at the time of the call. */
struct device_list { uint32_t count; char **paths; };

/* An open handle: its device's path and the input reports not yet read. */
struct handle {
    struct handle *next;
    char *path;
    unsigned char queue[QUEUE_LENGTH][REPORT_LENGTH];
    int first, count, closed, readers;
};

struct notification { struct notification *next; }; /* a registration; its address is its handle */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed = PTHREAD_COND_INITIALIZER;
static struct handle *handles;
static struct notification *notifications;

void HidD_GetHidGuid(GUID *guid)
{
    *guid = hid_guid;
}

void *SetupDiGetClassDevs(const GUID *class_guid, const char *enumerator, void *parent, uint32_t flags)
{
    struct device_list *list = calloc(1, sizeof *list);
    const char *folder = getenv("HID_STUB_DEVICES");
    DIR *dir = folder ? opendir(folder) : NULL;
    struct dirent *entry;
    while (dir && (entry = readdir(dir)) != NULL) {
        if (entry->d_name[0] == '.')
            continue;
        list->paths = realloc(list->paths, (list->count + 1) * sizeof *list->paths);
        list->paths[list->count] = malloc(strlen(folder) + strlen(entry->d_name) + 2);
        sprintf(list->paths[list->count++], "%s/%s", folder, entry->d_name);
    }
    if (dir)
        closedir(dir);
    return list;
}

BOOL SetupDiEnumDeviceInterfaces(struct device_list *list, void *info, const GUID *class_guid, uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
    if (index >= list->count)
        return 0;
    data->InterfaceClassGuid = *class_guid;
    data->Flags = 1; /* SPINT_ACTIVE */
    data->Reserved = index;
    return 1;
}

/* detail is SP_DEVICE_INTERFACE_DETAIL_DATA: a 4-byte cbSize, then the path. */
BOOL SetupDiGetDeviceInterfaceDetail(struct device_list *list, SP_DEVICE_INTERFACE_DATA *data, char *detail, uint32_t size, uint32_t *required, void *info)
{
    const char *path = list->paths[data->Reserved];
    uint32_t needed = 4 + strlen(path) + 1;
    if (required)
        *required = needed;
    if (detail == NULL || size < needed)
        return 0;
    strcpy(detail + 4, path);
    return 1;
}

BOOL SetupDiDestroyDeviceInfoList(struct device_list *list)
{
    for (uint32_t i = 0; i < list->count; i++)
        free(list->paths[i]);
    free(list->paths);
    free(list);
    return 1;
}

void *CreateFile(const char *name, uint32_t desired_access, uint32_t share, void *security, uint32_t creation, uint32_t attributes, void *template_file)
{
    if (access(name, F_OK) != 0)
        return (void *)-1; /* INVALID_HANDLE_VALUE */
    struct handle *h = calloc(1, sizeof *h);
    h->path = strdup(name);
    pthread_mutex_lock(&lock);
    h->next = handles;
    handles = h;
    pthread_mutex_unlock(&lock);
    return h;
}

/* With the lock held: h if it is open, else NULL. */
static struct handle *find_open(void *h)
{
    struct handle *each = handles;
    while (each && each != h)
        each = each->next;
    return each;
}

/* With the lock held: frees a closed handle once no read waits on it. */
static void release(struct handle *h)
{
    if (h->closed && h->readers == 0) {
        free(h->path);
        free(h);
    }
}

BOOL CloseHandle(void *handle)
{
    pthread_mutex_lock(&lock);
    struct handle **link = &handles;
    while (*link && *link != handle)
        link = &(*link)->next;
    struct handle *h = *link;
    if (h) {
        *link = h->next;
        h->closed = 1;
        release(h);
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return h != NULL;
}

/* Waits for the next input report; fails once the handle is closed or the device unplugged. */
BOOL ReadFile(void *handle, unsigned char *buffer, uint32_t length, uint32_t *read, void *overlapped)
{
    BOOL plugged = 0;
    pthread_mutex_lock(&lock);
    struct handle *h = find_open(handle);
    if (h) {
        h->readers++;
        while ((plugged = !h->closed && access(h->path, F_OK) == 0) && h->count == 0) {
            struct timespec until; /* the unplug of a device is seen by looking again */
            clock_gettime(CLOCK_REALTIME, &until);
            until.tv_nsec += 50000000;
            if (until.tv_nsec >= 1000000000) {
                until.tv_sec++;
                until.tv_nsec -= 1000000000;
            }
            pthread_cond_timedwait(&changed, &lock, &until);
        }
        if (plugged) {
            *read = length < REPORT_LENGTH ? length : REPORT_LENGTH;
            memcpy(buffer, h->queue[h->first], *read);
            h->first = (h->first + 1) % QUEUE_LENGTH;
            h->count--;
        }
        h->readers--;
        release(h);
    }
    pthread_mutex_unlock(&lock);
    return plugged;
}

/* Echoes the output report to every handle open on the same device. */
BOOL WriteFile(void *handle, const unsigned char *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    pthread_mutex_lock(&lock);
    struct handle *h = find_open(handle);
    BOOL plugged = h && access(h->path, F_OK) == 0;
    for (struct handle *each = handles; plugged && each; each = each->next) {
        if (strcmp(each->path, h->path) != 0)
            continue;
        if (each->count == QUEUE_LENGTH) { /* a full queue drops its oldest report */
            each->first = (each->first + 1) % QUEUE_LENGTH;
            each->count--;
        }
        unsigned char *slot = each->queue[(each->first + each->count++) % QUEUE_LENGTH];
        memset(slot, 0, REPORT_LENGTH);
        memcpy(slot, buffer, length < REPORT_LENGTH ? length : REPORT_LENGTH);
    }
    if (plugged) {
        *written = length;
        pthread_cond_broadcast(&changed);
    }
    pthread_mutex_unlock(&lock);
    return plugged;
}

/* The preparsed data of a stand-in device is its capabilities. */
unsigned char HidD_GetPreparsedData(void *handle, HIDP_CAPS **data)
{
    pthread_mutex_lock(&lock);
    BOOL open = find_open(handle) != NULL;
    pthread_mutex_unlock(&lock);
    if (!open)
        return 0;
    *data = calloc(1, sizeof **data);
    (*data)->InputReportByteLength = REPORT_LENGTH;
    (*data)->OutputReportByteLength = REPORT_LENGTH;
    return 1;
}

unsigned char HidD_FreePreparsedData(HIDP_CAPS *data)
{
    free(data);
    return 1;
}

int32_t HidP_GetCaps(const HIDP_CAPS *data, HIDP_CAPS *caps)
{
    *caps = *data;
    return 0x00110000; /* HIDP_STATUS_SUCCESS */
}

void *RegisterDeviceNotification(void *hwnd, const void *filter, uint32_t flags)
{
    struct notification *n = malloc(sizeof *n);
    pthread_mutex_lock(&lock);
    n->next = notifications;
    notifications = n;
    pthread_mutex_unlock(&lock);
    return n;
}

BOOL UnregisterDeviceNotification(void *handle)
{
    pthread_mutex_lock(&lock);
    struct notification **link = &notifications;
    while (*link && *link != handle)
        link = &(*link)->next;
    struct notification *n = *link;
    if (n) {
        *link = n->next;
        free(n);
    }
    pthread_mutex_unlock(&lock);
    return n != NULL;
}
