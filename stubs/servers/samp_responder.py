#!/usr/bin/env python3
"""Stand-in for a game server's UDP info query (the real game servers are not reachable here).
Answers the 11-byte query "SAMP" + IPv4 (4 bytes) + port (uint16 LE) + 'i' with the same 11 bytes,
then password byte, players (uint16 LE), max players (uint16 LE), and hostname, gamemode, language
each as uint32 LE length + bytes. Other packets are ignored.
Usage: samp_responder.py [--port 7777] [--players 12] [--max-players 100] [--password 0|1] [--name LOCAL]"""
import argparse, socket, struct


def text(s):
    b = s.encode()
    return struct.pack("<I", len(b)) + b


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=7777)
    ap.add_argument("--players", type=int, default=12)
    ap.add_argument("--max-players", type=int, default=100)
    ap.add_argument("--password", type=int, choices=(0, 1), default=0)
    ap.add_argument("--name", default="LOCAL")
    a = ap.parse_args()
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.bind(("127.0.0.1", a.port))
    print(f"server {a.name}: udp 127.0.0.1:{a.port}", flush=True)
    info = (struct.pack("<BHH", a.password, a.players, a.max_players)
            + text(a.name) + text("Roleplay") + text("Russian"))
    while True:
        data, addr = sock.recvfrom(2048)
        if len(data) == 11 and data[:4] == b"SAMP" and data[10:11] == b"i":
            sock.sendto(data + info, addr)


if __name__ == "__main__":
    main()
