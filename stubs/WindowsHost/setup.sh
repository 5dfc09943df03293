#!/usr/bin/env bash
# Puts the Windows command stand-ins (wincmd.py) where the tool looks for them under Mono:
# on PATH by name, as "\<name>" (Process.Start of "\netsh.exe" looks up that literal name on PATH,
# then runs "<dir>/netsh.exe"), and as "/<name>" for FileVersionInfo of "\netsh.exe".
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
bin="${1:-/usr/local/bin}"
for name in PowerShell.exe powercfg.exe netsh.exe SecEdit.exe; do
  ln -sf "$here/wincmd.py" "$bin/$name"
done
for name in netsh.exe powercfg.exe; do
  ln -sf "$here/wincmd.py" "$bin/\\$name"
  ln -sf "$here/wincmd.py" "/$name"
done
