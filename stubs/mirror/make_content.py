#!/usr/bin/env python3
"""Stand-in for the content of the launcher's resource mirror (the real file host is not on this
machine). Builds the tree that serve.py serves, laid out as in the mirror contract: launcher version
and updater, game manifest/archive/files, CEF archive, driver installer, news and mods.
Usage: make_content.py [--out DIR] [--version X.Y.Z]"""
import argparse, hashlib, io, json, os, shutil, struct, zipfile, zlib

HERE = os.path.dirname(os.path.abspath(__file__))

# Stand-in programs: record their arguments next to themselves.
RECORDER = '#!/bin/sh\n# Stand-in for {what}: records its arguments.\nprintf "%s\\n" "$*" >> "$(dirname "$0")/{name}.args"\nexit 0\n'
GTA_SA = ('#!/bin/sh\n# Stand-in for the game executable: records its arguments, stays alive a while.\n'
          'printf "%s\\n" "$@" > "$(dirname "$0")/gta_sa.args"\nsleep 20\nexit 0\n')

# path -> (text, mode)
GAME = {
    "gta_sa": (GTA_SA, 0o755),
    "data/main.scm": ("stand-in main script\n", 0o644),
    "data/weapon.dat": ("# weapon  damage  range\ncolt45  25  35\nak47  30  70\n", 0o644),
    "modloader/modloader.ini": ("[Folder.Config]\nEnableMenu=true\n\n[Profiles.Default.IgnoreMods]\n", 0o644),
}
CEF = {"cef.conf": ("enabled=true\n", 0o644), "locales/ru.txt": ("ru\n", 0o644)}

NEWS = ["Открытие сервера", "Большое обновление", "Новые машины", "Летний турнир", "Технические работы"]

MODS = [
    {"id": "hud", "title": "HUD", "author": "Автор 1", "version": "1.1.0", "canBeEnabled": True,
     "description": {"short": "Новый интерфейс", "long": "Переработанный интерфейс игры."},
     "conflictsWith": [], "dependsOn": []},
    {"id": "hud-extra", "title": "HUD Extra", "author": "Автор 2", "version": "1.0.0", "canBeEnabled": True,
     "description": {"short": "Дополнение к HUD", "long": "Дополнительные элементы для HUD."},
     "conflictsWith": [], "dependsOn": ["hud"]},
    {"id": "classic-hud", "title": "Classic HUD", "author": "Автор 3", "version": "2.0.0", "canBeEnabled": True,
     "description": {"short": "Классический интерфейс", "long": "Интерфейс как в оригинальной игре."},
     "conflictsWith": ["hud"], "dependsOn": []},
]


def png(rgb, size=16):
    """A solid-colour RGB PNG."""
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    raw = b"".join(b"\0" + bytes(rgb) * size for _ in range(size))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


def zip_bytes(files):
    """files: path -> (text|bytes, mode); unix permissions are kept in external_attr."""
    buf = io.BytesIO()
    with zipfile.ZipFile(buf, "w", zipfile.ZIP_DEFLATED) as z:
        for path, (data, mode) in files.items():
            info = zipfile.ZipInfo(path, (2024, 1, 1, 0, 0, 0))
            info.create_system, info.external_attr = 3, (0o100000 | mode) << 16
            info.compress_type = zipfile.ZIP_DEFLATED
            z.writestr(info, data)
    return buf.getvalue()


def write(out, rel, data, mode=0o644):
    path = os.path.join(out, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data.encode() if isinstance(data, str) else data)
    os.chmod(path, mode)


def write_json(out, rel, obj):
    write(out, rel, json.dumps(obj, ensure_ascii=False, indent=2))


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("--out", default=os.path.join(HERE, "www"))
    ap.add_argument("--version", default="1.0.3")
    a = ap.parse_args()
    out = a.out
    shutil.rmtree(out, ignore_errors=True)

    write_json(out, "launcher/version.json", {
        "version": a.version, "kind": 1, "message": "Доступно обновление лаунчера.",
        "messages": {a.version: f"Версия {a.version}: исправления и улучшения."}})
    write(out, "launcher/updater", RECORDER.format(name="updater", what="the launcher's updater program"), 0o755)
    write(out, "drivers/installer", RECORDER.format(name="installer", what="the driver installer (DirectX, VC++)"), 0o755)

    files = []
    for path, (text, mode) in GAME.items():
        if path.endswith(".ini"):  # the player's modloader settings: in the archive, never checked
            continue
        data = text.encode()
        write(out, "game/files/" + path, data, mode)
        files.append({"path": path, "size": len(data), "sha256": hashlib.sha256(data).hexdigest()})
    write_json(out, "game/manifest.json", {"version": "1", "archive": "game/game.zip", "files": files})
    write(out, "game/game.zip", zip_bytes(GAME))
    write(out, "cef/cef.zip", zip_bytes(CEF))

    colours = [(200, 60, 60), (60, 160, 80), (60, 100, 200), (220, 180, 40), (140, 70, 180)]
    write_json(out, "news/news.json", [
        {"title": t, "slug": f"https://project.example/news/{n}", "thumbnail": f"news/{n}.png"}
        for n, t in enumerate(NEWS, 1)])
    for n, c in enumerate(colours, 1):
        write(out, f"news/{n}.png", png(c))

    for m, c in zip(MODS, colours):
        m["image"], m["archive"] = f"mods/{m['id']}.png", f"mods/{m['id']}.zip"
        write(out, m["image"], png(c))
        write(out, m["archive"], zip_bytes({f"{m['id']}.asi": (f"stand-in plugin {m['id']}\n".encode(), 0o644),
                                            "readme.txt": (f"{m['title']} {m['version']}\n", 0o644)}))
    write_json(out, "mods/mods.json", MODS)
    print(out)


if __name__ == "__main__":
    main()
