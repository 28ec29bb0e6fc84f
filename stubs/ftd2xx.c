/*
 * Stand-in for FTDI's D2XX driver library (libftd2xx.so), which can't be had here: it holds only
 * the entry points UsbConnection calls. The devices are named in the setting
 *     FTD2XX_DEVICES="SERIAL=PORT[@BAUD],..."
 * each a serial number and the TCP port of a device stand-in on 127.0.0.1 (stubs/device.py),
 * answering at BAUD (115200 by default). A device is present while its stand-in accepts a
 * connection; opening it connects there, and bytes written at another baud rate are lost.
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <unistd.h>

enum { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR };

typedef struct {
    int fd;
    unsigned baud, device_baud;
} device;

/* A closed handle is kept, with no socket, so that a late call on it fails cleanly. */
static int bad(device *d) { return !d || d->fd < 0; }

/* Finds the index-th device of the setting, or the one with the serial number. */
static int lookup(int index, const char *serial, char *name, int *port, unsigned *baud)
{
    const char *p = getenv("FTD2XX_DEVICES");
    for (int i = 0; p && *p; i++) {
        size_t len = strcspn(p, "=");
        if (len > 15)
            return 0;
        memcpy(name, p, len);
        name[len] = 0;
        *port = atoi(p + len + 1);
        const char *end = p + strcspn(p, ",");
        const char *at = memchr(p, '@', end - p);
        *baud = at ? (unsigned)atoi(at + 1) : 115200;
        if ((serial && strcmp(serial, name) == 0) || (!serial && i == index))
            return 1;
        p = *end ? end + 1 : end;
    }
    return 0;
}

static int connect_to(int port)
{
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons(port) };
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (fd >= 0 && connect(fd, (struct sockaddr *)&addr, sizeof addr) == 0)
        return fd;
    if (fd >= 0)
        close(fd);
    return -1;
}

/* The present devices, in the setting's order. */
static int present(int index, char *name, int *port, unsigned *baud)
{
    for (int i = 0, n = 0; lookup(i, NULL, name, port, baud); i++) {
        int fd = connect_to(*port);
        if (fd < 0)
            continue;
        close(fd);
        if (n++ == index)
            return 1;
    }
    return 0;
}

int FT_CreateDeviceInfoList(unsigned *count)
{
    char name[16];
    int port;
    unsigned baud;
    for (*count = 0; present(*count, name, &port, &baud); (*count)++)
        ;
    return FT_OK;
}

int FT_GetDeviceInfoDetail(unsigned index, unsigned *flags, unsigned *type, unsigned *id,
                           unsigned *location, char *serial, char *description, void **handle)
{
    int port;
    unsigned baud;
    if (!present(index, serial, &port, &baud))
        return FT_DEVICE_NOT_FOUND;
    *flags = 0;
    *type = 5;              /* FT232R */
    *id = 0x04036001;
    *location = index + 1;
    strcpy(description, "Device stand-in");
    *handle = NULL;
    return FT_OK;
}

int FT_OpenEx(const char *serial, unsigned flags, void **handle)
{
    char name[16];
    int port;
    unsigned baud;
    if (flags != 1 || !lookup(0, serial, name, &port, &baud))
        return FT_DEVICE_NOT_FOUND;
    int fd = connect_to(port);
    if (fd < 0)
        return FT_DEVICE_NOT_OPENED;
    device *d = calloc(1, sizeof *d);
    d->fd = fd;
    d->device_baud = baud;
    *handle = d;
    return FT_OK;
}

int FT_Close(device *d)
{
    if (bad(d))
        return FT_INVALID_HANDLE;
    close(d->fd);
    d->fd = -1;
    return FT_OK;
}

int FT_SetBaudRate(device *d, unsigned baud)
{
    if (bad(d))
        return FT_INVALID_HANDLE;
    d->baud = baud;
    return FT_OK;
}

int FT_SetLatencyTimer(device *d, unsigned char timer) { return bad(d) ? FT_INVALID_HANDLE : FT_OK; }
int FT_SetTimeouts(device *d, unsigned read, unsigned write) { return bad(d) ? FT_INVALID_HANDLE : FT_OK; }
int FT_ResetDevice(device *d) { return bad(d) ? FT_INVALID_HANDLE : FT_OK; }

int FT_GetQueueStatus(device *d, unsigned *queued)
{
    struct pollfd p = { .events = POLLIN };
    int n = 0;
    if (bad(d))
        return FT_INVALID_HANDLE;
    p.fd = d->fd;
    if (poll(&p, 1, 0) > 0 && ioctl(d->fd, FIONREAD, &n) == 0 && n == 0)
        return FT_IO_ERROR;     /* the stand-in went away: unplugged */
    *queued = n;
    return FT_OK;
}

int FT_Read(device *d, void *buffer, unsigned size, unsigned *read)
{
    if (bad(d))
        return FT_INVALID_HANDLE;
    ssize_t n = recv(d->fd, buffer, size, 0);
    if (n < 0)
        return FT_IO_ERROR;
    *read = n;
    return FT_OK;
}

int FT_Write(device *d, const void *buffer, unsigned size, unsigned *written)
{
    if (bad(d))
        return FT_INVALID_HANDLE;
    if (d->baud == d->device_baud && send(d->fd, buffer, size, MSG_NOSIGNAL) != (ssize_t)size)
        return FT_IO_ERROR;
    *written = size;
    return FT_OK;
}

int FT_Purge(device *d, unsigned mask)
{
    char buffer[256];
    if (bad(d))
        return FT_INVALID_HANDLE;
    if (mask & 1)
        while (recv(d->fd, buffer, sizeof buffer, MSG_DONTWAIT) > 0)
            ;
    return FT_OK;
}
