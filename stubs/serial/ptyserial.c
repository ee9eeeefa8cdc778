/* Stand-in for the serial driver's modem lines on a pseudo-terminal.
 * Mono's SerialPort.Open sets and reads DTR/RTS/CTS with the TIOCM* ioctls, which a pty answers
 * with ENOTTY or EINVAL, so the port never opens. Preloaded (LD_PRELOAD) into ZendaTia, this makes
 * those ioctls succeed on a pty (TIOCMGET reports the lines as set); every other call is the
 * real one. Built by start.sh and .ci/run: gcc -shared -fPIC -o libptyserial.so ptyserial.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return result;
}
