#!/usr/bin/env python3
"""Writes the game's placeholder content into src/Content: the sprite sheet (PNG and its name map),
the sky layers, the Starfield effect XNB (MonoGame's effect compiler needs Windows) and the XACT
audio files (no XACT tool runs here). All art is blank placeholder art and all sounds are silence.
Run from anywhere: python3 tools/make_content.py
"""
import colorsys
import os
import random
import struct
import zlib

ROOT = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "Content")

MISC = ["Blank", "bg1", "bg2", "title", "hud1", "WaterTransparent", "bomb", "Treasure"]
PARTS = ["Hull", "DrillBottom", "DrillLeft", "DrillRight", "Fuel", "Cargo", "Thrust", "ThrustRight", "ThrustLeft",
         "DrillBottomSheet", "DrillLeftSheet", "DrillRightSheet", "HullBlue", "HullGreen", "HullRed", "HullYellow",
         "HullPurple", "HullOrange", "BlankPart", "DrillBottomSheetRed", "DrillBottomSheetBlue",
         "DrillBottomSheetPurple", "DrillBottomSheetOrange", "DrillBottomSheetGreen", "DrillBottomSheetYellow",
         "DrillBottomBlue", "DrillBottomPurple", "DrillBottomOrange", "DrillBottomGreen", "DrillBottomYellow"]
LANDS = ["Dirt", "Coal", "Bronze", "Gold", "Platinum", "Ruby", "Emerald", "Diamond", "Grass", "Brick", "Dirt2",
         "Dirt3", "Dirt4", "Stone", "Lava", "YellowStone", "Cracks1", "Cracks2", "Cracks3", "Cracks4", "Cracks5",
         "Cracks6", "GrassBlade"]
EFFECTS = ["Flame", "FlameSide", "FlameSideLeft", "explosion", "flame2", "smoke"]

# Colours that tell a thing at a glance; every other name gets its own hue below.
COLOURS = {
    "Blank": (255, 255, 255, 255), "bg2": (38, 50, 72, 255), "title": (226, 132, 36, 255),
    "WaterTransparent": (40, 90, 220, 150), "bomb": (52, 52, 58, 255),
    "Dirt": (134, 96, 57, 255), "Coal": (36, 36, 40, 255), "Bronze": (176, 118, 58, 255),
    "Gold": (236, 200, 48, 255), "Platinum": (212, 216, 228, 255), "Ruby": (200, 28, 60, 255),
    "Emerald": (28, 178, 92, 255), "Diamond": (150, 230, 250, 255), "Grass": (70, 160, 50, 255),
    "Brick": (162, 60, 44, 255), "Stone": (118, 118, 124, 255), "Lava": (240, 92, 20, 255),
    "Dirt2": (122, 86, 50, 255), "Dirt3": (112, 78, 46, 255), "Dirt4": (102, 70, 40, 255),
    "HullBlue": (60, 90, 200, 255), "HullGreen": (50, 150, 70, 255), "HullRed": (180, 50, 50, 255),
    "HullYellow": (210, 190, 60, 255), "HullPurple": (130, 60, 170, 255), "HullOrange": (220, 130, 40, 255),
    "Flame": (255, 160, 40, 255), "explosion": (255, 204, 80, 255), "smoke": (128, 128, 128, 200),
}

SHEETS = {"DrillBottomSheet", "DrillLeftSheet", "DrillRightSheet", "DrillBottomSheetRed", "DrillBottomSheetBlue",
          "DrillBottomSheetPurple", "DrillBottomSheetOrange", "DrillBottomSheetGreen", "DrillBottomSheetYellow"}


def png(path, width, height, pixels):
    """pixels: bytearray of RGBA rows."""
    raw = b"".join(b"\0" + bytes(pixels[y * width * 4:(y + 1) * width * 4]) for y in range(height))

    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data) & 0xFFFFFFFF)

    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 6, 0, 0, 0))
                + chunk(b"IDAT", zlib.compress(raw, 9)) + chunk(b"IEND", b""))


def fill(pixels, width, rect, colour):
    x0, y0, w, h = rect
    for y in range(y0, y0 + h):
        for x in range(x0, x0 + w):
            pixels[(y * width + x) * 4:(y * width + x) * 4 + 4] = bytes(colour)


