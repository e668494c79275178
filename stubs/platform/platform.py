# Stand-in for the vendor's platform (registration, SMS, invoices, orders, updates), which cannot be had here.
# A small HTTP server on 127.0.0.1: GET or POST /<endpoint name>, the names soft.addr() is given.
# regaddr is the licence server and always refuses; queryorderaddr and userupdateaddr are billing and always
# answer unpaid. SMS sent are recorded one JSON object a line in <data>/sms.log; invoices and home addresses
# are kept per id in <data>/invoices.json and <data>/homeaddr.json. The update it offers is built from update/.
# Usage: python3 platform.py <port> <data folder>
import io, json, os, sys, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

PORT, DATA = int(sys.argv[1]), sys.argv[2]
UPDATE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "update")
os.makedirs(DATA, exist_ok=True)


def load(name):
    try:
        with open(os.path.join(DATA, name), encoding="utf-8") as f:
            return json.load(f)
    except FileNotFoundError:
        return {}


def save(name, obj):
    with open(os.path.join(DATA, name), "w", encoding="utf-8") as f:
        json.dump(obj, f, ensure_ascii=False)


def sms_records():
    try:
        with open(os.path.join(DATA, "sms.log"), encoding="utf-8") as f:
            return [json.loads(line) for line in f if line.strip()]
    except FileNotFoundError:
        return []


def update_package():
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w") as z:
        for folder, dirs, files in os.walk(UPDATE):
            rel = os.path.relpath(folder, UPDATE)
            if rel != ".":
                z.writestr(rel.replace(os.sep, "/") + "/", b"")
            for name in sorted(files):
                z.write(os.path.join(folder, name), os.path.normpath(os.path.join(rel, name)).replace(os.sep, "/"))
    return buf.getvalue()


class Handler(BaseHTTPRequestHandler):
    def answer(self, body, ctype="application/json; charset=utf-8"):
        if not isinstance(body, bytes):
            body = json.dumps(body, ensure_ascii=False, separators=(",", ":")).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        self.handle_request({})

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        self.handle_request(parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True))

    def handle_request(self, form):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in {**parse_qs(url.query, keep_blank_values=True), **form}.items()}
        name, sid = url.path.strip("/"), q.get("id", "")
        if name == "regaddr":
            self.answer({"result": "refused", "msg": "registration refused: no licence is issued here"})
        elif name in ("queryorderaddr", "userupdateaddr"):
            self.answer({"result": "unpaid", "msg": "no payment received"})
        elif name == "checkupdateaddr":
            with open(os.path.join(UPDATE, "updateconfig.txt"), encoding="utf-8") as f:
                conf = json.load(f)
            downaddr = "http://127.0.0.1:%d/gzccupdate.zip" % PORT
            self.answer({"list": [{"sn": conf["sn"], "version": conf["version"], "minsn": conf["minsn"], "downaddr": downaddr}]})
        elif name == "gzccupdate.zip":
            self.answer(update_package(), "application/zip")
        elif name == "checkupdateserver":
            self.answer({"result": "ok"})
        elif name == "softconfig":
            self.answer({"name": "工资查查", "freeusernum": 30})
        elif name == "sendsmsaddr":
            record = {k: q.get(k, "") for k in ("id", "mob", "sendtype", "sendall", "sendcontent", "ts")}
            with open(os.path.join(DATA, "sms.log"), "a", encoding="utf-8") as f:
                f.write(json.dumps(record, ensure_ascii=False) + "\n")
            self.answer({"result": "ok"})
        elif name == "querysmsaddr":
            self.answer({"result": "ok", "smsnum": 0, "usednum": len([r for r in sms_records() if r["id"] == sid])})
        elif name == "invoiceaddr":
            invoices = load("invoices.json")
            invoices[sid] = {k: q.get(k, "") for k in ("title", "code", "addr", "bank", "express_linkman", "express_tel", "express_addr")}
            save("invoices.json", invoices)
            self.answer({"result": "ok"})
        elif name == "invoicequeryaddr":
            invoice = load("invoices.json").get(sid)
            self.answer({"result": "ok", "invoice": invoice} if invoice else {"result": "notfound"})
        elif name == "savegzcchomeaddr":
            addrs = load("homeaddr.json")
            addrs[sid] = q.get("addr", "")
            save("homeaddr.json", addrs)
            self.answer({"result": "ok"})
        else:
            self.send_error(404)

    def log_message(self, fmt, *args):
        sys.stdout.write("%s\n" % (fmt % args))
        sys.stdout.flush()


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
