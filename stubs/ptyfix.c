/*
 * Stand-in help for the serial adapter stand-in (SerialAdapter/): Mono's SerialPort sets DTR and
 * RTS through modem-control ioctls when it opens a port, and a pseudo-terminal answers those with
 * ENOTTY. Loaded with LD_PRELOAD, this turns ENOTTY from TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC into
 * success (no modem lines set), so that SerialPort opens and uses a pseudo-terminal.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return result;
}
