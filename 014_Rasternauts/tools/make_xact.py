#!/usr/bin/env python3
"""Writes the XACT music files that GameAudio opens (Content/Audio/Music): the settings
Music.xgs (categories Global, Default and Music), Wave Bank.xwb (one short silent wave per
track) and Sound Bank.xsb (one simple cue per track, each playing its wave in the Music
category), in the plainest form MonoGame's XACT readers load. The content builder cannot
build XACT projects, so these files are copied as they are."""
import os
import struct

OUT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'Content', 'Audio', 'Music')

# Cue names of GameAudio.MusicTrack Title .. Ending, in that order.
CUES = ['Forge Ahead', 'Gearing Up', 'Pulse', 'Endal', 'Infiltration', 'Drops of Dew',
        'Flesh and Steel', 'Breakdown', 'Zenith Rising', 'Navi']
CATEGORIES = ['Global', 'Default', 'Music']
MUSIC = CATEGORIES.index('Music')
BANK = b'Wave Bank'
RATE = 22050
SAMPLES = 5512          # a quarter second of 16-bit mono silence per track
NONE = 0xFFFFFFFF       # offset of a table that is not there
ZERO_DB = 0xB4          # XACT volume byte for 0 dB


def fcs16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0x8408 if crc & 1 else crc >> 1
    return crc ^ 0xFFFF


def with_crc(data):
    # The check sum covers everything after its own field (bytes 8-9).
    return data[:8] + struct.pack('<H', fcs16(data[10:])) + data[10:]


def names(strings):
    return b''.join(s.encode('ascii') + b'\0' for s in strings)


def settings():
    head = 77
    cats = head
    cat_names = cats + 10 * len(CATEGORIES)
    end = cat_names + len(names(CATEGORIES))
    data = b'XGSF' + struct.pack('<HHHIIB', 46, 42, 0, 0, 0, 3)
    data += struct.pack('<7H', len(CATEGORIES), 0, 0, 0, 0, 0, 0)
    data += struct.pack('<11I', cats, end, NONE, NONE, NONE, NONE, cat_names, end, NONE, NONE, NONE)
    for i, name in enumerate(CATEGORIES):
        # instances (0xFF: no limit), fade in, fade out (ms), instance flags, parent,
        # volume, visibility (1 background music, 2 public)
        data += struct.pack('<BHHBHBB', 0xFF, 0, 0, 0, 0xFFFF if i == 0 else 0, ZERO_DB,
                            3 if name == 'Music' else 2)
    return with_crc(data + names(CATEGORIES))


def wave_bank():
    size = SAMPLES * 2
    meta = 52 + 96
    waves = meta + 24 * len(CUES)
    data = b'WBND' + struct.pack('<II', 46, 44)
    # segments: bank data, entry meta data, seek tables, entry names, wave data
    data += struct.pack('<10I', 52, 96, meta, 24 * len(CUES), waves, 0, waves, 0, waves, size * len(CUES))
    data += struct.pack('<II', 0, len(CUES)) + BANK.ljust(64, b'\0')
    data += struct.pack('<IIIIQ', 24, 64, 4, 0, 0)
    # PCM mini format: codec 0, 1 channel, rate, block align 2, 16 bits
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)
    for i in range(len(CUES)):
        data += struct.pack('<6I', SAMPLES << 4, fmt, i * size, size, 0, 0)
    return data + b'\0' * (size * len(CUES))


def sound_bank():
    cue_names = names(CUES)
    banks = 138
    cues = banks + 64
    sounds = cues + 5 * len(CUES)
    cue_table = sounds + 12 * len(CUES)
    data = b'SDBK' + struct.pack('<HHHIIB', 46, 43, 0, 0, 0, 1)
    data += struct.pack('<HHHHBHHH', len(CUES), 0, 0, len(CUES), 1, len(CUES), len(cue_names), 0)
    data += struct.pack('<10I', cues, NONE, cue_table, NONE, NONE, NONE, banks, NONE, NONE, sounds)
    data += b'Sound Bank'.ljust(64, b'\0')
    data += BANK.ljust(64, b'\0')
    for i in range(len(CUES)):
        data += struct.pack('<BI', 0, sounds + 12 * i)
    for i in range(len(CUES)):
        # flags (simple), category, volume, pitch, priority, unused, track, wave bank
        data += struct.pack('<BHBhBHHB', 0, MUSIC, ZERO_DB, 0, 0, 0, i, 0)
    return with_crc(data + cue_names)


def main():
    os.makedirs(OUT, exist_ok=True)
    for name, data in (('Music.xgs', settings()), ('Wave Bank.xwb', wave_bank()),
                       ('Sound Bank.xsb', sound_bank())):
        with open(os.path.join(OUT, name), 'wb') as f:
            f.write(data)


if __name__ == '__main__':
    main()
