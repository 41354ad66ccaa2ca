#!/usr/bin/env python3
# Stands in on 127.0.0.1 for the services OneNoteAction uses: the Microsoft-account sign-in
# (/oauth20_authorize.srf redirects to its redirect_uri with #access_token=<a new token>; that
# address, /oauth20_desktop.srf, is a blank page), the token check (GET /v5.0/me?access_token=...)
# and OneNote's page upload (multipart POST /api/v1.0/me/notes/pages, Authorization: Bearer <token>).
# Only tokens it issued are taken. Each page goes into a folder of its own (1, 2, ...) under the
# storage folder: one file per part, named as the part (Presentation is the page's HTML).
#   usage: onenote_server.py PORT STORAGE_DIR
import json, os, re, sys, threading, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

lock = threading.Lock()
tokens = set()


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def reply(self, code, body='', headers=(), ctype='application/json'):
        data = body.encode('utf-8')
        self.send_response(code)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlparse(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path == '/oauth20_authorize.srf':
            token = uuid.uuid4().hex
            tokens.add(token)
            return self.reply(302, '', [('Location', '%s#access_token=%s&token_type=bearer&expires_in=3600'
                                         % (args['redirect_uri'], token))])
        if url.path == '/oauth20_desktop.srf':
            return self.reply(200, '<html><body></body></html>', ctype='text/html')
        if url.path == '/v5.0/me':
            if args.get('access_token') not in tokens:
                return self.reply(401, '{"error": {"code": "request_token_invalid"}}')
            return self.reply(200, '{"id": "1", "name": "OneNote user"}')
        self.reply(404)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        if urlparse(self.path).path != '/api/v1.0/me/notes/pages':
            return self.reply(404)
        if (self.headers.get('Authorization') or '')[len('Bearer '):] not in tokens:
            return self.reply(401, '{"error": {"code": "40001", "message": "The request does not contain a valid authentication token."}}')
        boundary = re.search(r'boundary="?([^";]+)', self.headers.get('Content-Type')).group(1).encode()
        with lock:
            page = str(len(os.listdir(storage)) + 1)
            os.makedirs(os.path.join(storage, page))
        # Between the first delimiter and the closing one: each part is CRLF, headers, CRLF CRLF,
        # its data and the CRLF that belongs to the next delimiter.
        for part in data.split(b'--' + boundary)[1:-1]:
            head, _, content = part[2:].partition(b'\r\n\r\n')
            name = re.search(rb'name="([^"]+)"', head).group(1).decode()
            with open(os.path.join(storage, page, os.path.basename(name)), 'wb') as f:
                f.write(content[:-2])
        self.reply(201, json.dumps({'id': page}))


if __name__ == '__main__':
    port, storage = int(sys.argv[1]), os.path.abspath(sys.argv[2])
    os.makedirs(storage, exist_ok=True)
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
