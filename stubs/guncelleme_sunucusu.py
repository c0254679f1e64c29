#!/usr/bin/env python3
"""Stand-in for the SmartBoard update server (the real one can't be had here).

Kullanım: python3 stubs/guncelleme_sunucusu.py <port> <en yeni sürüm> <dosya klasörü>
Listens on 127.0.0.1 (port 0 takes a free one) and prints the port it took.
Serves under /smartboard: GET /get, POST /islem (Talep in, Cevap out) and
GET /guncelleme.zip, a zip made at that moment from the folder's files.
"""
import io
import json
import os
import sys
import zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

YOL = "/smartboard"
SAYFA_GUNCELLEME, ISLEM_KONTROL_ET, UYGULAMA_SMART_BOARD_DESKTOP = 6, 1, 8
BASARILI, HATA = 1, 2


def surum_parcalari(surum):
    return [int(parca) for parca in surum.split(".")]


class Isleyici(BaseHTTPRequestHandler):
    def gonder(self, govde, tur="application/json"):
        self.send_response(200)
        self.send_header("Content-Type", tur)
        self.send_header("Content-Length", str(len(govde)))
        self.end_headers()
        self.wfile.write(govde)

    def do_GET(self):
        if self.path == YOL + "/get":
            self.gonder(b"ok", "text/plain")
        elif self.path == YOL + "/guncelleme.zip":
            self.gonder(zip_yap(self.server.klasor), "application/zip")
        else:
            self.send_error(404)

    def do_POST(self):
        if self.path != YOL + "/islem":
            return self.send_error(404)
        govde = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            talep = json.loads(govde)
            dto = json.loads(talep["d"])
            if (talep["s"], talep["i"], dto["a"]) != (SAYFA_GUNCELLEME, ISLEM_KONTROL_ET, UYGULAMA_SMART_BOARD_DESKTOP):
                raise ValueError("bilinmeyen talep")
            cevap_dto = {"a": None, "b": 0}
            if surum_parcalari(dto["b"]) < surum_parcalari(self.server.surum):
                cevap_dto["a"] = "http://%s:%d%s/guncelleme.zip" % (*self.server.server_address, YOL)
            cevap = {"m": BASARILI, "d": json.dumps(cevap_dto)}
        except (ValueError, KeyError, TypeError):
            cevap = {"m": HATA, "d": None}
        self.gonder(json.dumps(cevap).encode())


def zip_yap(klasor):
    bellek = io.BytesIO()
    with zipfile.ZipFile(bellek, "w") as arsiv:
        for kok, _, dosyalar in os.walk(klasor):
            for dosya in dosyalar:
                yol = os.path.join(kok, dosya)
                arsiv.write(yol, os.path.relpath(yol, klasor))
    return bellek.getvalue()


def main():
    port, surum, klasor = int(sys.argv[1]), sys.argv[2], sys.argv[3]
    sunucu = ThreadingHTTPServer(("127.0.0.1", port), Isleyici)
    sunucu.surum, sunucu.klasor = surum, klasor
    print(sunucu.server_address[1], flush=True)
    sunucu.serve_forever()


if __name__ == "__main__":
    main()
