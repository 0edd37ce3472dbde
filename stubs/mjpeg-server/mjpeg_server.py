#!/usr/bin/env python3
"""Stand-in for an MJPEG IP camera (HTTP), NOT a real camera: serves the JPEG files of a folder
(in name order), over and over, as a multipart/x-mixed-replace stream on 127.0.0.1, for
MJPEGStreamReader (SharpVision.Capture): the boundary is quoted and followed by another parameter of
the Content-Type, and each part's Content-Length header is the last one before the blank line.

    python3 mjpeg_server.py FOLDER PORT [FRAMES_PER_SECOND]
"""
import os
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

BOUNDARY = "frame"


def main():
    if len(sys.argv) < 3:
        sys.exit(__doc__)
    folder, port = sys.argv[1], int(sys.argv[2])
    period = 1.0 / float(sys.argv[3]) if len(sys.argv) > 3 else 0.1
    names = sorted(n for n in os.listdir(folder) if n.lower().endswith((".jpg", ".jpeg")))
    if not names:
        sys.exit("no JPEG file in " + folder)
    frames = []
    for name in names:
        with open(os.path.join(folder, name), "rb") as f:
            frames.append(f.read())

    class Camera(BaseHTTPRequestHandler):
        def do_GET(self):
            self.send_response(200)
            self.send_header("Content-Type", "multipart/x-mixed-replace; boundary=\"%s\"; charset=binary" % BOUNDARY)
            self.send_header("Cache-Control", "no-cache")
            self.end_headers()
            try:
                while True:
                    for jpeg in frames:
                        head = "--%s\r\nContent-Type: image/jpeg\r\nContent-Length: %d\r\n\r\n" % (BOUNDARY, len(jpeg))
                        self.wfile.write(head.encode("ascii") + jpeg + b"\r\n")
                        self.wfile.flush()
                        time.sleep(period)
            except (BrokenPipeError, ConnectionResetError):
                pass

        def log_message(self, format, *args):
            pass

    server = ThreadingHTTPServer(("127.0.0.1", port), Camera)
    server.daemon_threads = True
    print("serving %d JPEG file(s) of %s on http://127.0.0.1:%d/" % (len(frames), folder, port), flush=True)
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
