"""Stand-in for the kiosk's HTTP hosts, for tests and runs on this machine: the image upload API
(UploadImageAsync posts {"Base64Image", "FileName"}) and the Telegram Bot API's sendMessage
(LogHandler's alerts). It records what it receives under --dir:
  uploads/<FileName>.jpg    the decoded image of each upload
  telegram.jsonl            one JSON line per message: the token, chat_id, parse_mode and text

    /usr/bin/python3 stubs/http/server.py --port 18080 --dir /tmp/http
"""
import argparse
import base64
import json
import os
import re
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

lock = threading.Lock()
message_id = 0


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        telegram = re.fullmatch(r"/bot([^/]+)/sendMessage", self.path)
        try:
            data = json.loads(body or b"{}")
            if telegram:
                self.send_json(200, record_message(telegram.group(1), data))
            elif self.path.endswith("/uploadImage"):
                record_upload(data)
                self.send_json(200, {"success": True})
            else:
                self.send_json(404, {"error": "unknown path " + self.path})
        except (ValueError, KeyError) as error:
            self.send_json(400, {"ok": False, "error_code": 400, "description": str(error)})

    def send_json(self, status, value):
        payload = json.dumps(value).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, *args):
        pass


def record_message(token, data):
    """Appends the message to telegram.jsonl and answers as the Bot API does: the sent Message."""
    global message_id
    with lock:
        message_id += 1
        line = {"token": token, "chat_id": data["chat_id"], "parse_mode": data.get("parse_mode"), "text": data["text"]}
        with open(os.path.join(args.dir, "telegram.jsonl"), "a", encoding="utf-8") as f:
            f.write(json.dumps(line, ensure_ascii=False) + "\n")
        chat = str(data["chat_id"])
        chat_id = int(chat) if chat.lstrip("-").isdigit() else -message_id
        return {"ok": True, "result": {"message_id": message_id, "date": int(time.time()),
                                       "chat": {"id": chat_id, "type": "group", "title": chat},
                                       "text": data["text"]}}


def record_upload(data):
    name = os.path.basename(data["FileName"])
    image = base64.b64decode(data["Base64Image"], validate=True)
    os.makedirs(os.path.join(args.dir, "uploads"), exist_ok=True)
    with open(os.path.join(args.dir, "uploads", name + ".jpg"), "wb") as f:
        f.write(image)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--dir", required=True)
    args = parser.parse_args()
    os.makedirs(args.dir, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
