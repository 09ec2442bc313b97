#!/usr/bin/env python3
"""Stand-in for the update server's publishing side.

Usage: publish.py DIR VERSION NOTE FILE...

Zips the files into DIR/update/download and writes DIR/update/latest with the version, the zip's
SHA-256 and a changelog entry of today holding the note. `python3 -m http.server --bind 127.0.0.1
--directory DIR PORT` then serves both, read afresh at each request.
"""
import datetime, hashlib, json, os, sys, zipfile

folder, version, note, files = sys.argv[1], sys.argv[2], sys.argv[3], sys.argv[4:]
update = os.path.join(folder, "update")
os.makedirs(update, exist_ok=True)
package = os.path.join(update, "download")
with zipfile.ZipFile(package, "w") as archive:
    for name in files:
        archive.write(name, os.path.basename(name))
with open(package, "rb") as f:
    sha256 = hashlib.sha256(f.read()).hexdigest()
changelog = [{"version": version, "date": datetime.date.today().isoformat(), "notes": [note]}]
with open(os.path.join(update, "latest"), "w") as f:
    json.dump({"version": version, "sha256": sha256, "changelog": changelog}, f)
