#!/usr/bin/env python3
"""Stand-in for the Windows commands the tool runs (PowerShell.exe, powercfg.exe, netsh.exe,
SecEdit.exe), answering for the arguments the tool passes from the host data in hostdata/.
setup.sh links each command name to this script."""
import json
import os
import sys

HOSTDATA = os.path.join(os.path.dirname(os.path.realpath(__file__)), "hostdata")


def read(name, mode="r"):
    with open(os.path.join(HOSTDATA, name), mode, **({} if "b" in mode else {"encoding": "utf-8"})) as f:
        return f.read()


def windows_path(path):
    # The tool builds paths with backslashes; Mono's path mapping turns them into these.
    return path.replace("\\", "/").replace("//", "/")


def option(args, name):
    lowered = [a.lower() for a in args]
    return args[lowered.index(name) + 1] if name in lowered and lowered.index(name) + 1 < len(args) else None


def powershell(args):
    command = " ".join(args)
    source = "disks.json" if "Get-PhysicalDisk" in command else "printers.json" if "Get-Printer" in command else None
    if source is None:
        sys.stderr.write("The term is not recognized as the name of a cmdlet: " + command + "\r\n")
        return 1
    fields = command.split("Select-Object", 1)[1].split("|")[0].strip().split(",") if "Select-Object" in command else None
    items = [{k: v for k, v in item.items() if fields is None or k in fields} for item in json.loads(read(source))]
    sys.stdout.write(json.dumps(items if len(items) != 1 else items[0], ensure_ascii=False, indent=4).replace("\n", "\r\n") + "\r\n")
    return 0


def powercfg(args):
    output = option(args, "/output")
    if "/batteryreport" not in [a.lower() for a in args] or output is None:
        sys.stderr.write("無効なパラメーターです。\r\n")
        return 1
    with open(windows_path(output), "wb") as f:
        f.write(read("battery.xml", "rb"))
    sys.stdout.write("バッテリ寿命レポートがファイル パス " + output + " に保存されました。\r\n")
    return 0


def netsh(args):
    if [a.lower() for a in args[:3]] != ["wlan", "show", "interface"] and [a.lower() for a in args[:3]] != ["wlan", "show", "interfaces"]:
        sys.stdout.write("次のコマンドが見つかりませんでした: " + " ".join(args) + "\r\n")
        return 1
    sys.stdout.write(read("netsh-wlan.txt").replace("\n", "\r\n"))
    return 0


def secedit(args):
    cfg = option(args, "/cfg")
    if "/export" not in [a.lower() for a in args] or cfg is None:
        sys.stderr.write("タスクは正しく完了しませんでした。\r\n")
        return 1
    with open(windows_path(cfg), "wb") as f:
        f.write(b"\xff\xfe" + read("secpol.inf").replace("\n", "\r\n").encode("utf-16-le"))
    sys.stdout.write("タスクは正しく完了しました。\r\n")
    return 0


COMMANDS = {"powershell.exe": powershell, "powercfg.exe": powercfg, "netsh.exe": netsh, "secedit.exe": secedit}

if __name__ == "__main__":
    name = os.path.basename(sys.argv[0]).lstrip("\\").lower()
    sys.exit(COMMANDS[name](sys.argv[1:]))
