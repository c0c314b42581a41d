/* Stand-in for Moxa's PComm.dll, which is Windows-only: the sio_* calls that
 * src/scomm_func.cs declares, working on /dev/ttyS<port> (a serial device or a
 * pseudo-terminal alike) through termios. The Makefile builds it into
 * bin/libPComm.so, the name Mono finds for "PComm.dll". */
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>
#include <sys/ioctl.h>

#define SIO_OK 0
#define SIO_BADPORT -1
#define SIO_OPENFAIL -5
#define SIO_BADPARM -7
#define SIO_FAIL -10            /* a system call failed */

#define FT_TIMEOUT -2
#define FT_ABORT -4
#define FT_FILEOPEN -5
#define FT_CANCELED -6

#define SOH 0x01
#define STX 0x02
#define EOT 0x04
#define ACK 0x06
#define NAK 0x15
#define CAN 0x18
#define WANTCRC 'C'
/* silence after which the receiver counts as gone; rb, waiting for block 0, sends its C 11 s apart */
#define WAIT_MS 15000
#define TRIES 10
/* lrzsz's rb flushes its input right after each C, ACK or NAK it sends: what answers one
 * waits this long, so that it is not flushed with it */
#define SETTLE_US 20000

#define MAXPORT 256

typedef void (*irq_func)(int port);
typedef int (*tx_func)(int xmitlen, int buflen, unsigned char *buf, int flen);

int sio_cnt_irq(int port, irq_func func, int count);

/* one receive callback thread; sio_close sets stop and the thread frees it */
struct irq { int port, count; irq_func func; volatile int stop, busy; };

static struct port {
    int open, fd;
    struct irq *irq;
    volatile int ft;            /* sio_FtYmodemTx runs: the receive callback waits */
} ports[MAXPORT];

static struct port *get(int port)
{
    return port >= 0 && port < MAXPORT && ports[port].open ? &ports[port] : NULL;
}

int sio_open(int port)
{
    char name[32];
    struct termios t;
    int fd;

    if (port < 0 || port >= MAXPORT || ports[port].open)
        return SIO_OPENFAIL;
    snprintf(name, sizeof name, "/dev/ttyS%d", port);
    /* O_NONBLOCK only so that the open does not wait for carrier */
    fd = open(name, O_RDWR | O_NOCTTY | O_NONBLOCK);
    if (fd < 0)
        return SIO_OPENFAIL;
    if (tcgetattr(fd, &t) != 0) {
        close(fd);
        return SIO_OPENFAIL;
    }
    cfmakeraw(&t);              /* 8 data bits, no parity */
    t.c_cflag &= ~(CSTOPB | CRTSCTS);
    t.c_cflag |= CLOCAL | CREAD;
    t.c_iflag &= ~(IXON | IXOFF);
    t.c_cc[VMIN] = 0;           /* read returns what is there without waiting */
    t.c_cc[VTIME] = 0;
    tcsetattr(fd, TCSANOW, &t);
    fcntl(fd, F_SETFL, fcntl(fd, F_GETFL) & ~O_NONBLOCK);
    ports[port].fd = fd;
    ports[port].open = 1;
    return SIO_OK;
}

int sio_close(int port)
{
    struct port *p = get(port);

    if (!p)
        return SIO_BADPORT;
    sio_cnt_irq(port, NULL, 0);
    close(p->fd);
    p->open = 0;
    return SIO_OK;
}

/* the kernel's struct termios2 (asm/termbits.h clashes with termios.h): it takes any rate,
 * such as the 14400, 56000, 128000 and 256000 that have no B constant */
struct termios2 {
    tcflag_t c_iflag, c_oflag, c_cflag, c_lflag;
    cc_t c_line, c_cc[19];
    speed_t c_ispeed, c_ospeed;
};
#define BOTHER 0010000

int sio_baud(int port, int speed)
{
    struct port *p = get(port);
    struct termios2 t;

    if (!p)
        return SIO_BADPORT;
    if (speed <= 0)
        return SIO_BADPARM;
    if (ioctl(p->fd, TCGETS2, &t) != 0)
        return SIO_FAIL;
    t.c_cflag = (t.c_cflag & ~(CBAUD | CIBAUD)) | BOTHER;  /* no input rate: it follows the output */
    t.c_ispeed = t.c_ospeed = speed;
    return ioctl(p->fd, TCSETS2, &t) == 0 ? SIO_OK : SIO_FAIL;
}

