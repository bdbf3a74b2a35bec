#!/usr/bin/env python3
"""Writes the placeholder content of Rasternauts under 014_Rasternauts/Content:
blank PNG textures (sized as the code cuts them into frames or tiles), silent WAV sound
effects, the .spritefont files, and Content.mgcb. Content.mgcb keeps every line from the
"# Levels" comment on (written by hand with the level data). The data XML files and
ParticleEffects/Vector.xml are written by hand; the XACT music comes from make_xact.py."""
import os
import struct
import zlib

CONTENT = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'Content')

CLEAR = (0, 0, 0, 0)              # drawn over the scene: lights, tilemaps
GREY = (128, 128, 128, 255)       # menus, sprites, terrain
WHITE = (255, 255, 255, 255)      # tinted by the code: neon lines, particles, bullets

TEXTURES = {}


def add(prefix, names, w, h, fill=GREY):
    for name in names.split('|'):
        TEXTURES[prefix + name] = (w, h, fill)


# Skin (GameGui.LoadContent and the screens' LoadContent, path "Skin/Graphics/").
S = 'Skin/Graphics/'
add(S, 'Large Logo', 512, 192)
add(S, 'Small Logo', 256, 96)
add(S, 'Mostly Fictional', 512, 256)
add(S, 'Loading', 128, 32)
add(S, 'panel|Speech|Storage', 64, 64)      # panel and Speech: 15 px nine-slice borders
add(S, 'Time|joypadSpeechNotify|keyboardSpeechNotify', 32, 32)
add(S, 'Cursors/normal|Cursors/mouseover|Cursors/mousedown', 16, 16)
add(S, 'Cursors/Crosshair|Cursors/DigitalHelper', 32, 32)
add(S, 'Hud/Token|Hud/Target', 32, 32)
add(S + 'Hud/Weapon/', 'Pistol|Machine Gun|Shotgun|Plasma|Multigun|Arnor|Miko', 96, 48)
add(S + 'Hud/Weapon/', 'Power 1|Power 2|Power 3|Power 4|Power 5', 24, 24)
add(S + 'Hud/Weapon/', 'Speed|Damage', 48, 48)
add(S + 'Controls/', 'Y|Controller1|Controller2|Controller3|Controller4', 32, 32)
add(S + 'Controls/', 'Pad', 256, 160)
add(S + 'Controls/', 'Keyboard', 256, 96)
add(S + 'Controls/', 'Mouse', 64, 96)
add(S + 'Controls/', 'joypadMove|joypadAdjust|joypadSelect|joypadBack'
    '|keyboardMove|keyboardAdjust|keyboardSelect|keyboardBack', 48, 32)
add(S + 'Difficulty/', 'Very Easy|Easy|Normal|Hard', 128, 128)
add(S + 'Character Profile/', 'Rose|Joe|Clyde|Erica|Frank|Arnor|Miko', 128, 160)
add(S + 'Character Profile/', 'Low Power|Medium Power|High Power|Low Rate|Medium Rate|High Rate'
    '|8 Way Aiming|360 Aiming', 64, 32)
add(S + 'Help/', 'Moving|Jumping|Shooting|Aiming|Token|Power Ups|Vectornauts|Switch|Pulsar|Tutorial',
    256, 144)
add(S + 'Levels/Story/', 'Trial|Story|Arnor', 256, 144)
# Level thumbnails must share the height of Default, else Default is shown.
add(S + 'Levels/', 'Default|Intro|Armed and Ready|World 1|World 2|World 3|Attack|Astro|Ending'
    '|World 1/Enter|World 1/Hub|World 1/Boss'
    '|' + '|'.join('World 1/1-%d' % i for i in range(1, 11))
    + '|World 2/Base|World 2/Enter|World 2/Hub|World 2/Boss|World 2/Enter 2'
    '|' + '|'.join('World 2/2-%d' % i for i in range(1, 6))
    + '|World 3/Base|World 3/Outside|World 3/Hub|World 3/Boss'
    '|' + '|'.join('World 3/3-%d' % i for i in range(1, 6))
    + '|Attack/Attack|Attack/Roof|Attack/Return'
    '|Finale/F-1|Finale/F-2|Finale/F-3|Finale/F-4|Finale/Boss'
    '|Trial/Trial 1|Trial/Trial 2|Trial/Trial 3'
    '|Arnor/Arnor 1|Arnor/Arnor 2|Arnor/Arnor 3|Arnor/Arnor 4', 192, 108)

