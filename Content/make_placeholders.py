#!/usr/bin/env python3
"""Writes the placeholder textures (PNG) and models (OBJ) into Content/Placeholders/.

Standard library only. Run from anywhere: python3 Content/make_placeholders.py
Content.mgcb builds these files under the asset names the game loads.
"""
import math
import os
import struct
import zlib

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "Placeholders")


# ---------------------------------------------------------------- textures
def png(name, w, h, rgba, frame=0):
    """Plain colour w x h RGBA image; frame > 0 keeps only a border that thick."""
    clear = (0, 0, 0, 0)
    rows = b""
    for y in range(h):
        row = b"\0"  # filter type: none
        for x in range(w):
            inside = frame and frame <= x < w - frame and frame <= y < h - frame
            row += bytes(clear if inside else rgba)
        rows += row

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))

    data = (b"\x89PNG\r\n\x1a\n"
            + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows, 9))
            + chunk(b"IEND", b""))
    with open(os.path.join(OUT, name + ".png"), "wb") as f:
        f.write(data)


TEXTURES = [
    # name, width, height, colour (r, g, b, a), frame thickness (0 = filled)
    ("Dark", 8, 8, (40, 40, 40, 255), 0),          # Title, Tutorial
    ("Window", 8, 8, (255, 255, 255, 90), 0),      # MenuScreen: tinted by the menu colour, stars show through
    ("Pane", 8, 8, (160, 160, 160, 255), 0),       # cursor highlight
    ("White", 8, 8, (255, 255, 255, 255), 0),      # Pixel, WhiteBlip
    ("Holder", 256, 32, (220, 220, 220, 255), 2),  # frame drawn over progress bars
    ("Green32", 32, 32, (0, 200, 0, 255), 0),      # button A, AllyHull
    ("Red32", 32, 32, (210, 0, 0, 255), 0),        # button B, EnemyHull
    ("Blue32", 32, 32, (0, 80, 230, 255), 0),      # button X
    ("Yellow32", 32, 32, (240, 220, 0, 255), 0),   # button Y, Bullet
    ("Grey32", 32, 32, (128, 128, 128, 255), 0),   # other buttons, Mystery icon, bar (white text on it)
    ("Gold32", 32, 32, (255, 180, 0, 255), 0),     # Medal icon
    ("Green8", 8, 8, (0, 255, 0, 255), 0),         # radar blips
    ("Red8", 8, 8, (255, 0, 0, 255), 0),
    ("Blue8", 8, 8, (0, 128, 255, 255), 0),
    ("Yellow8", 8, 8, (255, 255, 0, 255), 0),
    ("Hull", 8, 8, (130, 190, 255, 255), 0),       # light blue
    ("Shield", 8, 8, (130, 200, 255, 90), 0),      # translucent light blue
    ("Thrust", 8, 8, (255, 150, 0, 255), 0),       # orange
    ("Explosion", 8, 8, (255, 70, 0, 255), 0),     # orange-red
    ("Rock", 8, 8, (115, 100, 85, 255), 0),        # grey-brown
    ("Target", 32, 32, (255, 80, 80, 255), 2),     # frame
    ("Grid", 128, 128, (0, 90, 0, 110), 0),        # radar, dark translucent green
    ("Space", 1280, 960, (4, 4, 12, 255), 0),      # background, near black
]


# ------------------------------------------------------------------ models
def num(*xs):
    return " ".join("%g" % (round(x, 4) + 0.0) for x in xs)  # + 0.0: no "-0"


def obj(name, triangles):
    """Writes each triangle twice (both windings, opposite normals): double-sided."""
    lines = ["# placeholder, made by make_placeholders.py", "mtllib White.mtl", "usemtl White",
             "vt 0 0", "vt 1 0", "vt 0 1"]
    v = n = 0
    for a, b, c in triangles:
        u = [b[i] - a[i] for i in range(3)]
        w = [c[i] - a[i] for i in range(3)]
        nx, ny, nz = u[1] * w[2] - u[2] * w[1], u[2] * w[0] - u[0] * w[2], u[0] * w[1] - u[1] * w[0]
        length = math.sqrt(nx * nx + ny * ny + nz * nz) or 1.0
        for p in (a, b, c):
            lines.append("v " + num(*p))
        lines.append("vn " + num(nx / length, ny / length, nz / length))
        lines.append("vn " + num(-nx / length, -ny / length, -nz / length))
        lines.append("f %d/1/%d %d/2/%d %d/3/%d" % (v + 1, n + 1, v + 2, n + 1, v + 3, n + 1))
        lines.append("f %d/1/%d %d/3/%d %d/2/%d" % (v + 1, n + 2, v + 3, n + 2, v + 2, n + 2))
        v += 3
        n += 2
    with open(os.path.join(OUT, name + ".obj"), "w") as f:
        f.write("\n".join(lines) + "\n")


