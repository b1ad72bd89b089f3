/*
 * Stand-in for a real serial port's modem lines, for Mono's SerialPort on a pseudo-terminal.
 * Mono sets DTR/RTS when it opens a port, and a pty refuses those ioctls ("Inappropriate ioctl
 * for device"), so Mono cannot open a socat pty. Preloaded (LD_PRELOAD), this lets TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC succeed where the terminal refuses them; every other ioctl
 * goes through unchanged.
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
    if (result < 0 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