# Engine (RoseEngine.LoadContent). Grid sheets hold every frame the code shows, cut as
# AnimTexture(texture, tileW, tileH) row by row.
G = 'Graphics/'
add(G + '2D/', 'Neon|DirtOutline|Raster Mesh Border|Raster Crate Border|Particle', 16, 16, WHITE)
add(G + 'Weapons/', 'Bullet', 24, 24, WHITE)
add(G + 'Objects/', 'Door', 4 * 96, 128)              # frames 0-3
add(G + 'Objects/', 'Switch', 64, 128)
add(G + 'Objects/', 'Token', 7 * 45, 45)              # frames 0-6 (colours)
add(G + 'Objects/', 'Power Ups', 5 * 72, 72)          # frame = power-up type 0-4
add(G + 'Objects/', 'Target', 2 * 72, 72)             # off, on
add(G + 'Objects/', 'Black Hole', 3 * 128, 128)       # frames 0-2
add(G + 'Objects/', 'Pulsar', 128, 128)
add(G + 'Objects/Lights/', 'Point', 64, 64, CLEAR)
add(G + 'Objects/Lights/', 'Lamp', 64, 108, CLEAR)
add(G + 'Objects/Lights/', 'Spotlight', 156, 83, CLEAR)
add(G + 'Objects/Lights/', 'ScaledLight', 32, 32, CLEAR)
# Light fixtures: frame 0 lit, frame 1 broken.
add(G + 'Objects/Lights/', 'Vector Point|Vector Spotlight', 2 * 48, 48)
add(G + 'Objects/Lights/', 'Vector Lamp', 2 * 28, 52)
add(G + 'Objects/Lights/', 'Raster Point|Raster Spotlight', 2 * 51, 51)
add(G + 'Objects/Lights/', 'Raster Lamp', 2 * 30, 48)
add(G + 'Characters/Vectors/', 'Geometry', 6 * 96, 96)   # frame = subtype 0-5
add(G + 'Characters/Vectors/', 'Asteroid', 3 * 128, 128)
add(G + 'Characters/Vectors/', 'Generator', 128, 128)
add(G + 'Characters/Vectors/', 'Boss Arm', 1012, 600)
add(G + 'Characters/Vectors/', 'Boss Head', 1480, 1196)
# Sheets cut by the rectangles of their .anim files (Data/Animations).
add(G + 'Characters/Rasternauts/', 'Rose|Joe|Clyde|Erica|Frank|Arnor|Miko|Scientist', 256, 256)
add(G + 'Characters/Vectors/', 'Vectornaut|Vector Boss|Boss Eye|Small RoboTank|RoboTank|Tank|Big Tank'
    '|Tank Platform|Turret|Fireball Turret', 256, 256)
add(G + 'Terrain/', 'Mesh|Ladder|Spike Up|Spike Down|Spike Left|Spike Right', 64, 64)
add(G + 'Terrain/Raster/', 'Dirt Wall|Stair Down|Stair Up|Floor|Girder|Brick|Crate|Soil|Mesh|Ladder'
    '|Spikes|Lift|Door|Metal', 64, 64)
# Tilemaps: 2 x 2 tiles of the size RoseTilemap cuts them in.
add(G + 'Tilemaps/', 'Forest|Base|Droplet|Star', 2 * 64, 2 * 64, CLEAR)
add(G + 'Tilemaps/', 'Cloud|Rain|Jotter', 2 * 128, 2 * 128, CLEAR)
add(G + 'Tilemaps/', 'Signs', 2 * 96, 2 * 48, CLEAR)
add(G + 'Tilemaps/', 'Soil BG|Panel|Raster Rain|Rusty Panel|Railing|Lamp Post|Equipment|Pipes|Comms'
    '|Whiteboard|Pixel Plateau', 2 * 96, 2 * 96, CLEAR)

SFX = 'Audio/Sound Effects/'
SOUNDS = [SFX + n for n in (
    'Explosions/Big Explosion|Explosions/Medium Explosion|Explosions/Boom|Explosions/Massive Explosion'
    '|Impacts/Landing|Impacts/Pounding|Impacts/Projectile Hit|Impacts/Big Splash|Impacts/Lava Hiss'
    '|Impacts/Punch Whoosh|Impacts/Bubble Pop|Interactions/Switch|Interactions/Teleport'
    '|Pain/Man|Pain/Woman|Pain/Boss|Pain/Final Boss|Tokens/Token 1|Tokens/Token Hit 1|Tokens/power up'
    '|Weapons/Pistol|Weapons/Machine Gun|Weapons/Spread|Weapons/Flame|Weapons/Fireball|Menu/Menu').split('|')]
