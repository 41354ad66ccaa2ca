#!/usr/bin/env python3
# Stands in for the Google Drive v3 service on 127.0.0.1: the calls GoogleDriveAction makes
# (files.list of folders by name and parent, files.create of folders, resumable media upload). Folders
# become directories and uploaded files are stored under the storage folder given, so
# "root/Scans/page1.pdf" is what the action uploaded to folder Scans.
#   usage: drive_server.py PORT STORAGE_DIR
import gzip, json, os, re, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs

FOLDER = 'application/vnd.google-apps.folder'
lock = threading.Lock()
items = {}      # id -> {'id','name','mimeType','parents'}
uploads = {}    # upload id -> (metadata, bytearray)
counter = [0]


def new_id():
    counter[0] += 1
    return 'id%06d' % counter[0]


def path_of(folder_id):
    if folder_id == 'root':
        return storage
    item = items.get(folder_id)
    if item is None or item['mimeType'] != FOLDER:
        raise KeyError(folder_id)
    return os.path.join(path_of(item['parents'][0]), item['name'])


def parse_query(q):
    """Supports the folder query the action sends: mimeType, trashed and an optional name and parent."""
    if "mimeType = '%s'" % FOLDER not in q:
        raise ValueError(q)
    m = re.search(r"name = '((?:[^'\\]|\\.)*)'", q)
    p = re.search(r"'(\w+)' in parents", q)
    return (re.sub(r'\\(.)', r'\1', m.group(1)) if m else None), (p.group(1) if p else None)


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        sys.stderr.write((args[0] % args[1:]) + '\n') if os.environ.get('DRIVE_LOG') else None

    def reply(self, code, body=None, headers=()):
        data = json.dumps(body).encode() if body is not None else b''
        self.send_response(code)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header('Content-Type', 'application/json; charset=UTF-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, code, message):
        self.reply(code, {'error': {'code': code, 'message': message, 'errors': [{'message': message}]}})

    def body(self):
        data = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        return gzip.decompress(data) if self.headers.get('Content-Encoding') == 'gzip' else data

    def authorized(self):
        if not (self.headers.get('Authorization') or '').startswith('Bearer '):
            self.body()
            self.error(401, 'Login Required')
            return False
        return True

    def create(self, meta, content=None):
        parents = meta.get('parents') or ['root']
        folder = path_of(parents[0])
        item = {'id': new_id(), 'name': meta['name'], 'mimeType': meta.get('mimeType') or '', 'parents': parents}
        if item['mimeType'] == FOLDER:
            os.makedirs(os.path.join(folder, item['name']), exist_ok=True)
        else:
            with open(os.path.join(folder, item['name']), 'wb') as f:
                f.write(content or b'')
        items[item['id']] = item
        return {'id': item['id'], 'name': item['name'], 'mimeType': item['mimeType']}

    def do_GET(self):
        if not self.authorized():
            return
        url = urlparse(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        if url.path != '/drive/v3/files':
            return self.error(404, 'Not Found')
        try:
            name, parent = parse_query(args.get('q', ''))
        except ValueError:
            return self.error(400, 'Invalid query')
        with lock:
            found = [i for i in items.values() if i['mimeType'] == FOLDER and (name is None or i['name'] == name) and (parent is None or parent in i['parents'])]
        start = int(args.get('pageToken') or 0)
        size = int(args.get('pageSize') or 100)
        page = found[start:start + size]
        result = {'files': [{'id': i['id'], 'name': i['name']} for i in page]}
        if start + size < len(found):
            result['nextPageToken'] = str(start + size)
        self.reply(200, result)

    def do_POST(self):
        if not self.authorized():
            return
        url = urlparse(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        meta = json.loads(self.body() or b'{}')
        try:
            with lock:
                if url.path == '/drive/v3/files':
                    return self.reply(200, self.create(meta))
                if url.path == '/upload/drive/v3/files' and args.get('uploadType') == 'resumable':
                    path_of((meta.get('parents') or ['root'])[0])
                    upload_id = new_id()
                    uploads[upload_id] = (meta, bytearray())
                    location = 'http://%s/upload/drive/v3/files?uploadType=resumable&upload_id=%s' % (self.headers.get('Host'), upload_id)
                    return self.reply(200, None, [('Location', location)])
        except KeyError:
            return self.error(404, 'File not found')
        self.error(404, 'Not Found')

    def do_PUT(self):
        url = urlparse(self.path)
        args = {k: v[0] for k, v in parse_qs(url.query).items()}
        data = self.body()
        with lock:
            if args.get('upload_id') not in uploads:
                return self.error(404, 'Upload not found')
            meta, received = uploads[args['upload_id']]
            m = re.match(r'bytes (\d+)-(\d+)/(\d+|\*)|bytes \*/(\d+)', self.headers.get('Content-Range') or '')
            if m is None:
                return self.error(400, 'Bad Content-Range')
            if m.group(1) is not None:
                received[int(m.group(1)):int(m.group(2)) + 1] = data
                total = None if m.group(3) == '*' else int(m.group(3))
            else:
                total = int(m.group(4))
            if total is not None and len(received) >= total:
                del uploads[args['upload_id']]
                return self.reply(200, self.create(meta, bytes(received)))
        self.reply(308, None, [('Range', 'bytes=0-%d' % (len(received) - 1))])


if __name__ == '__main__':
    port, storage = int(sys.argv[1]), os.path.abspath(sys.argv[2])
    os.makedirs(storage, exist_ok=True)
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
