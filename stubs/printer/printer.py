#!/usr/bin/env python3
"""Stand-in receipt printer (a device, not rebuilt): answers what GaldaRia asks of a printer.

Discovery on UDP 3289, SNMP v1 on UDP 161 and the web configuration over HTTPS on 443, all computed
from the state that its settings file starts it with and that the program then changes.
Usage: printer.py SETTINGS.json CERT.pem KEY.pem   (run inside the printer's network namespace)
"""
import base64
import json
import socket
import ssl
import sys
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

COMMUNITY = b"mivolix"
PRIVATE = "1.3.6.1.4.1.1248.3.1.3.1."

INTEGER, OCTETS, NULL, OID, SEQUENCE, IPADDRESS, TIMETICKS = 0x02, 0x04, 0x05, 0x06, 0x30, 0x40, 0x43
GET, GETNEXT, RESPONSE = 0xA0, 0xA1, 0xA2
NO_SUCH_NAME = 2


class Printer:
    def __init__(self, settings):
        self.lock = threading.Lock()
        self.model = settings["model"]
        self.device_id = settings["device_id"]
        self.serial = settings["serial"]
        self.mac = bytes.fromhex(settings["mac"].replace(":", ""))
        self.hardware = bytes.fromhex(settings["hardware_version"].replace(".", ""))
        self.software = bytes.fromhex(settings["software_version"].replace(".", ""))
        self.password = settings["password"]
        self.webconfig = settings["webconfig"]
        self.net = dict(settings["network"])
        self.timeouts = {}
        self.started = time.monotonic()

    def uptime_ticks(self):
        return int((time.monotonic() - self.started) * 100)

    def mib(self):
        """The values SNMP answers with, each as (BER type, value)."""
        n = self.net
        return {
            "1.3.6.1.2.1.1.3.0": (TIMETICKS, self.uptime_ticks()),
            "1.3.6.1.2.1.1.6.0": (OCTETS, n["location"]),
            "1.3.6.1.2.1.2.2.1.6.1": (OCTETS, self.mac),
            "1.3.6.1.2.1.43.5.1.1.16.1": (OCTETS, self.model),
            "1.3.6.1.2.1.43.5.1.1.17.1": (OCTETS, self.serial),
            PRIVATE + "7.3.0": (OCTETS, self.device_id),
            PRIVATE + "7.5.0": (OCTETS, self.software.hex(".")),
            PRIVATE + "1.21.0": (INTEGER, n["ip_flags"]),
            PRIVATE + "1.22.0": (IPADDRESS, n["ip_address"]),
            PRIVATE + "1.23.0": (IPADDRESS, n["subnet_mask"]),
            PRIVATE + "1.24.0": (IPADDRESS, n["default_gateway"]),
            PRIVATE + "1.38.1.2.1": (IPADDRESS, n["dns"][0]),
            PRIVATE + "1.38.1.2.2": (IPADDRESS, n["dns"][1]),
            PRIVATE + "1.38.1.2.3": (IPADDRESS, n["dns"][2]),
            PRIVATE + "1.50.0": (INTEGER, n["register_dns"]),
            PRIVATE + "1.51.0": (INTEGER, n["acquire_hostname"]),
            PRIVATE + "1.57.0": (INTEGER, n["acquire_dns"]),
            PRIVATE + "1.73.0": (OCTETS, n["hostname"]),
            PRIVATE + "1.74.0": (OCTETS, n["domain_name"]),
            PRIVATE + "1.75.0": (OCTETS, n["register_on_network"]),
            PRIVATE + "12.3.0": (INTEGER, n["time_difference"]),
            PRIVATE + "13.1.1.2.1": (INTEGER, n["use_time_server"]),
            PRIVATE + "13.1.1.3.1": (OCTETS, n["time_server"]),
            PRIVATE + "13.1.1.4.1": (INTEGER, n["time_server_interval"]),
        }


# --- BER, as SNMP v1 uses it -------------------------------------------------------------------

