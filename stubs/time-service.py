#!/usr/bin/env python3
"""Stand-in for the online time service that Utils.TimeChecker asks, which this machine cannot reach.
python3 stubs/time-service.py [port] serves on 127.0.0.1 (port 8088 by default):
GET /api/timezone/Etc/GMT answers with this machine's clock at each request; any other path 404."""
import json
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, HTTPServer


class TimeHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        if self.path != "/api/timezone/Etc/GMT":
            self.send_error(404)
            return
        now = datetime.now(timezone.utc)
        body = json.dumps({"datetime": now.isoformat(), "utc_datetime": now.isoformat(),
                           "unixtime": int(now.timestamp())}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8088), TimeHandler).serve_forever()
