"""Stand-in for the virtual airline's server: python3 server.py PORT, on 127.0.0.1.

POST /agent3.php answers log-ins, reports (appended to reports.log in the working folder) and
limits from airline.txt beside this file; GET /agent/... serves agent/ beside it.
"""
import http.server, os, re, secrets, sys, urllib.parse

HERE = os.path.dirname(os.path.abspath(__file__))
keys = {}


def data():
    versions, pilots, limits = set(), {}, {}
    for line in open(os.path.join(HERE, 'airline.txt')):
        w = line.split()
        if w and w[0] == 'version':
            versions.add(w[1])
        elif w and w[0] == 'pilot':
            pilots[w[1]] = (w[2], w[3] if len(w) > 3 else 'nofp')
        elif w and w[0] == 'limits':
            limits[w[1].split('|')[0]] = w[1]
    return versions, pilots, limits


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kw):
        super().__init__(*args, directory=HERE, **kw)

    def do_GET(self):
        self.path = re.sub('/+', '/', self.path)
        if self.path.startswith('/agent/'):
            super().do_GET()
        else:
            self.send_error(404)

    def do_POST(self):
        if re.sub('/+', '/', self.path) != '/agent3.php':
            return self.send_error(404)
        body = self.rfile.read(int(self.headers.get('Content-Length', 0))).decode('ascii')
        form = {k: v[0] for k, v in urllib.parse.parse_qs(body, keep_blank_values=True).items()}
        versions, pilots, limits = data()
        if 'key' not in form:
            pilot = pilots.get(form.get('mail'))
            if form.get('ver') not in versions:
                answer = 'ver'
            elif not pilot or pilot[0] != form.get('pwd'):
                answer = 'not'
            else:
                answer = secrets.token_hex(8)
                keys[answer] = form['mail']
        elif form['key'] not in keys:
            answer = 'not'
        elif 'getttx' in form:
            answer = limits.get(form.get('craft'), '')
        else:
            with open('reports.log', 'a') as log:
                log.write(body + '\n')
            answer = pilots[keys[form['key']]][1]
        self.send_response(200)
        self.send_header('Content-Length', str(len(answer)))
        self.end_headers()
        self.wfile.write(answer.encode('ascii'))


http.server.ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
