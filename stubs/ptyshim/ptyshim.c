/*
 * Stand-in for the modem-control lines of a real serial port. Mono's SerialPort.Open() runs
 * TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on every open, and Linux answers ENOTTY for them on a
 * pseudo-terminal. Loaded with LD_PRELOAD into the mono process, this wraps ioctl(): those four
 * requests succeed on a pty, with the line bits kept in a variable; every other call is passed on.
 * While PTYSHIM_FLUSH_DELAY_MS is set, tcflush() waits that long first, as a busy host would: a
 * reply that the controller sends at once then reaches the input buffer before a discard that
 * the program runs right after its write.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int modem_bits = TIOCM_DTR | TIOCM_RTS;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && arg != 0)
    {
        int *bits = (int *)arg;
        switch (request)
        {
        case TIOCMGET: *bits = modem_bits; return 0;
        case TIOCMSET: modem_bits = *bits; return 0;
        case TIOCMBIS: modem_bits |= *bits; return 0;
        case TIOCMBIC: modem_bits &= ~*bits; return 0;
        }
        errno = ENOTTY;
    }
    return result;
}

int tcflush(int fd, int queue)
{
    static int (*real_tcflush)(int, int);
    const char *delay = getenv("PTYSHIM_FLUSH_DELAY_MS");
    if (!real_tcflush)
        real_tcflush = (int (*)(int, int))dlsym(RTLD_NEXT, "tcflush");
    if (delay)
        usleep(atoi(delay) * 1000);
    return real_tcflush(fd, queue);
}
