#!/usr/bin/env python3
# Stand-in for the robot's USB HID controller board, which these machines lack. It links PATH to a
# raw pseudo-terminal and answers each 9-byte output report with an 8-byte input report that echoes
# the command, byte1 and byte2, then zeros.  Usage: python3 stubs/hid_device.py PATH
import os, signal, sys, tty

path = sys.argv[1]
master, slave = os.openpty()
tty.setraw(slave)
if os.path.islink(path) and os.readlink(path).startswith('/dev/pts/'):
    os.remove(path)
os.symlink(os.ttyname(slave), path)
signal.signal(signal.SIGTERM, lambda *args: sys.exit(0))
try:
    print('ready', path, flush=True)
    data = b''
    while True:
        data += os.read(master, 64)
        while len(data) >= 9:
            os.write(master, data[1:4] + bytes(5))
            data = data[9:]
except KeyboardInterrupt:
    pass
finally:
    os.remove(path)
