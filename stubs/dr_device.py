#!/usr/bin/env python3
# Stand-in for DR devices on the RS485 bus (no real device on these machines): a pseudo
# terminal linked at PATH that answers CIDN (0x01) as one device at each ADDRESS.
# Usage: dr_device.py PATH ADDRESS...   Runs until it is stopped.
import os, pty, sys, tty

master, slave = pty.openpty()
tty.setraw(slave)
path, addresses = sys.argv[1], [int(a) for a in sys.argv[2:]]
if os.path.lexists(path):
    os.remove(path)
os.symlink(os.ttyname(slave), path)
data = b""
while True:
    data += os.read(master, 256)
    while len(data) > 3 and len(data) >= data[3] + 6:
        frame, data = data[:data[3] + 6], data[data[3] + 6:]
        # CheckData 的規則: 除最後一位元組外總和為 0xFF, 結尾 0x0A
        if sum(frame[:-1]) & 0xFF == 0xFF and frame[-1] == 0x0A and frame[1] in addresses and frame[4] == 0x01:
            text = b"DR-%d" % frame[1]
            reply = bytes([0xAB, frame[2], frame[1], len(text) + 1, 0x01]) + text
            os.write(master, reply + bytes([~sum(reply) & 0xFF, 0x0A]))
