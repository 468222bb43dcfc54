#!/usr/bin/env python3
"""Stand-in for a GSM modem on a serial port (a device that is not here).

It opens a pseudo-terminal pair, links the port the program opens to PORT, and answers the AT
commands that 007's SMS sends: AT, AT+CMGF, AT+CNUM, AT+CMGS (PDU, ended by Ctrl-Z), AT+CMGL,
AT+CMGR, AT+CMGD. Every PDU that is sent is appended as a line to SENT. A file NAME.pdu dropped
into INBOX (one PDU per line) is stored as unread messages in the SIM and announced with +CMTI,
as a network delivery would be.

Usage: gsm_modem.py PORT SENT INBOX
"""
import os
import re
import sys
import time
import tty

port, sent_path, inbox = sys.argv[1], sys.argv[2], sys.argv[3]
# Commands are echoed as a modem does by default (ATE1); what it receives is logged on stderr.
master, slave = os.openpty()
tty.setraw(slave)
if os.path.lexists(port):
    os.remove(port)
os.symlink(os.ttyname(slave), port)
os.makedirs(inbox, exist_ok=True)
os.set_blocking(master, False)

sim = {}          # index -> [status, pdu]; status 0 unread, 1 read
next_index = 1
buffer = b""
pending_length = None


def reply(text):
    os.write(master, text.encode())


def tpdu_length(pdu):
    return len(pdu) // 2 - (int(pdu[:2], 16) + 1)


def command(line):
    global pending_length
    sys.stderr.write("<< %r\n" % line)
    sys.stderr.flush()
    if line == "AT" or line.startswith("AT+CMGF") or line.startswith("ATE"):
        reply("\r\nOK\r\n")
    elif line == "AT+CNUM":
        reply('\r\n+CNUM: "","+8613800000000",145\r\n\r\nOK\r\n')
    elif line.startswith("AT+CMGS="):
        pending_length = int(line.split("=")[1])
        reply("\r\n> ")
    elif line.startswith("AT+CMGL"):
        out = ""
        for index in sorted(sim):
            status, pdu = sim[index]
            if status == 0:
                out += "\r\n+CMGL: %d,0,,%d\r\n%s" % (index, tpdu_length(pdu), pdu)
                sim[index][0] = 1
        reply(out + "\r\n\r\nOK\r\n")
    elif line.startswith("AT+CMGR="):
        index = int(line.split("=")[1])
        if index in sim:
            sim[index][0] = 1
            reply("\r\n+CMGR: 0,,%d\r\n%s\r\n\r\nOK\r\n" % (tpdu_length(sim[index][1]), sim[index][1]))
        else:
            reply("\r\n+CMS ERROR: 321\r\n")
    elif line.startswith("AT+CMGD="):
        sim.pop(int(line.split("=")[1]), None)
        reply("\r\nOK\r\n")
    elif line:
        reply("\r\nERROR\r\n")


while True:
    for name in sorted(os.listdir(inbox)):
        if name.endswith(".pdu"):
            path = os.path.join(inbox, name)
            with open(path) as f:
                pdus = [l.strip() for l in f if l.strip()]
            os.remove(path)
            for pdu in pdus:
                sim[next_index] = [0, pdu]
                reply('\r\n+CMTI: "SM",%d\r\n' % next_index)
                next_index += 1
    try:
        data = os.read(master, 4096)
        os.write(master, data.replace(b"\x1a", b""))     # echo, as a modem does by default (ATE1)
        buffer += data
    except (BlockingIOError, OSError):
        time.sleep(0.05)
        continue
    while True:
        if pending_length is not None:
            if b"\x1a" not in buffer:
                break
            pdu, buffer = buffer.split(b"\x1a", 1)
            with open(sent_path, "a") as f:
                f.write(re.sub(r"\s", "", pdu.decode()) + "\n")
            pending_length = None
            reply("\r\n+CMGS: 1\r\n\r\nOK\r\n")
        elif b"\r" in buffer:
            line, buffer = buffer.split(b"\r", 1)
            command(line.decode(errors="replace").strip())
        else:
            break