def sprite_sheet():
    names = MISC + PARTS + LANDS + EFFECTS
    width, cell, pad = 1100, 64, 2  # each sprite has a 2-pixel border of its own colour, so filtering
    rects, x, y = {}, 0, 0           # a stretched sprite does not pull in its neighbours
    for name in names:
        if name == "title":
            continue
        w = cell * 4 if name in SHEETS else cell
        if x + w + 2 * pad > width:
            x, y = 0, y + cell + 2 * pad
        rects[name] = (x + pad, y + pad, w, cell)
        x += w + 2 * pad
    y += cell + 2 * pad
    rects["title"] = (pad, y + pad, 640, 82)
    height = y + 82 + 2 * pad
    pixels = bytearray(width * height * 4)
    used = set()
    for i, name in enumerate(names):
        colour = COLOURS.get(name)
        if colour is None:
            r, g, b = colorsys.hsv_to_rgb((i * 0.618034) % 1.0, 0.55, 0.85)
            colour = (int(r * 255), int(g * 255), int(b * 255), 255)
        while colour in used:  # distinct per name
            colour = (colour[0], max(colour[1] - 7, 0), colour[2], colour[3])
        used.add(colour)
        rx, ry, rw, rh = rects[name]
        fill(pixels, width, (rx - pad, ry - pad, rw + 2 * pad, rh + 2 * pad), colour)
        if name in SHEETS:  # a darker band that moves one step per frame shows the drill turning
            dark = tuple(int(c * 0.6) for c in colour[:3]) + (255,)
            for frame in range(4):
                fill(pixels, width, (rx + frame * cell, ry + frame * 16, cell, 8), dark)
    png(os.path.join(ROOT, "Textures", "spritesheet.png"), width, height, pixels)
    with open(os.path.join(ROOT, "Textures", "spritesheet.txt"), "w") as f:
        f.write("# name x y width height (placeholder sheet written by tools/make_content.py)\n")
        for name in names:
            f.write("%s %d %d %d %d\n" % ((name,) + rects[name]))


def sky_layers():
    rng = random.Random(7)
    size = 512
    for name, count, radius, alpha in [("Clouds1", 14, 22, 110), ("Clouds2", 10, 30, 90), ("Clouds3", 8, 40, 70),
                                       ("StarsLarge", 60, 2, 255), ("StarsMedium", 140, 1, 220)]:
        pixels = bytearray(size * size * 4)
        for _ in range(count):
            cx, cy = rng.randrange(size), rng.randrange(size)
            for dy in range(-radius, radius + 1):
                for dx in range(-2 * radius, 2 * radius + 1):
                    if (dx / 2.0) ** 2 + dy ** 2 <= radius ** 2:
                        p = (((cy + dy) % size) * size + (cx + dx) % size) * 4
                        pixels[p:p + 4] = bytes((255, 255, 255, alpha))
        png(os.path.join(ROOT, "Textures", "Stars", name + ".png"), size, size, pixels)


def seven_bit(n):
    out = b""
    while n >= 0x80:
        out += bytes([(n & 0x7F) | 0x80])
        n >>= 7
    return out + bytes([n])


def string(s):
    data = s.encode("utf-8")
    return seven_bit(len(data)) + data


PIXEL_SHADER = """#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif
uniform vec4 ps_uniforms_vec4[5];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec4 uv = vec4(vTexCoord0.xy, 0.0, 1.0);
    vec2 scrolled = vec2(dot(uv, ps_uniforms_vec4[1]), dot(uv, ps_uniforms_vec4[2]));
    gl_FragColor = texture2D(ps_s0, scrolled) * vFrontColor;
}
"""


# SpriteBatch hands the layer's corners in screen pixels (the viewport's bounds); this puts them on the
# screen through ViewportSize alone, so each sky layer fills the view wherever the camera is.
VERTEX_SHADER = """#ifdef GL_ES
precision highp float;
precision mediump int;
#endif
uniform vec4 vs_uniforms_vec4[1];
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
void main()
{
    vec2 size = vs_uniforms_vec4[0].xy;
    gl_Position = vec4(vs_v0.x / size.x * 2.0 - 1.0, 1.0 - vs_v0.y / size.y * 2.0, 0.0, 1.0);
    vFrontColor = vs_v1;
    vTexCoord0 = vs_v2;
}
"""


def starfield_effect():
    """Draws a sky layer over the whole view: samples it at its texture coordinate moved by
    ScrollMatrix, times the vertex colour."""
    i32, u16, i16 = (lambda v: struct.pack("<i", v)), (lambda v: struct.pack("<H", v)), (lambda v: struct.pack("<h", v))
    b = lambda v: bytes([v])
    mgfx = b"MGFX" + b(10) + b(0) + i32(0x53544152)
    mgfx += i32(2) + string("ps_uniforms_vec4") + i16(80) + i32(2) + i32(0) + u16(0) + i32(1) + u16(16)
    mgfx += string("vs_uniforms_vec4") + i16(16) + i32(1) + i32(0) + u16(0)
    glsl = PIXEL_SHADER.encode("ascii")
    mgfx += i32(2) + b(0) + i32(len(glsl)) + glsl
    mgfx += b(1) + b(0) + b(0) + b(0) + b(0) + string("ps_s0") + b(2)  # sampler ps_s0 -> parameter 2
    mgfx += b(1) + b(0) + b(0)  # uses constant buffer 0, no attributes
    glsl = VERTEX_SHADER.encode("ascii")
    mgfx += b(1) + i32(len(glsl)) + glsl + b(0) + b(1) + b(1) + b(3)  # no samplers, buffer 1, 3 attributes
    for index, (usage, name) in enumerate([(0, "vs_v0"), (1, "vs_v1"), (2, "vs_v2")]):  # position, colour, uv
        mgfx += string(name) + b(usage) + b(0) + i16(index)
    identity = [1.0 if r == c else 0.0 for r in range(4) for c in range(4)]
    mgfx += i32(3)
    mgfx += b(1) + b(3) + string("ViewportSize") + string("") + i32(0) + b(1) + b(2) + i32(0) + i32(0)
    mgfx += struct.pack("<2f", 0.0, 0.0)
    mgfx += b(2) + b(3) + string("ScrollMatrix") + string("") + i32(0) + b(4) + b(4) + i32(0) + i32(0)
    mgfx += struct.pack("<16f", *identity)
    mgfx += b(3) + b(7) + string("Texture") + string("") + i32(0) + b(0) + b(0) + i32(0) + i32(0)
    mgfx += i32(1) + string("Starfield") + i32(0) + i32(1) + string("Pass1") + i32(0) + i32(1) + i32(0) + b(0) * 3
    mgfx += b"MGFX"
    body = seven_bit(1) + string("Microsoft.Xna.Framework.Content.EffectReader") + i32(0) + seven_bit(0)
    body += seven_bit(1) + i32(len(mgfx)) + mgfx
    data = b"XNBd" + b(5) + b(0) + i32(10 + len(body)) + body
    os.makedirs(os.path.join(ROOT, "Shaders"), exist_ok=True)
    with open(os.path.join(ROOT, "Shaders", "Starfield.xnb"), "wb") as f:
        f.write(data)


