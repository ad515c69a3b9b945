#!/bin/sh
# Builds the sensor-math stand-in and packs it as the program ships the maker's DLL:
# src/Assets/Resources/NewMath/NewMath_<version>.bytes, a zip of NewMath.dll and DllVer.txt
# (DllUpdateService unpacks it into the Sensor folder; the same zip is what a server hands out).
set -eu

here=$(cd "$(dirname "$0")" && pwd)
version=1.0.0.0
out="$here/../../src/Assets/Resources/NewMath"
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

dotnet build "$here/NewMath.csproj" -c Release -o "$work/bin" -nologo -v quiet
cp "$work/bin/NewMath.dll" "$work/NewMath.dll"
printf '%s' "$version" > "$work/DllVer.txt"

mkdir -p "$out"
rm -f "$out"/NewMath_*.bytes
(cd "$work" && python3 -m zipfile -c "$out/NewMath_$version.bytes" NewMath.dll DllVer.txt)
echo "Resources/NewMath/NewMath_$version.bytes"