def tlv(tag, body):
    if len(body) < 0x80:
        return bytes([tag, len(body)]) + body
    size = len(body).to_bytes((len(body).bit_length() + 7) // 8, "big")
    return bytes([tag, 0x80 | len(size)]) + size + body


def read(data, pos):
    tag, length = data[pos], data[pos + 1]
    pos += 2
    if length & 0x80:
        count = length & 0x7F
        length = int.from_bytes(data[pos:pos + count], "big")
        pos += count
    return tag, data[pos:pos + length], pos + length


def read_all(data):
    items, pos = [], 0
    while pos < len(data):
        tag, body, pos = read(data, pos)
        items.append((tag, body))
    return items


def encode_int(tag, value):
    size = 1
    while not -(1 << (8 * size - 1)) <= value < (1 << (8 * size - 1)):
        size += 1
    return tlv(tag, value.to_bytes(size, "big", signed=True))


def encode_oid(text):
    arcs = [int(a) for a in text.split(".")]
    body = bytearray([arcs[0] * 40 + arcs[1]])
    for arc in arcs[2:]:
        chunk = [arc & 0x7F]
        while arc > 0x7F:
            arc >>= 7
            chunk.insert(0, 0x80 | (arc & 0x7F))
        body += bytes(chunk)
    return tlv(OID, bytes(body))


def decode_oid(body):
    arcs, value = [body[0] // 40, body[0] % 40], 0
    for b in body[1:]:
        value = (value << 7) | (b & 0x7F)
        if not b & 0x80:
            arcs.append(value)
            value = 0
    return ".".join(map(str, arcs))


def encode_value(kind, value):
    if kind in (INTEGER, TIMETICKS):
        return encode_int(kind, value)
    if kind == IPADDRESS:
        return tlv(kind, socket.inet_aton(value))
    return tlv(kind, value if isinstance(value, bytes) else value.encode())


def oid_key(text):
    return [int(a) for a in text.split(".")]


def snmp_answer(printer, packet):
    """The response to one GetRequest or GetNextRequest, or None for another community."""
    version, community, pdu = read_all(read(packet, 0)[1])
    if community[1] != COMMUNITY or pdu[0] not in (GET, GETNEXT):
        return None
    request_id, _, _, bindings = read_all(pdu[1])
    with printer.lock:
        mib = printer.mib()
    names = [decode_oid(read_all(b[1])[0][1]) for b in read_all(bindings[1])]
    status = index = 0
    answers = []
    for i, name in enumerate(names, 1):
        if pdu[0] == GETNEXT:
            name = next((o for o in sorted(mib, key=oid_key) if oid_key(o) > oid_key(name)), None)
        if name not in mib:
            status, index = NO_SUCH_NAME, i
            break
        answers.append(tlv(SEQUENCE, encode_oid(name) + encode_value(*mib[name])))
    # An error answer carries the request's bindings back, as SNMP v1 does.
    body = bindings[1] if status else b"".join(answers)
    response = tlv(RESPONSE, tlv(INTEGER, request_id[1]) + encode_int(INTEGER, status) + encode_int(INTEGER, index) + tlv(SEQUENCE, body))
    return tlv(SEQUENCE, tlv(INTEGER, version[1]) + tlv(OCTETS, community[1]) + response)


def serve_snmp(printer):
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("0.0.0.0", 161))
    while True:
        packet, sender = sock.recvfrom(4096)
        try:
            answer = snmp_answer(printer, packet)
        except (IndexError, ValueError):
            answer = None
        if answer:
            sock.sendto(answer, sender)


# --- Discovery, UDP 3289 -------------------------------------------------------------------------

def discovery_answer(printer, packet):
    if len(packet) < 14 or packet[:5] != b"EPSON":
        return None
    if packet[5:6] == b"P":
        reply = bytearray(60)
        reply[0:6] = b"EPSONp"
        reply[14:14 + len(printer.device_id)] = printer.device_id.encode()
        reply[50:52] = printer.hardware
        reply[52:54] = printer.software
        reply[54:60] = printer.mac
        return bytes(reply)
    if packet[5:6] == b"Q" and packet[6] == 3:
        reply = bytearray(20 + len(printer.model))
        reply[0:6] = b"EPSONq"
        reply[19:19 + len(printer.model)] = printer.model.encode()
        return bytes(reply)
    return None


def serve_discovery(printer):
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("0.0.0.0", 3289))
    while True:
        packet, sender = sock.recvfrom(2048)
        answer = discovery_answer(printer, packet)
        if answer:
            sock.sendto(answer, sender)


