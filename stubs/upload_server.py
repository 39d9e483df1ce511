#!/usr/bin/python3
"""Stand-in for the upload server (tokenrequest.mvc, uploadrequest.mvc and its FTP side).

The real upload server cannot be had, so this small working replacement takes its place for
runs and tests on 127.0.0.1. Point the settings UserAuthorizeURL, FileAuthorizeURL and
UploadUrlBase at it:
    http://127.0.0.1:<http-port>/UP/tokenrequest.mvc
    http://127.0.0.1:<http-port>/UP/uploadrequest.mvc
    ftp://127.0.0.1:<ftp-port>/www

HTTP (form posts):
  tokenrequest.mvc   pmid, pswd   -> <UserToken><Code>PASS</Code><Token>..</Token></UserToken>
                                     <UserToken><Code>Waiting</Code><WaitingTime>minutes</WaitingTime></UserToken>
                                     <UserToken><Code>FAIL</Code><Message>..</Message></UserToken>
  uploadrequest.mvc  token, fileid -> <FileToken><Code>PASS|Received|ReceivedAndProcessed|FAIL</Code>
                                       <Token>..</Token><Message>..</Message></FileToken>
  A file not yet uploaded gets a new file token (PASS); once its upload has arrived it is Received,
  and ReceivedAndProcessed after the processing delay.
FTP: the program's FTP user stores each upload as www/<file token>.

Needs Debian's python3-pyftpdlib; run it with /usr/bin/python3.
"""
import argparse
import math
import os
import threading
import time
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs
from xml.sax.saxutils import escape

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class State:
    """What the server knows: user tokens, file tokens and the time each upload arrived."""

    def __init__(self, user, password, busy_seconds, delay_seconds):
        self.user = user
        self.password = password
        self.busy_until = time.time() + busy_seconds
        self.delay = delay_seconds
        self.user_tokens = set()
        self.file_by_token = {}   # file token -> file id
        self.token_by_file = {}   # file id -> current file token
        self.arrived = {}         # file id -> time its upload arrived
        self.lock = threading.Lock()

    def user_token(self, user, password):
        with self.lock:
            if user != self.user or password != self.password:
                return "FAIL", {"Message": "Invalid user name or password"}
            remaining = self.busy_until - time.time()
            if remaining > 0:
                return "Waiting", {"WaitingTime": str(max(1, math.ceil(remaining / 60)))}
            token = uuid.uuid4().hex
            self.user_tokens.add(token)
            return "PASS", {"Token": token}

    def file_token(self, user_token, file_id):
        with self.lock:
            if user_token not in self.user_tokens:
                return "FAIL", {"Message": "Invalid user token"}
            if not file_id:
                return "FAIL", {"Message": "Missing file id"}
            arrived = self.arrived.get(file_id)
            if arrived is None:
                token = uuid.uuid4().hex
                self.file_by_token[token] = file_id
                self.token_by_file[file_id] = token
                return "PASS", {"Token": token, "Message": "Upload " + file_id}
            if time.time() - arrived >= self.delay:
                return "ReceivedAndProcessed", {"Message": file_id + " processed"}
            return "Received", {"Message": file_id + " is being processed"}

    def upload_arrived(self, file_token):
        with self.lock:
            file_id = self.file_by_token.get(file_token)
            if file_id is not None and self.token_by_file.get(file_id) == file_token:
                self.arrived[file_id] = time.time()


def answer(root, code, values):
    parts = "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in values.items())
    return "<%s><Code>%s</Code>%s</%s>" % (root, code, parts, root)


def make_http_handler(state):
    class Handler(BaseHTTPRequestHandler):
        def do_POST(self):
            length = int(self.headers.get("Content-Length", 0))
            form = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode("utf-8")).items()}
            if self.path.endswith("/UP/tokenrequest.mvc"):
                body = answer("UserToken", *state.user_token(form.get("pmid", ""), form.get("pswd", "")))
            elif self.path.endswith("/UP/uploadrequest.mvc"):
                body = answer("FileToken", *state.file_token(form.get("token", ""), form.get("fileid", "")))
            else:
                self.send_error(404)
                return
            data = body.encode("utf-8")
            self.send_response(200)
            self.send_header("Content-Type", "text/xml; charset=utf-8")
            self.send_header("Content-Length", str(len(data)))
            self.end_headers()
            self.wfile.write(data)

        def log_message(self, format, *args):
            pass

    return Handler


def make_ftp_handler(state, root, ftp_user, ftp_password):
    authorizer = DummyAuthorizer()
    authorizer.add_user(ftp_user, ftp_password, root, perm="elradfmw")

    class Handler(FTPHandler):
        def on_file_received(self, file):
            state.upload_arrived(os.path.basename(file))

    Handler.authorizer = authorizer
    return Handler


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--http-port", type=int, required=True)
    parser.add_argument("--ftp-port", type=int, required=True)
    parser.add_argument("--user", required=True, help="the upload server's user name")
    parser.add_argument("--password", required=True, help="the upload server's password")
    parser.add_argument("--ftp-user", default="transfer")
    parser.add_argument("--ftp-password", default="<FTP_PASSWORD>")
    parser.add_argument("--root", required=True, help="folder that holds www/")
    parser.add_argument("--busy", type=float, default=0, help="seconds from start during which user tokens are Waiting")
    parser.add_argument("--delay", type=float, default=0, help="seconds from an upload's arrival to ReceivedAndProcessed")
    args = parser.parse_args()

    os.makedirs(os.path.join(args.root, "www"), exist_ok=True)
    state = State(args.user, args.password, args.busy, args.delay)
    ftp = FTPServer(("127.0.0.1", args.ftp_port), make_ftp_handler(state, args.root, args.ftp_user, args.ftp_password))
    threading.Thread(target=ftp.serve_forever, daemon=True).start()
    ThreadingHTTPServer(("127.0.0.1", args.http_port), make_http_handler(state)).serve_forever()


if __name__ == "__main__":
    main()
