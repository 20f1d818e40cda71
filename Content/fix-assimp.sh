#!/bin/sh
# Makes the MonoGame content builder (dotnet-mgcb 3.8.3) able to import models on Debian 12.
# Its bundled linux-x64 and linux-arm64 libassimp.so need glibc 2.38 (Debian 12 has 2.36), so when the
# bundled one cannot load, it is replaced by Debian's libassimp.so.5 (apt package libassimp5).
# Usage: fix-assimp.sh TOOL_DIR   (ArcLancer.csproj runs it on the tool's folder before building content)
set -e
dir=${1:?usage: fix-assimp.sh MGCB_TOOL_DIRECTORY}
case $(uname -m) in
  x86_64) rid=linux-x64; triplet=x86_64-linux-gnu ;;
  aarch64) rid=linux-arm64; triplet=aarch64-linux-gnu ;;
  *) exit 0 ;;
esac
system=/usr/lib/$triplet/libassimp.so.5
find "$dir" -path "*/runtimes/$rid/native/libassimp.so" | while read -r lib; do
  if ldd "$lib" 2>&1 | grep -q 'not found'; then
    if [ ! -e "$system" ]; then
      echo "fix-assimp.sh: error: $lib cannot load and $system is missing: apt-get install libassimp5" >&2
      exit 1
    fi
    cp -L "$system" "$lib.new" && mv -f "$lib.new" "$lib"
    echo "fix-assimp.sh: replaced $lib by $system"
  fi
done