# --- HTTPS ---------------------------------------------------------------------------------------

class Handler(BaseHTTPRequestHandler):
    printer = None

    def log_message(self, fmt, *args):
        sys.stderr.write("printer %s: %s\n" % (self.printer.serial, fmt % args))

    def send(self, status, body, content_type="text/html"):
        data = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        if status == 401:
            self.send_header("WWW-Authenticate", 'Basic realm="printer"')
        self.end_headers()
        self.wfile.write(data)

    def logged_in(self):
        expected = "Basic " + base64.b64encode(("mivolix:" + self.printer.password).encode()).decode()
        if self.headers.get("Authorization") == expected:
            return True
        self.send(401, "<html>Unauthorized</html>")
        return False

    def do_PUT(self):
        if urlsplit(self.path).path != "/webconfig/api/v1/webconfig.cgi":
            return self.send(404, "Not found")
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        with self.printer.lock:
            self.printer.webconfig = json.loads(body)
            stored = json.dumps(self.printer.webconfig)
        self.send(200, stored, "application/json")

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        p = self.printer
        if url.path == "/webconfig/api/v1/webconfig.cgi":
            with p.lock:
                return self.send(200, json.dumps(p.webconfig), "application/json")
        if url.path == "/webconfig/api/v1/reset.cgi":
            with p.lock:
                p.started = time.monotonic()
            return self.send(200, json.dumps({"message": "Reset"}), "application/json")
        if url.path not in ("/", "/change_pas.cgi") and not url.path.startswith("/webconfig/"):
            return self.send(404, "Not found")
        if not self.logged_in():
            return None
        with p.lock:
            n = p.net
            if url.path == "/":
                return self.send(200, "<html>%s</html>" % p.model)
            if url.path == "/change_pas.cgi":
                if query.get("W_TN1") != p.password or not query.get("W_TN2") or query.get("W_TN2") != query.get("W_TN3"):
                    return self.send(200, "<html>Update failed</html>")
                p.password = query["W_TN2"]
            elif url.path == "/webconfig/tcp_setv4.cgi":
                flags = 0x4 if query["W_IP8"] == "4" else 0x8000
                flags |= 0x10 if query.get("W_IP10") == "1" else 0
                flags |= 0x8 if query.get("W_IP11") == "1" else 0
                n["ip_flags"] = flags
                n["ip_address"], n["subnet_mask"], n["default_gateway"] = query["W_IP1"], query["W_IP2"], query["W_IP3"]
            elif url.path == "/webconfig/dns_set.cgi":
                n["acquire_dns"] = int(query["W_DS1"])
                n["dns"] = [query.get(k) or "0.0.0.0" for k in ("W_DS2", "W_DS3", "W_DS4")]
                n["acquire_hostname"] = int(query["W_DS5"])
                n["hostname"], n["domain_name"] = query.get("W_DS9", ""), query.get("W_DS10", "")
                n["register_dns"] = int(query["W_DS11"])
            elif url.path == "/webconfig/timeserver_set.cgi":
                n["use_time_server"] = int(query["W_SNTP1"])
                n["time_server"] = query["W_SNTP2"]
                n["time_server_interval"] = int(query["W_SNTP3"])
                minutes = int(query["W_TMDIFHH"]) * 60 + int(query["W_TMDIFMM"])
                n["time_difference"] = minutes if query["W_TMDIFSIGN"] == "1" else -minutes
            elif url.path == "/webconfig/timeout_set.cgi":
                p.timeouts = query
            else:
                return self.send(404, "Not found")
        return self.send(200, "<html>Update succeeded</html>")


def main():
    settings_file, cert, key = sys.argv[1:4]
    with open(settings_file) as f:
        printer = Printer(json.load(f))
    Handler.printer = printer
    for serve in (serve_discovery, serve_snmp):
        threading.Thread(target=serve, args=(printer,), daemon=True).start()
    server = ThreadingHTTPServer(("0.0.0.0", 443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("printer %s (%s) ready" % (printer.serial, printer.model), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
