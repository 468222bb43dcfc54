# Stand-in for the data server that the program talks to under its "Server" setting (AppServer).
# It is not the real server: it keeps what is uploaded and serves the files that a test or a try
# put in its folder.
#   python3 stubs/server.py <port> <folder>
#   c.aspx?Modal=A&uploadId=..&blen=N   upload: body = N bytes of header (fields split by 0x16:
#                                       user, file name, server name, position, length) + file
#                                       bytes; stored as <folder>/upload/<uploadId>/<file name>;
#                                       answers "<file name>|upload/<uploadId>"
#   p.aspx?...&uploadId=..              progress of that upload: "<file>|<uploadId>|<length>|<received>"
#   c.aspx?Modal=E  (names, dtype)      the uploaded files named are there: "1", else "-1"
#   x.aspx (uid, index)                 serves <folder>/x/<index>.db, else "-1"
#   z.aspx (uid, dir)                   serves <folder>/z/<dir>.zip, else "-1"
#   g.asmx?uid=..&vn=..&type=..         <folder>/g/upgrade.txt holds "version 0x16 text 0x16 file": answered
#                                       URL-encoded when its version is newer than vn, else "-1"
#   Default.aspx?...&cs=1               a request sent on by ehaiajax: logged in <folder>/requests.log,
#                                       answered with <folder>/Default.aspx, else "-1"
#   t.asmx?type=sbData                  a report for the reporting platform (AneSMS.SendMsg, unencrypted):
#                                       XML whose <UserInfo><item username pwd> is an account of
#                                       <folder>/t/accounts.txt ("name pwd" lines) is kept as
#                                       <folder>/t/sbData/<n>.xml and answered "1", else "0"
#   t.asmx?type=dataToNew               a base64 zip, kept as <folder>/t/dataToNew/<n>.zip, answered "1"
#   anything else                       "ok" (the connectivity check)
import base64
import html
import os
import re
import sys
import threading
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SEP = "\x16"
progress = {}
lock = threading.Lock()


def version(v):
    try:
        return tuple(int(p) for p in (v.replace("+", " ").split() or [""])[0].split("."))
    except ValueError:
        return ()


class Handler(BaseHTTPRequestHandler):
    def log_message(self, *args):
        pass

    def body(self):
        if self.headers.get("Transfer-Encoding", "").lower() == "chunked":
            data = b""
            while True:
                size = int(self.rfile.readline().split(b";")[0].strip() or b"0", 16)
                if size == 0:
                    self.rfile.readline()
                    return data
                data += self.rfile.read(size)
                self.rfile.readline()
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def answer(self, data, code=200):
        if isinstance(data, str):
            data = data.encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def serve(self, path):
        if os.path.isfile(path):
            with open(path, "rb") as f:
                self.answer(f.read())
        else:
            self.answer("-1")

    def do_GET(self):
        self.handle_request(b"")

    def do_POST(self):
        self.handle_request(self.body())

    def handle_request(self, body):
        url = urllib.parse.urlparse(self.path)
        page = os.path.basename(url.path).lower()
        q = {k: v[0] for k, v in urllib.parse.parse_qs(url.query, keep_blank_values=True).items()}
        root = self.server.root
        if page == "c.aspx" and q.get("Modal") == "A":
            blen = int(q.get("blen", "0"))
            head = body[:blen].decode("utf-8").split(SEP)
            name = os.path.basename(urllib.parse.unquote_plus(head[1]))
            upload = q.get("uploadId", "")
            folder = os.path.join(root, "upload", os.path.basename(upload))
            os.makedirs(folder, exist_ok=True)
            with open(os.path.join(folder, name), "wb") as f:
                f.write(body[blen:])
            with lock:
                progress[upload] = (name, head[4], len(body) - blen)
            self.answer(name + "|upload/" + upload)
        elif page == "p.aspx":
            with lock:
                name, total, got = progress.get(q.get("uploadId", ""), ("", "0", 0))
            self.answer("%s|%s|%s|%d" % (name, q.get("uploadId", ""), total, got))
        elif page == "c.aspx" and q.get("Modal") == "E":
            form = urllib.parse.parse_qs(body.decode("utf-8"))
            names = [n for n in form.get("names", [""])[0].split("|") if n]
            found = [n for n in names if any(os.path.isfile(os.path.join(d, n)) for d, _, _ in os.walk(os.path.join(root, "upload")))]
            self.answer("1" if names and len(found) == len(names) else "-1")
        elif page in ("x.aspx", "z.aspx"):
            form = {k: v[0] for k, v in urllib.parse.parse_qs(body.decode("utf-8")).items()}
            if page == "x.aspx":
                self.serve(os.path.join(root, "x", os.path.basename(form.get("index", "")) + ".db"))
            else:
                self.serve(os.path.join(root, "z", os.path.basename(form.get("dir", "")) + ".zip"))
        elif page == "g.asmx":
            path = os.path.join(root, "g", "upgrade.txt")
            text = open(path, encoding="utf-8").read().strip() if os.path.isfile(path) else ""
            newer = text and version(text.split(SEP)[0]) > version(q.get("vn", ""))
            self.answer(urllib.parse.quote_plus(text) if newer else "-1")
        elif page == "default.aspx":
            # a request the program sends on to the server (cs=1): logged, and answered with the
            # file of that name in the folder
            with open(os.path.join(root, "requests.log"), "a", encoding="utf-8") as log:
                log.write(self.command + " " + self.path + " " + body.decode("utf-8") + "\n")
            self.serve(os.path.join(root, "Default.aspx"))
        elif page == "t.asmx":
            kind = os.path.basename(q.get("type", ""))
            text = body.decode("utf-8")
            if kind == "sbData":
                user = re.search(r'<UserInfo><item username="([^"]*)" pwd="([^"]*)"', text)
                path = os.path.join(root, "t", "accounts.txt")
                accounts = [tuple(line.split()) for line in open(path, encoding="utf-8")] if os.path.isfile(path) else []
                if not user or tuple(map(html.unescape, user.groups())) not in accounts:
                    self.answer("0")
                    return
                data, ext = body, ".xml"
            else:
                data, ext = base64.b64decode(text), ".zip"
            folder = os.path.join(root, "t", kind)
            os.makedirs(folder, exist_ok=True)
            with lock:
                with open(os.path.join(folder, "%d%s" % (len(os.listdir(folder)) + 1, ext)), "wb") as f:
                    f.write(data)
            self.answer("1")
        else:
            self.answer("ok")


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    server.root = sys.argv[2]
    server.serve_forever()
