#!/usr/bin/env python3
"""Stand-in for the NorroRa signaling API (https://signaling.service.example/api/v1), which can't be
had here: HTTPS on 127.0.0.1:443. GET /api/v1/ingest/server/<uid> answers the user's ingest host
name as plain text, from users.txt beside this file, or a JSON error with status 404."""
import http.server, json, os, ssl, sys

HERE = os.path.dirname(os.path.abspath(__file__))
PREFIX = '/api/v1/ingest/server/'


def load_users():
    users = {}
    with open(os.path.join(HERE, 'users.txt')) as f:
        for line in f:
            parts = line.split()
            if len(parts) == 2 and not line.startswith('#'):
                users[parts[0]] = parts[1]
    return users


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        uid = self.path[len(PREFIX):] if self.path.startswith(PREFIX) else None
        server = load_users().get(uid) if uid else None
        if server:
            self.answer(200, 'text/plain', server)
        else:
            self.answer(404, 'application/json', json.dumps({'error': 'No ingest server for this user'}))

    def answer(self, status, content_type, body):
        data = body.encode()
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    cert, key = sys.argv[1], sys.argv[2]
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    httpd = http.server.ThreadingHTTPServer(('127.0.0.1', 443), Handler)
    httpd.socket = context.wrap_socket(httpd.socket, server_side=True)
    httpd.serve_forever()
