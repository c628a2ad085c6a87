#!/usr/bin/env python3
"""Stand-in for the feature-flag service that LaunchDarkly's client asks (client: stubs/LaunchDarkly).

Serves, on 127.0.0.1, the flags a JSON data file holds for each mobile key.

  POST /flags   header Authorization: <mobile key>   body {"key": "<user key>", "custom": {"<name>": "<value>"}}
  -> 200 {"<flag>": <value>, ...} for the environment of that key; 401 for a key the data file does not hold.

Data file (read again on every request):
  {"environments": {"<mobile key>": {"<flag>": {"value": <value>,
                                                 "rules": [{"attribute": "<name>", "contains": "<text>", "value": <value>}]}}}}
A flag gives the value of its first matching rule, else its "value". A rule's attribute is "key" (the user key) or a
custom attribute name; "contains" matches part of the attribute's text, "equals" the whole of it.

Usage: python3 flag_service.py [--port 8030] [--data flags.json]      (--port 0 takes a free port)
Prints "listening http://127.0.0.1:PORT/" first, then one line per request: "served" or "refused" and the JSON asked/sent.
"""
import argparse
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def matches(rule, user):
    attribute = rule.get("attribute", "")
    text = user.get("key", "") if attribute == "key" else (user.get("custom") or {}).get(attribute)
    if text is None:
        return False
    text = str(text)
    if "equals" in rule:
        return text == str(rule["equals"])
    if "contains" in rule:
        return str(rule["contains"]) in text
    return False


def evaluate(flag, user):
    for rule in flag.get("rules", []):
        if matches(rule, user):
            return rule.get("value")
    return flag.get("value")


def make_handler(data_path):
    class Handler(BaseHTTPRequestHandler):
        def do_POST(self):
            if self.path.rstrip("/") != "/flags":
                return self.reply(404, {"error": "not found"})
            try:
                length = int(self.headers.get("Content-Length") or 0)
                user = json.loads(self.rfile.read(length) or b"{}")
                with open(data_path, encoding="utf-8") as f:
                    environments = json.load(f).get("environments", {})
            except (OSError, ValueError) as e:
                return self.reply(400, {"error": str(e)})
            key = self.headers.get("Authorization", "")
            if key not in environments:
                print("refused " + json.dumps({"user": user}), flush=True)
                return self.reply(401, {"error": "unknown key"})
            flags = {name: evaluate(flag, user) for name, flag in environments[key].items()}
            print("served " + json.dumps({"user": user, "flags": flags}), flush=True)
            self.reply(200, flags)

        def reply(self, status, body):
            payload = json.dumps(body).encode("utf-8")
            self.send_response(status)
            self.send_header("Content-Type", "application/json")
            self.send_header("Content-Length", str(len(payload)))
            self.end_headers()
            self.wfile.write(payload)

        def log_message(self, format, *args):
            pass

    return Handler


def main():
    parser = argparse.ArgumentParser(description="Feature-flag service stand-in on 127.0.0.1")
    parser.add_argument("--port", type=int, default=8030)
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "flags.json"))
    args = parser.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", args.port), make_handler(args.data))
    print(f"listening http://127.0.0.1:{server.server_address[1]}/", flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())