static int set_line(int port, int bit, int mode)
{
    struct port *p = get(port);

    if (!p)
        return SIO_BADPORT;
    return ioctl(p->fd, mode ? TIOCMBIS : TIOCMBIC, &bit) == 0 ? SIO_OK : SIO_FAIL;
}

int sio_DTR(int port, int mode)
{
    return set_line(port, TIOCM_DTR, mode);
}

int sio_RTS(int port, int mode)
{
    return set_line(port, TIOCM_RTS, mode);
}

int sio_flush(int port, int func)
{
    static const int queues[] = { TCIFLUSH, TCOFLUSH, TCIOFLUSH };
    struct port *p = get(port);

    if (!p)
        return SIO_BADPORT;
    if (func < 0 || func > 2)
        return SIO_BADPARM;
    return tcflush(p->fd, queues[func]) == 0 ? SIO_OK : SIO_FAIL;
}

int sio_iqueue(int port)
{
    struct port *p = get(port);
    int n;

    if (!p)
        return SIO_BADPORT;
    return ioctl(p->fd, FIONREAD, &n) == 0 ? n : SIO_FAIL;
}

int sio_read(int port, unsigned char *buf, int len)
{
    struct port *p = get(port);
    ssize_t n;

    if (!p)
        return SIO_BADPORT;
    n = read(p->fd, buf, len);
    return n >= 0 ? (int)n : SIO_FAIL;
}

static int write_all(int fd, const unsigned char *buf, int len)
{
    int done = 0;
    ssize_t n;

    while (done < len) {
        n = write(fd, buf + done, len - done);
        if (n < 0)
            return SIO_FAIL;
        done += n;
    }
    return done;
}

int sio_write(int port, unsigned char *buf, int len)
{
    struct port *p = get(port);

    return p ? write_all(p->fd, buf, len) : SIO_BADPORT;
}

int sio_putch(int port, int ch)
{
    unsigned char c = ch;

    return sio_write(port, &c, 1);
}

static void *irq_loop(void *arg)
{
    struct irq *q = arg;
    int n;

    while (!q->stop) {
        q->busy = 1;
        __sync_synchronize();   /* busy is seen before ft is read; sio_FtYmodemTx does the reverse */
        if (!q->stop && !ports[q->port].ft
            && ioctl(ports[q->port].fd, FIONREAD, &n) == 0 && n >= q->count)
            q->func(q->port);
        q->busy = 0;
        usleep(10000);
    }
    free(q);
    return NULL;
}

int sio_cnt_irq(int port, irq_func func, int count)
{
    struct port *p = get(port);
    struct irq *q;
    pthread_t th;

    if (!p)
        return SIO_BADPORT;
    if (p->irq)
        p->irq->stop = 1;
    p->irq = NULL;
    if (!func)
        return SIO_OK;
    q = calloc(1, sizeof *q);
    q->port = port;
    q->func = func;
    q->count = count > 0 ? count : 1;
    if (pthread_create(&th, NULL, irq_loop, q) != 0) {
        free(q);
        return SIO_FAIL;
    }
    pthread_detach(th);
    p->irq = q;
    return SIO_OK;
}

static long now_ms(void)
{
    struct timespec t;

    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000;
}

/* the receiver's next byte, or -1 after WAIT_MS of silence */
static int get_byte(int fd)
{
    struct pollfd pfd = { fd, POLLIN, 0 };
    long end = now_ms() + WAIT_MS, left;
    unsigned char c;

    while ((left = end - now_ms()) > 0) {
        if (poll(&pfd, 1, (int)left) > 0 && read(fd, &c, 1) == 1)
            return c;
        usleep(1000);           /* a hung-up line polls readable with nothing to read */
    }
    return -1;
}

/* reads until the receiver sends want: 0, or FT_CANCELED on CAN CAN, FT_TIMEOUT on silence;
 * with resend set, NAK or 'C' give 1 (the last block did not arrive) */
static int wait_for(int fd, int want, int resend)
{
    int c, last = 0;

    while ((c = get_byte(fd)) >= 0) {
        if (c == want)
            return 0;
        if (resend && (c == NAK || c == WANTCRC))
            return 1;
        if (c == CAN && last == CAN)
            return FT_CANCELED;
        last = c;
    }
    return FT_TIMEOUT;
}

