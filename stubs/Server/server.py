#!/usr/bin/env python3
"""Stand-in for the tool's server, on 127.0.0.1: notices and tool version (information.json),
a download for the speed test, the result exchange of the ict-shindan:// start (<rnd>.json, the
presigned PUT upload, the result page) and the auth, my-page and registration pages.

    python3 server.py [--port 18080] [--data DIR]

DIR holds information.json and coop.json (read at each request, so they can be edited while the
server runs); uploads are stored in DIR/uploads."""
import argparse
import html
import json
import os
import re
import secrets
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

SPEEDTEST_SIZE = 4 * 1024 * 1024


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body, content_type="application/json; charset=utf-8"):
        data = body if isinstance(body, bytes) else body.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def page(self, title, body):
        self.send(200, f"<!DOCTYPE html><html lang=\"ja\"><head><meta charset=\"utf-8\"><title>{title}</title></head>"
                       f"<body><h1>{title}</h1>{body}</body></html>", "text/html; charset=utf-8")

    def read_data(self, name):
        with open(os.path.join(self.server.data, name), encoding="utf-8") as f:
            return f.read()

    def upload_path(self, uid, timestamp):
        return os.path.join(self.server.data, "uploads", f"{uid}_{timestamp}.json")

    def do_GET(self):
        path = self.path.split("?")[0]
        coop = re.fullmatch(r"/coop/([^/]+)\.json", path)
        result = re.fullmatch(r"/result/(\w+)/(\d+)", path)
        if path == "/information.json":
            self.send(200, self.read_data("information.json"))
        elif path == "/speedtest.bin":
            self.send(200, secrets.token_bytes(SPEEDTEST_SIZE), "application/octet-stream")
        elif coop:
            account = json.loads(self.read_data("coop.json")).get(coop.group(1))
            if account is None:
                self.send(404, json.dumps({"message": "not found"}))
                return
            uid = secrets.token_hex(8)
            timestamp = datetime.now().strftime("%Y%m%d%H%M%S")
            self.server.expected[(uid, timestamp)] = secrets.token_hex(16)
            host = f"http://127.0.0.1:{self.server.server_port}"
            self.send(200, json.dumps({
                "presigned": f"{host}/upload/{uid}/{timestamp}?signature={self.server.expected[(uid, timestamp)]}",
                "uid": uid, "timestamp": timestamp,
                "hibpErrorFlg": account["hibpErrorFlg"], "hibp": account["hibp"]}, ensure_ascii=False))
        elif result:
            try:
                with open(self.upload_path(*result.groups()), encoding="utf-8-sig") as f:
                    stored = json.load(f)
            except OSError:
                self.send(404, "<p>診断結果が見つかりません。</p>", "text/html; charset=utf-8")
                return
            rows = "".join(f"<tr><td>{r['id']}</td><td>{html.escape(r['evaluation'])}</td></tr>"
                           for r in stored["Data"]["DiagnosisResult"]["results"])
            leaks = "".join(f"<li>{html.escape(l['ServiceName'])} ({html.escape(l['LeakDate'])})</li>"
                            for l in stored["Data"]["SecurityInfo"]["MailLeak"])
            self.page("診断結果", f"<table><tr><th>ID</th><th>評価</th></tr>{rows}</table><h2>漏洩</h2><ul>{leaks}</ul>")
        elif path in ("/auth", "/mypage"):
            self.page("マイページ", "<p>ログインすると診断結果とアドバイスを確認できます。</p>")
        elif path == "/regist":
            self.page("ユーザー登録", "<p>ユーザー登録の画面です。</p>")
        elif path == "/download":
            self.page("ダウンロード", "<p>最新版のセルフ診断ツールをダウンロードできます。</p>")
        else:
            self.send(404, json.dumps({"message": "not found"}))

    def do_PUT(self):
        upload = re.fullmatch(r"/upload/(\w+)/(\d+)\?signature=(\w+)", self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        if not upload or self.server.expected.get(upload.group(1, 2)) != upload.group(3):
            self.send(403, json.dumps({"message": "signature does not match"}))
            return
        os.makedirs(os.path.join(self.server.data, "uploads"), exist_ok=True)
        with open(self.upload_path(*upload.group(1, 2)), "wb") as f:
            f.write(body)
        self.send(200, "")


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=18080)
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.data = args.data
    server.expected = {}
    server.serve_forever()


if __name__ == "__main__":
    main()