CUES = ["drill2", "rocket", "dirt3", "waterhighpitch", "plop", "grenadelaunch", "click1", "tick4", "explosion"]
# name, initial, min, max: public cue-instance variables (flags 0x05). Pitch bottoms out at -8, where
# Vehicle expects the idle drill loop to settle.
VARIABLES = [("Pitch", 0.0, -8.0, 12.0), ("Volume", 100.0, 0.0, 100.0), ("RocketPitch", 0.0, -12.0, 12.0)]
BANK = "Wave Bank"


def audio():
    folder = os.path.join(ROOT, "Audio")
    os.makedirs(folder, exist_ok=True)

    # Global settings: one category, the cue-instance variables.
    names_cat = b"Global\0"
    names_var = b"".join(n.encode() + b"\0" for n, _, _, _ in VARIABLES)
    cats_off = 77
    vars_off = cats_off + 10
    cat_names_off = vars_off + 13 * len(VARIABLES)
    var_names_off = cat_names_off + len(names_cat)
    xgs = b"XGSF" + struct.pack("<HHHIIB", 46, 42, 0, 0, 0, 1)
    xgs += struct.pack("<7H", 1, len(VARIABLES), 0x16, 0x16, 0, 0, 0)
    xgs += struct.pack("<11I", cats_off, vars_off, 0, 0, 0, 0, cat_names_off, var_names_off, 0, 0, 0)
    xgs += struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 2)
    for _, init, low, high in VARIABLES:
        xgs += struct.pack("<Bfff", 0x05, init, low, high)
    xgs += names_cat + names_var
    with open(os.path.join(folder, "Audio.xgs"), "wb") as f:
        f.write(xgs)

    # Wave bank: one short silent 16-bit mono wave that every cue plays.
    samples = 2205
    wave = b"\0" * (samples * 2)
    xwb = b"WBND" + struct.pack("<ii", 46, 44)
    xwb += struct.pack("<10i", 52, 96, 148, 24, 0, 0, 0, 0, 2048, len(wave))
    xwb += struct.pack("<ii", 0, 1) + BANK.encode().ljust(64, b"\0") + struct.pack("<iiii", 24, 64, 4, 0) + b"\0" * 8
    xwb += struct.pack("<iIiiii", samples << 4, 0x810AC444, 0, len(wave), 0, 0)
    xwb = xwb.ljust(2048, b"\0") + wave
    with open(os.path.join(folder, BANK + ".xwb"), "wb") as f:
        f.write(xwb)

    # Sound bank: a simple cue and a simple sound per name.
    cue_names = b"\0".join(c.encode() for c in CUES) + b"\0"
    bank_names_off = 74
    cues_off = bank_names_off + 64
    sounds_off = cues_off + 5 * len(CUES)
    names_off = sounds_off + 12 * len(CUES)
    xsb = b"SDBK" + struct.pack("<HHHIIB", 46, 43, 0, 0, 0, 1)
    xsb += struct.pack("<HHHHBHHH", len(CUES), 0, 0, len(CUES), 1, len(CUES), len(cue_names), 0)
    xsb += struct.pack("<10I", cues_off, 0, names_off, 0, 0, 0, bank_names_off, 0, 0, sounds_off)
    xsb += BANK.encode().ljust(64, b"\0")
    for i in range(len(CUES)):
        xsb += struct.pack("<BI", 0, sounds_off + 12 * i)
    for _ in CUES:
        xsb += struct.pack("<BHBhBHHB", 0, 0, 0xB4, 0, 0, 12, 0, 0)
    xsb += cue_names
    with open(os.path.join(folder, "Sound Bank.xsb"), "wb") as f:
        f.write(xsb)


if __name__ == "__main__":
    sprite_sheet()
    sky_layers()
    starfield_effect()
    audio()
