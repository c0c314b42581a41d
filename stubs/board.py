#!/usr/bin/env python3
"""Stand-in for the board on the serial port (no board is attached here).

Usage: board.py FOLDER [PORT]. It makes a raw pseudo-terminal and links its far end as
/dev/ttyS<PORT> (21 by default, Form1's g_Port), echoes every byte it receives, as a
board's console does, and on "update firmware!!!" receives one image by YMODEM with
lrzsz's rb into FOLDER, then says what it got. The link goes when it ends.
"""
import os, pty, signal, subprocess, sys, time, tty

CUE = b"update firmware!!!"


def main():
    folder = os.path.abspath(sys.argv[1])
    link = "/dev/ttyS" + (sys.argv[2] if len(sys.argv) > 2 else "21")
    os.makedirs(folder, exist_ok=True)
    master, slave = pty.openpty()  # the slave stays open here, so reads never hit EIO
    tty.setraw(slave)
    if os.path.islink(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    seen = b""
    try:
        while True:
            data = os.read(master, 1024)
            os.write(master, data)
            seen = seen + data
            if CUE in seen:
                os.write(master, b"\r\nboard: waiting for the image (YMODEM)\r\n")
                start = time.time()
                rb = subprocess.run(["rb", "-y", "-t", "10"], stdin=master, stdout=master,
                                    stderr=subprocess.DEVNULL, cwd=folder)
                got = [f for f in os.listdir(folder) if os.stat(os.path.join(folder, f)).st_ctime >= start]
                if rb.returncode == 0 and got:
                    size = os.path.getsize(os.path.join(folder, got[0]))
                    os.write(master, b"\r\nboard: received %s (%d bytes)\r\n" % (got[0].encode(), size))
                else:
                    os.write(master, b"\r\nboard: update failed\r\n")
            seen = b"" if CUE in seen else seen[-len(CUE):]
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
