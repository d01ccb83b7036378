"""A stand-in for an Elasticsearch 7 server, for the tests and the example: in memory, on 127.0.0.1,
answering only what NEST 7.17.5 sends for this library's jobs. Usage: python3 stubs/elasticsearch.py [port]"""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

indices = {}  # index name -> {"aliases": set of alias names, "hits": stored documents as search hits}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def answer(self, status, body=None):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(status)
        self.send_header("X-Elastic-Product", "Elasticsearch")
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def error(self, status, kind, reason):
        self.answer(status, {"error": {"type": kind, "reason": reason}, "status": status})

    def route(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or "{}")
        parts = [unquote(p) for p in self.path.split("?")[0].split("/") if p]
        request = (self.command, len(parts), parts[1] if len(parts) > 1 else None)
        if request == ("GET", 0, None):
            self.answer(200, {"name": "stub", "cluster_name": "stub", "tagline": "You Know, for Search",
                              "version": {"number": "7.17.5", "build_flavor": "default"}})
        elif request == ("HEAD", 1, None):
            self.answer(200 if parts[0] in indices else 404)
        elif request == ("PUT", 1, None):
            if parts[0] in indices:
                return self.error(400, "resource_already_exists_exception", f"index [{parts[0]}] already exists")
            indices[parts[0]] = {"aliases": set(body.get("aliases", {})), "hits": []}
            self.answer(200, {"acknowledged": True, "shards_acknowledged": True, "index": parts[0]})
        elif request == ("HEAD", 3, "_alias"):
            self.answer(200 if parts[2] in indices.get(parts[0], {}).get("aliases", ()) else 404)
        elif request == ("POST", 1, None) and parts[0] == "_aliases":
            for action in body["actions"]:
                indices[action["add"]["index"]]["aliases"].add(action["add"]["alias"])
            self.answer(200, {"acknowledged": True})
        elif request[:2] == ("PUT", 3):
            index, kind, id = parts
            indices.setdefault(index, {"aliases": set(), "hits": []})["hits"].append(
                {"_index": index, "_type": kind, "_id": id, "_score": 1.0, "_source": body})
            self.answer(201, {"_index": index, "_type": kind, "_id": id, "_version": 1, "result": "created"})
        elif request == ("POST", 2, "_search"):
            names = [n for n, i in indices.items() if parts[0] == n or parts[0] in i["aliases"]]
            if not names:
                return self.error(404, "index_not_found_exception", f"no such index [{parts[0]}]")
            (field, term), = body["query"]["term"].items()
            hits = [h for n in names for h in indices[n]["hits"] if h["_source"].get(field) == term["value"]]
            self.answer(200, {"took": 1, "timed_out": False, "hits": {
                "total": {"value": len(hits), "relation": "eq"}, "max_score": 1.0, "hits": hits}})
        else:
            self.error(400, "illegal_argument_exception", f"{self.command} {self.path} is not served here")

    do_GET = do_HEAD = do_PUT = do_POST = route


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 9200), Handler).serve_forever()
