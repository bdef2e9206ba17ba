/*
 * Stand-in for the null-modem serial cable: loaded with LD_PRELOAD into the program (and the
 * tests), it lets Mono's SerialPort use a pseudo-terminal pair made by socat as if it were a serial
 * port. Every ioctl is passed on; only the modem-line calls TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC, which a pseudo-terminal refuses with ENOTTY, are answered with success, and TIOCMGET
 * then reports DSR, CTS and CD as set.
 *
 * Build: gcc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl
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
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
        errno = 0;
        result = 0;
    }
    return result;
}
