# Stand-in for roll20.net's D&D 5e compendium, which can't be reached from here: not roll20's code.
# Serves, from compendium.json beside it, the two pages that src/program.cs reads.
# Usage: python3 stubs/roll20.py <port>   (listens on 127.0.0.1)
import html
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import unquote

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "compendium.json")) as f:
    ENTRIES = json.load(f)
SCORES = ["STR", "DEX", "CON", "INT", "WIS", "CHA"]


def monster_page(name):
    entry = next((e for e in ENTRIES if e["category"] == "Monsters" and e["name"] == name), None)
    if entry is None:
        return None
    script = ""
    if entry["book"] == "SRD":  # free to every visitor: the stat block is in the page
        attributes = {key: entry[key] for key in ["HP", "AC", "Speed"]}
        for score in SCORES:
            attributes[score] = str(entry[score])
            attributes["data-" + score + "-mod"] = str((entry[score] - 10) // 2)
        script = "<script>var pagedata = " + json.dumps({"attributes": attributes}, separators=(",", ":")) + ";</script>\n"
    return "<html><body>\n<h1>" + html.escape(name) + "</h1>\n" + script + "</body></html>\n"


def whichone_page(keyword):
    found = [e for e in ENTRIES if keyword.lower() in e["name"].lower()]
    found.sort(key=lambda e: (e["name"].lower() != keyword.lower(), e["name"]))
    page = "<html><body>\n<p>Several entries match. Choose one from the list below.</p>\n"
    for e in found:
        link = html.escape(e["category"] + ":" + e["name"])
        page += "<strong><a href='/compendium/dnd5e/" + link + "'>" + html.escape(e["name"]) + "</a></strong>\n(" + e["category"] + ")\n"
    return page + "<div class='container globalfooter'></div>\n</body></html>\n"


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        path = unquote(self.path)
        monster = re.fullmatch(r"/compendium/dnd5e/Monsters:(.+?)/?", path)
        keyword = re.fullmatch(r"/compendium/compendium/whichone/dnd5e/(.+)", path)
        page = monster_page(monster.group(1)) if monster else whichone_page(keyword.group(1)) if keyword else None
        if page is None:
            self.send_error(404)
            return
        body = page.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