static unsigned short crc16(const unsigned char *d, int n)
{
    unsigned short crc = 0;
    int i;

    while (n--) {
        crc ^= *d++ << 8;
        for (i = 0; i < 8; i++)
            crc = crc & 0x8000 ? (crc << 1) ^ 0x1021 : crc << 1;
    }
    return crc;
}

/* writes what answers the receiver's last C, ACK or NAK */
static int answer(int fd, const unsigned char *b, int len)
{
    usleep(SETTLE_US);
    tcflush(fd, TCIFLUSH);      /* what came before is no answer to this */
    return write_all(fd, b, len);
}

/* sends b until the receiver ACKs it */
static int send_acked(int fd, const unsigned char *b, int len)
{
    int tries, r;

    for (tries = 0; tries < TRIES; tries++) {
        if (answer(fd, b, len) < 0)
            return SIO_FAIL;
        if ((r = wait_for(fd, ACK, 1)) <= 0)
            return r;
    }
    return FT_TIMEOUT;
}

/* puts block no of 128 or 1024 bytes, with its CRC-16, into b; returns its length */
static int frame(unsigned char *b, int no, const unsigned char *data, int size)
{
    unsigned short crc = crc16(data, size);

    b[0] = size == 128 ? SOH : STX;
    b[1] = no;
    b[2] = ~no;
    memcpy(b + 3, data, size);
    b[3 + size] = crc >> 8;
    b[4 + size] = crc;
    return size + 5;
}

static int ymodem(int fd, const char *fname, const unsigned char *data, int flen, tx_func func)
{
    static const unsigned char eot[] = { EOT }, cancel[] = { CAN, CAN };
    const char *base = strrchr(fname, '/');
    unsigned char blk[1024], b[3 + 1024 + 2];
    int sent, size, r;

    /* block 0: the name without folder, a NUL, the size */
    memset(blk, 0, 128);
    snprintf((char *)blk, 100, "%s", base ? base + 1 : fname);
    snprintf((char *)blk + strlen((char *)blk) + 1, 20, "%d", flen);
    if ((r = wait_for(fd, WANTCRC, 0)) != 0 || (r = send_acked(fd, b, frame(b, 0, blk, 128))) != 0)
        return r;
    if ((r = wait_for(fd, WANTCRC, 0)) != 0)
        return r;
    for (sent = 0; sent < flen; sent += size) {
        size = flen - sent < 1024 ? flen - sent : 1024;
        memcpy(blk, data + sent, size);
        memset(blk + size, 0x1A, 1024 - size);
        if ((r = send_acked(fd, b, frame(b, sent / 1024 + 1, blk, 1024))) != 0)
            return r;
        if (func && func(sent + 1024, sent + size, (unsigned char *)data, flen) == -1) {
            answer(fd, cancel, 2);
            return FT_ABORT;
        }
    }
    if ((r = send_acked(fd, eot, 1)) != 0)
        return r;
    /* the closing empty block 0; its ACK is not awaited, since rb flushes the line as it
     * exits and may take the ACK with it: the file is delivered once EOT is ACKed */
    memset(blk, 0, 128);
    if ((r = wait_for(fd, WANTCRC, 0)) != 0)
        return r;
    return answer(fd, b, frame(b, 0, blk, 128)) < 0 ? SIO_FAIL : 0;
}

int sio_FtYmodemTx(int port, char *fname, tx_func func, int key)
{
    struct port *p = get(port);
    unsigned char *data;
    FILE *f;
    long flen;
    int r;

    (void)key;                  /* no console keyboard to watch here */
    if (!p)
        return SIO_BADPORT;
    f = fopen(fname, "rb");
    if (!f)
        return FT_FILEOPEN;
    fseek(f, 0, SEEK_END);
    flen = ftell(f);
    rewind(f);
    data = malloc(flen + 1);
    if (!data || fread(data, 1, flen, f) != (size_t)flen) {
        fclose(f);
        free(data);
        return FT_FILEOPEN;
    }
    fclose(f);
    p->ft = 1;
    __sync_synchronize();
    while (p->irq && p->irq->busy)  /* a receive callback under way ends first */
        usleep(1000);
    r = ymodem(p->fd, fname, data, (int)flen, func);
    p->ft = 0;
    free(data);
    return r;
}
