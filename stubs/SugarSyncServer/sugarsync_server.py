#!/usr/bin/env python3
# Stands in for the SugarSync REST service on 127.0.0.1: the calls SugarSyncAction makes
# (authorization, user, folder contents, create folder or file, file data upload, delete).
# The two base folders are directories magicBriefcase/ and webArchive/ under the storage folder
# given; sub-folders and uploaded files are stored below them as they are named.
#   usage: sugarsync_server.py PORT STORAGE_DIR USERNAME PASSWORD
import os, re, sys, threading, uuid
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlparse, parse_qs
from xml.sax.saxutils import escape

lock = threading.Lock()
folders = {}   # id -> directory
files = {}     # id -> (path, media type)
tokens = set()


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def reply(self, code, body='', headers=()):
        data = body.encode('utf-8')
        self.send_response(code)
        for k, v in headers:
            self.send_header(k, v)
        self.send_header('Content-Type', 'application/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def base(self):
        return 'http://%s' % self.headers.get('Host')

    def body(self):
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def route(self):
        """Returns (kind, id, rest) for /folder/<id>/..., /file/<id>/... after checking the token."""
        url = urlparse(self.path)
        parts = [p for p in url.path.split('/') if p]
        if self.headers.get('Authorization') not in tokens:
            return None
        if len(parts) >= 2 and parts[0] in ('folder', 'file'):
            return parts[0], parts[1], parts[2:], {k: v[0] for k, v in parse_qs(url.query).items()}
        return ('other', None, parts, {})

    def file_xml(self, fid):
        path, media = files[fid]
        uri = '%s/file/%s' % (self.base(), fid)
        return ('<file><displayName>%s</displayName><ref>%s</ref><size>%d</size><mediaType>%s</mediaType>'
                '<fileData>%s/data</fileData></file>') % (escape(os.path.basename(path)), uri, os.path.getsize(path), escape(media), uri)

    def do_POST(self):
        data = self.body()
        if urlparse(self.path).path == '/authorization':
            req = ET.fromstring(data)
            if req.findtext('username') != user or req.findtext('password') != password:
                return self.reply(401, '<error>Authorization failed</error>')
            token = '%s/authorization/%s' % (self.base(), uuid.uuid4().hex)
            tokens.add(token)
            return self.reply(201, '', [('Location', token)])
        r = self.route()
        if r is None:
            return self.reply(401)
        kind, rid, rest, _ = r
        with lock:
            if kind == 'folder' and rid in folders and not rest:
                req = ET.fromstring(data)
                name = req.findtext('displayName')
                nid = uuid.uuid4().hex
                if req.tag == 'folder':
                    os.makedirs(os.path.join(folders[rid], name), exist_ok=True)
                    folders[nid] = os.path.join(folders[rid], name)
                    return self.reply(201, '', [('Location', '%s/folder/%s' % (self.base(), nid))])
                path = os.path.join(folders[rid], name)
                open(path, 'wb').close()
                files[nid] = (path, req.findtext('mediaType') or '')
                return self.reply(201, '', [('Location', '%s/file/%s' % (self.base(), nid))])
            if kind == 'file' and rid in files and rest == ['data']:
                # A new version of the file's data: its upload address.
                return self.reply(201, '', [('Location', '%s/file/%s' % (self.base(), rid))])
        self.reply(404)

    def do_GET(self):
        if urlparse(self.path).path == '/user':
            if self.headers.get('Authorization') not in tokens:
                return self.reply(401)
            return self.reply(200, '<user><username>%s</username><magicBriefcase>%s/folder/magicBriefcase</magicBriefcase>'
                              '<webArchive>%s/folder/webArchive</webArchive></user>' % (escape(user), self.base(), self.base()))
        r = self.route()
        if r is None:
            return self.reply(401)
        kind, rid, rest, args = r
        with lock:
            if kind == 'folder' and rid in folders and rest == ['contents']:
                kind_filter = args.get('type')
                entries = []
                if kind_filter in (None, 'folder'):
                    entries += ['<collection type="folder"><displayName>%s</displayName><ref>%s/folder/%s</ref></collection>'
                                % (escape(os.path.basename(d)), self.base(), i) for i, d in folders.items() if os.path.dirname(d) == folders[rid]]
                if kind_filter in (None, 'file'):
                    entries += [self.file_xml(i) for i, (p, _) in files.items() if os.path.dirname(p) == folders[rid]]
                start, count = int(args.get('start', 0)), int(args.get('max', 500))
                page = entries[start:start + count]
                more = 'true' if start + count < len(entries) else 'false'
                return self.reply(200, '<collectionContents start="%d" hasMore="%s" end="%d">%s</collectionContents>'
                                  % (start, more, start + len(page), ''.join(page)))
            if kind == 'file' and rid in files and not rest:
                return self.reply(200, self.file_xml(rid))
        self.reply(404)

    def do_PUT(self):
        r = self.route()
        data = self.body()
        if r is None:
            return self.reply(401)
        kind, rid, rest, _ = r
        with lock:
            if kind == 'file' and rid in files and rest == ['data']:
                m = re.match(r'bytes=(\d+)-', self.headers.get('Range') or '')
                offset = int(m.group(1)) if m else 0
                with open(files[rid][0], 'r+b') as f:
                    f.truncate(offset)
                    f.seek(offset)
                    f.write(data)
                return self.reply(204)
        self.reply(404)

    def do_DELETE(self):
        r = self.route()
        if r is None:
            return self.reply(401)
        kind, rid, rest, _ = r
        with lock:
            if kind == 'file' and rid in files and not rest:
                os.remove(files.pop(rid)[0])
                return self.reply(204)
        self.reply(404)


if __name__ == '__main__':
    port, storage, user, password = int(sys.argv[1]), os.path.abspath(sys.argv[2]), sys.argv[3], sys.argv[4]
    for name in ('magicBriefcase', 'webArchive'):
        folders[name] = os.path.join(storage, name)
        os.makedirs(folders[name], exist_ok=True)
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()