def quad(x0, z0, x1, z1):
    """Flat quad in the XZ plane (y = 0)."""
    return [((x0, 0, z0), (x1, 0, z0), (x1, 0, z1)), ((x0, 0, z0), (x1, 0, z1), (x0, 0, z1))]


def octahedron(rx, ry, rz):
    xs, ys, zs = [(rx, 0, 0), (-rx, 0, 0)], [(0, ry, 0), (0, -ry, 0)], [(0, 0, rz), (0, 0, -rz)]
    return [(x, y, z) for x in xs for y in ys for z in zs]


def box(points):
    """Six faces of a hexahedron given its 8 corners indexed by (x, y, z) bits."""
    faces = [(0, 1, 3, 2), (4, 6, 7, 5), (0, 4, 5, 1), (2, 3, 7, 6), (0, 2, 6, 4), (1, 5, 7, 3)]
    tris = []
    for a, b, c, d in faces:
        tris += [(points[a], points[b], points[c]), (points[a], points[c], points[d])]
    return tris


def hull():
    """Wedge pointing +Z: 32 long, 24 wide, 8 high."""
    nose, left, right = (0, 0, 16), (-12, 0, -16), (12, 0, -16)
    top, bottom = (0, 4, -16), (0, -4, -16)
    return [(nose, left, top), (nose, top, right), (nose, right, bottom), (nose, bottom, left),
            (left, bottom, right), (left, right, top)]


def disc(radius, height, segments=16):
    """Flat bicone: a disc `radius` wide with a centre `height` thick."""
    up, down = (0, height / 2, 0), (0, -height / 2, 0)
    ring = [(radius * math.cos(2 * math.pi * i / segments), 0, radius * math.sin(2 * math.pi * i / segments))
            for i in range(segments)]
    tris = []
    for i in range(segments):
        a, b = ring[i], ring[(i + 1) % segments]
        tris += [(up, b, a), (down, a, b)]
    return tris


def rock():
    """Rough cube about 12 across: corners pushed in or out by fixed amounts."""
    jitter = [0.9, -0.7, 0.4, -1.1, 0.8, -0.3, 1.0, -0.6]
    corners = []
    for i in range(8):
        s = 6 + jitter[i]
        corners.append((s if i & 1 else -s, s * 0.9 if i & 2 else -s * 0.9, s if i & 4 else -s))
    return box(corners)


MODELS = [
    ("Hull", hull()),                          # Ships/Models/Hull
    ("Shield", disc(20, 6)),                   # Shields/Models/Shield
    ("Small", octahedron(1.5, 1.5, 2)),        # Thrust, Bullet (4 long)
    ("Explosion", octahedron(3, 3, 3)),        # 6 across
    ("Square", quad(-1.5, -1.5, 1.5, 1.5)),    # stars, Blip
    ("Border", quad(0, 0, 1, 1)),              # scaled to the map edges by the code
    ("Grid", quad(-0.5, -0.5, 0.5, 0.5)),      # 1 x 1
    ("Rock", rock()),
]

if __name__ == "__main__":
    os.makedirs(OUT, exist_ok=True)
    for t in TEXTURES:
        png(*t)
    with open(os.path.join(OUT, "White.mtl"), "w") as f:
        f.write("newmtl White\nKa 0 0 0\nKd 1 1 1\nKs 0 0 0\nd 1\nillum 1\n")
    for m in MODELS:
        obj(*m)
    print("wrote %d textures and %d models to %s" % (len(TEXTURES), len(MODELS), OUT))