SOUNDS += ['Audio/Ambient/' + n for n in
           'Base|Rainfall|Cave|Storage Cube|Space|Forest Wind|Mountain Wind|Bombing'.split('|')]

# Skin fonts (GameGui.LoadContent), point sizes.
FONTS = {'Menu': 24, 'Help': 18, 'Metrics': 14, 'Speech': 12, 'BadgeBig': 20, 'BadgeSmall': 9}

DATA = ['Data/Spawns/Spawns', 'Data/Weapons/Vector Weapons', 'Data/Weapons/Raster Weapons',
        'Data/Weapons/Modifiers', 'Data/Particles/Particles', 'Data/Particles/Emitters',
        'Data/Dialogue/All Levels', 'Data/Characters/Characters']

SPRITEFONT = '''<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>DejaVu Sans</FontName>
    <Size>%d</Size>
    <Spacing>0</Spacing>
    <UseKerning>true</UseKerning>
    <Style>Regular</Style>
    <DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions>
      <CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion>
      <CharacterRegion><Start>&#160;</Start><End>&#255;</End></CharacterRegion>
    </CharacterRegions>
  </Asset>
</XnaContent>
'''

MGCB_HEAD = '''# Rasternauts content, built into the program's Content/ folder by ../Content.targets.
# By hand, from this folder (mgcb-ffprobe and mgcb-ffmpeg on PATH, 002_ContentDataTypes built):
#   DOTNET_ROLL_FORWARD=Major dotnet mgcb /@:Content.mgcb
# Written by ../tools/make_content.py, which keeps every line from "# Levels" on.

#----------------------------- Global Properties ----------------------------#

/outputDir:bin/$(Platform)
/intermediateDir:obj/$(Platform)
/platform:DesktopGL
/config:Debug
/profile:HiDef
/compress:False

#-------------------------------- References --------------------------------#

/reference:../../002_ContentDataTypes/bin/$(Configuration)/net10.0/ContentDataTypes.dll

#---------------------------------- Content ---------------------------------#
'''


def write_png(path, w, h, rgba):
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    row = b'\0' + bytes(rgba) * w
    png = (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 6, 0, 0, 0))
           + chunk(b'IDAT', zlib.compress(row * h, 9)) + chunk(b'IEND', b''))
    with open(path, 'wb') as f:
        f.write(png)


def write_wav(path, rate=22050, samples=2205):
    data = b'\0\0' * samples   # 0.1 s of silence, 16-bit mono
    with open(path, 'wb') as f:
        f.write(b'RIFF' + struct.pack('<I', 36 + len(data)) + b'WAVE'
                + b'fmt ' + struct.pack('<IHHIIHH', 16, 1, 1, rate, rate * 2, 2, 16)
                + b'data' + struct.pack('<I', len(data)) + data)


def out(name):
    path = os.path.join(CONTENT, name)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    return path


def main():
    for name, (w, h, fill) in TEXTURES.items():
        write_png(out(name + '.png'), w, h, fill)
    for name in SOUNDS:
        write_wav(out(name + '.wav'))
    for name, size in FONTS.items():
        with open(out('Skin/Fonts/%s.spritefont' % name), 'w') as f:
            f.write(SPRITEFONT % size)

    mgcb = os.path.join(CONTENT, 'Content.mgcb')
    levels = ''
    if os.path.exists(mgcb):
        with open(mgcb) as f:
            text = f.read()
        at = text.find('\n# Levels')
        if at >= 0:
            levels = '\n' + text[at + 1:]
    lines = [MGCB_HEAD, '# Textures', '/importer:TextureImporter', '/processor:TextureProcessor']
    lines += ['/build:%s.png' % n for n in TEXTURES]
    lines += ['', '# Fonts', '/importer:FontDescriptionImporter', '/processor:FontDescriptionProcessor']
    lines += ['/build:Skin/Fonts/%s.spritefont' % n for n in FONTS]
    lines += ['', '# Sound effects', '/importer:WavImporter', '/processor:SoundEffectProcessor']
    lines += ['/build:%s.wav' % n for n in SOUNDS]
    lines += ['', '# Effect: a stock material, loaded as a BasicEffect',
              '/importer:XmlImporter', '/processor:PassThroughProcessor', '/build:ParticleEffects/Vector.xml']
    lines += ['', '# Data tables (ContentDataTypes)']
    lines += ['/build:%s.xml' % n for n in DATA]
    with open(mgcb, 'w') as f:
        f.write('\n'.join(lines) + '\n' + levels)


if __name__ == '__main__':
    main()
