#!/usr/bin/env python3
"""Writes silent placeholder XACT files for MonoGame 3.8.3 into this folder:
Music_Archive.xgs (engine), Sound.xsb (sound bank), BGM.xwb, SFX.xwb, Voice.xwb (wave banks).

Standard library only. Run: python3 Content/Audio/make_banks.py
Format: shared notes "xact-placeholder-format.md". DesktopGL cannot stream waves, so no cue reaches one:
every cue is a complex sound with one clip holding only a Volume event at time T ms; the cue plays
(IsPlaying is true) for T ms of AudioEngine.Update() time, silently, then stops by itself.
"""
import os
import struct

HERE = os.path.dirname(os.path.abspath(__file__))

CATEGORIES = ["Global", "Default", "Music"]
MUSIC = ["Opening", "Inner Thinking", "Battle", "Boss"]                 # 60 s, category Music
SFX = ["Cursor", "Decision", "Explosion", "ShieldHit", "ArmorHit", "equip", "Medal",
       "Laser", "Missile"]                                              # 300 ms, category Default
VOICES = ["LockOn", "KillShot", "Eject", "Briefing", "MailVoice"]      # 1000 ms, category Default
CUES = [(name, 60000, 2) for name in MUSIC] + [(name, 300, 1) for name in SFX] + \
       [(name, 1000, 1) for name in VOICES]                             # name, length ms, category
WAVE_BANKS = ["BGM", "SFX", "Voice"]


def name64(name):
    return name.encode("utf-8").ljust(64, b"\0")


def xgs():
    header_size = 77
    categories = b"".join(struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, 0xB4, 0) for _ in CATEGORIES)
    # "Distance": public (0x01) cue-instance (0x04) variable, 0..1000000 (Cue.SetVariable needs both flags)
    variables = struct.pack("<Bfff", 0x05, 0.0, 0.0, 1000000.0)
    category_names = b"".join(n.encode("ascii") + b"\0" for n in CATEGORIES)
    variable_names = b"Distance\0"
    cat_off = header_size
    var_off = cat_off + len(categories)
    cat_names_off = var_off + len(variables)
    var_names_off = cat_names_off + len(category_names)
    header = (b"XGSF" + struct.pack("<HHHIIB", 46, 42, 0, 0, 0, 1)
              + struct.pack("<HHHH", len(CATEGORIES), 1, 0, 0)
              + struct.pack("<HHH", 0, 0, 0)
              + struct.pack("<II", cat_off, var_off) + bytes(16)
              + struct.pack("<II", cat_names_off, var_names_off) + bytes(12))
    assert len(header) == header_size
    return header + categories + variables + category_names + variable_names


def xsb():
    header_size = 74
    names = b"".join(n.encode("utf-8") + b"\0" for n, _, _ in CUES)
    banks = b"".join(name64(n) for n in WAVE_BANKS)
    banks_off = header_size
    names_off = banks_off + len(banks)
    cues_off = names_off + len(names)
    sounds_off = cues_off + 5 * len(CUES)
    # One sound per (length, category); sound = 19 bytes, then its 23-byte event list.
    kinds = sorted({(ms, cat) for _, ms, cat in CUES})
    sounds, where = b"", {}
    for ms, cat in kinds:
        here = sounds_off + len(sounds)
        where[(ms, cat)] = here
        events_off = here + 19
        sound = (struct.pack("<BHBhBH", 0x01, cat, 0xB4, 0, 0, 19)     # complex sound
                 + struct.pack("<BBIHH", 1, 0xB4, events_off, 0, 0))   # one clip
        event = struct.pack("<BIHHBf", 1, 8 | (ms << 5), 0, 0, 0, 0.0) + bytes(9)  # one Volume event at ms
        assert len(sound) == 19 and len(event) == 23
        sounds += sound + event
    cues = b"".join(struct.pack("<BI", 0, where[(ms, cat)]) for _, ms, cat in CUES)
    header = (b"SDBK" + struct.pack("<HHHIIB", 46, 43, 0, 0, 0, 1)
              + struct.pack("<HHHHBHHH", len(CUES), 0, 0, len(CUES), len(WAVE_BANKS), len(kinds), len(names), 0)
              + struct.pack("<III", cues_off, 0, names_off) + bytes(12)
              + struct.pack("<I", banks_off) + bytes(12))
    assert len(header) == header_size
    return header + banks + names + cues + sounds


def xwb(bank_name):
    """One wave: 0.1 s of silent mono 16-bit 44100 Hz PCM."""
    header_size = 52
    bank_data = struct.pack("<ii", 0, 1) + name64(bank_name) + struct.pack("<iiii", 24, 0, 0, 0) + bytes(8)
    samples = 4410
    wave = bytes(samples * 2)
    pcm_mono_16bit_44100 = 0 | (1 << 2) | (44100 << 5) | (2 << 23) | (1 << 31)
    metadata = struct.pack("<iIiiii", samples << 4, pcm_mono_16bit_44100, 0, len(wave), 0, 0)
    data_off = header_size
    meta_off = data_off + len(bank_data)
    wave_off = meta_off + len(metadata)
    segments = [(data_off, len(bank_data)), (meta_off, len(metadata)), (0, 0), (0, 0), (wave_off, len(wave))]
    header = b"WBND" + struct.pack("<ii", 46, 44) + b"".join(struct.pack("<ii", o, n) for o, n in segments)
    assert len(header) == header_size
    return header + bank_data + metadata + wave


if __name__ == "__main__":
    files = {"Music_Archive.xgs": xgs(), "Sound.xsb": xsb()}
    for bank in WAVE_BANKS:
        files[bank + ".xwb"] = xwb(bank)
    for name, data in files.items():
        with open(os.path.join(HERE, name), "wb") as f:
            f.write(data)
        print("%-18s %6d bytes" % (name, len(data)))
