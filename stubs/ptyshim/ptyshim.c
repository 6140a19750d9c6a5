/* ptyshim: LD_PRELOAD shim so Mono's System.IO.Ports.SerialPort can open a pseudo-terminal
 * (e.g. one made by socat) as if it were a serial port; not part of the program.
 *
 * Mono's native helper (libMonoPosixHelper) reads and sets the modem lines with ioctl
 * TIOCMGET/TIOCMSET (Open sets DTR and RTS), and other code may use TIOCMBIS/TIOCMBIC. A pty has
 * no modem lines, so Linux answers ENOTTY (older kernels EINVAL) and SerialPort.Open throws.
 * A non-standard baud rate also makes the helper call TIOCGSERIAL/TIOCSSERIAL, which a pty
 * lacks too. When one of these fails that way on a terminal, this shim makes it succeed:
 * TIOCMGET reports DSR, CTS and CD plus the DTR/RTS last set. Every other call passes through.
 *
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/ptyshim.so mono Program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>
#include <linux/serial.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int rc, err;

    va_start(ap, req);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    rc = real(fd, req, arg);
    err = errno;
    if (rc != -1 || (err != ENOTTY && err != EINVAL) || !isatty(fd)) {
        errno = err;
        return rc;
    }
    switch (req) {
    case TIOCMGET:
        *(int *)arg = lines;
        return 0;
    case TIOCMSET:
        lines = (lines & ~(TIOCM_DTR | TIOCM_RTS)) | (*(int *)arg & (TIOCM_DTR | TIOCM_RTS));
        return 0;
    case TIOCMBIS:
        lines |= *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
        return 0;
    case TIOCMBIC:
        lines &= ~(*(int *)arg & (TIOCM_DTR | TIOCM_RTS));
        return 0;
    case TIOCGSERIAL:
        memset(arg, 0, sizeof(struct serial_struct));
        return 0;
    case TIOCSSERIAL:
        return 0;
    }
    errno = err;
    return rc;
}
