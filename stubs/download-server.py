#!/usr/bin/env python3
"""Stand-in for the download server: serves on 127.0.0.1 a folder holding required.htm (the needed
version) and connector-<version>.zip holding the built SelredexClient stand-in.
Usage: download-server.py <version> [port, default 8000]"""
import http.server, os, sys, tempfile, zipfile

version, port = sys.argv[1], int(sys.argv[2]) if len(sys.argv) > 2 else 8000
client = os.path.join(os.path.dirname(os.path.abspath(__file__)), "SelredexClient/bin/Debug/net48/SelredexClient.exe")
folder = tempfile.mkdtemp()
with open(os.path.join(folder, "required.htm"), "w") as f:
    f.write(version)
with zipfile.ZipFile(os.path.join(folder, "connector-%s.zip" % version), "w") as z:
    z.write(client, "SelredexClient.exe")
os.chdir(folder)
http.server.ThreadingHTTPServer(("127.0.0.1", port), http.server.SimpleHTTPRequestHandler).serve_forever()
