# Stand-in for a mail server: a small SMTP receiver on this machine for the Email rules.
# Usage: python3 smtp.py <port> <folder>; each message received is written to <folder>/<n>.eml.
import os, socketserver, sys

port, folder = int(sys.argv[1]), sys.argv[2]
os.makedirs(folder, exist_ok=True)


class Session(socketserver.StreamRequestHandler):
    def say(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.say("220 localhost ready")
        while True:
            line = self.rfile.readline().decode(errors="replace").strip()
            if not line:
                return
            verb = line[:4].upper()
            if verb == "EHLO" or verb == "HELO":
                self.say("250 localhost")
            elif verb == "DATA":
                self.say("354 end with .")
                lines = []
                while True:
                    l = self.rfile.readline()
                    if not l or l.rstrip(b"\r\n") == b".":
                        break
                    lines.append(l)
                n = len(os.listdir(folder)) + 1
                with open(os.path.join(folder, "%d.eml" % n), "wb") as f:
                    f.writelines(lines)
                self.say("250 queued")
            elif verb == "QUIT":
                self.say("221 bye")
                return
            else:
                self.say("250 ok")


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", port), Session).serve_forever()
