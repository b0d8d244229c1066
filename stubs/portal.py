# Stand-in for the portal server: portal.py PORT USER PASSWORD listens on 127.0.0.1:PORT (0 takes a
# free one) and prints the port; to a user name and a password, a line each, it answers OK or DENIED.
import socketserver
import sys

port, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3]


class Portal(socketserver.StreamRequestHandler):
    def handle(self):
        given = [self.rfile.readline().decode().rstrip("\n") for _ in range(2)]
        self.wfile.write(b"OK\n" if given == [user, password] else b"DENIED\n")


server = socketserver.TCPServer(("127.0.0.1", port), Portal)
print(server.server_address[1], flush=True)
server.serve_forever()
