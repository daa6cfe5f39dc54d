#!/usr/bin/env python3
"""Sustituto del servidor de la aplicación contable (app.accounting.example, app.example, ...):
un proxy HTTP en 127.0.0.1 que sirve los ficheros de una carpeta por host y ruta
(CARPETA/app.accounting.example/tmp_cer/7_empresa.pfx) y responde 404 a lo que no está.
Para https contesta CONNECT y habla TLS con un certificado para esos hosts firmado por la CA local.
Solo biblioteca estándar. Uso: server.py CARPETA CERT.pem CLAVE.pem FICHERO_PUERTO"""
import http.server
import os
import ssl
import sys
import urllib.parse

carpeta, certificado, clave, fichero_puerto = sys.argv[1:5]
contexto = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
contexto.load_cert_chain(certificado, clave)


class Proxy(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunel = None

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.tunel = self.path.split(":")[0]
        self.connection = contexto.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)

    def do_GET(self):
        direccion = urllib.parse.urlsplit(self.path)
        host = direccion.hostname or self.tunel or self.headers.get("Host", "").split(":")[0]
        ruta = os.path.normpath(os.path.join(carpeta, host, urllib.parse.unquote(direccion.path).lstrip("/")))
        if not ruta.startswith(os.path.abspath(carpeta) + os.sep) or not os.path.isfile(ruta):
            self.send_error(404)
            return
        with open(ruta, "rb") as f:
            datos = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(datos)))
        self.end_headers()
        self.wfile.write(datos)


carpeta = os.path.abspath(carpeta)
servidor = http.server.ThreadingHTTPServer(("127.0.0.1", 0), Proxy)
with open(fichero_puerto, "w") as f:
    f.write(str(servidor.server_address[1]))
servidor.serve_forever()
