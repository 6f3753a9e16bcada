#!/usr/bin/env python3
"""Stand-in for the launcher's resource mirror, its DNS-over-HTTPS resolver and the analytics
collector (none of these hosts is reachable here). Serves DIR on 127.0.0.1:PORT and adds:
  GET  /resolve?name=H&type=A  DoH JSON API: *.example hosts -> 127.0.0.1, others -> {"Status":3}
  POST /mp/collect             appends the body as one line to the log file, answers 204
Usage: serve.py [--dir DIR] [--port 8765] [--log FILE]"""
import argparse, json, os, subprocess, sys
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
# DNS table: host suffix -> address.
HOSTS = {".example": "127.0.0.1"}


def resolve(name):
    host = name.rstrip(".").lower()
    for suffix, address in HOSTS.items():
        if host.endswith(suffix):
            return {"Status": 0, "Answer": [{"name": host + ".", "type": 1, "TTL": 300, "data": address}]}
    return {"Status": 3}


class Handler(SimpleHTTPRequestHandler):
    log_path = None

    def log_message(self, *args):
        pass

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/resolve":
            return super().do_GET()
        name = parse_qs(url.query).get("name", [""])[0]
        body = json.dumps(resolve(name)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/dns-json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        if urlsplit(self.path).path != "/mp/collect":
            return self.send_error(404)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        with open(self.log_path, "ab") as f:
            f.write(body.replace(b"\n", b" ") + b"\n")
        self.send_response(204)
        self.end_headers()


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--dir", default=os.path.join(HERE, "www"))
    ap.add_argument("--port", type=int, default=8765)
    ap.add_argument("--log")
    a = ap.parse_args()
    root = os.path.abspath(a.dir)
    if not os.path.isdir(root):
        subprocess.run([sys.executable, os.path.join(HERE, "make_content.py"), "--out", root], check=True)
    Handler.log_path = a.log or os.path.join(os.path.dirname(root), "analytics.log")
    server = ThreadingHTTPServer(("127.0.0.1", a.port), partial(Handler, directory=root))
    print(f"mirror: http://127.0.0.1:{a.port} serving {root}, analytics -> {Handler.log_path}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
