/* Device stand-in, serial path: preload library giving the pty that socat makes the modem lines of a serial port.
 *
 * A pty has no modem lines: the kernel answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on it with
 * ENOTTY, and Mono's SerialPort, which sets DTR and RTS when it opens a port, then fails to open
 * it. For those requests only, and only where the kernel says ENOTTY, this keeps the line state
 * itself, as a serial port with carrier, DSR and CTS present would. Nothing else changes.
 * Built next to DeviceStandIn.exe by DeviceStandIn.csproj; the serial test runs with LD_PRELOAD set to it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

#define MAX_FDS 4096

static int lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *) = NULL;
    va_list args;
    int *value;
    int result;

    va_start(args, request);
    value = va_arg(args, int *);
    va_end(args);

    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, value);
    if (result != -1 || errno != ENOTTY || fd < 0 || fd >= MAX_FDS || value == NULL
        || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
    {
        return result;
    }

    int present = TIOCM_CAR | TIOCM_DSR | TIOCM_CTS;
    switch (request)
    {
    case TIOCMGET:
        *value = lines[fd] | present;
        break;
    case TIOCMSET:
        lines[fd] = *value & (TIOCM_DTR | TIOCM_RTS);
        break;
    case TIOCMBIS:
        lines[fd] |= *value & (TIOCM_DTR | TIOCM_RTS);
        break;
    default:
        lines[fd] &= ~*value;
        break;
    }
    errno = 0;
    return 0;
}
