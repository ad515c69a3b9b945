#!/bin/sh
# Builds the Config text assets that Global.LoadResourceTextfile reads through Resources:
# each src/Assets/Config/<name>.json is zero-padded to a 16-byte multiple and AES-256-CBC
# encrypted as LibAES256 does (key from src/LibAES256.cs, zero IV, no further padding),
# then written to src/Assets/Resources/Config/<name>.bytes.
# LoadResourceTextfile trims trailing 0x00 bytes of the cipher text before decrypting, so a
# file whose last cipher byte comes out 0x00 gets one more zero block until it does not.
set -eu

here=$(cd "$(dirname "$0")" && pwd)
out="$here/../Resources/Config"
key=$(sed -n 's/.*byte\[\] Key = .*GetBytes("\([^"]*\)").*/\1/p' "$here/../../LibAES256.cs")
if [ "$(printf %s "$key" | wc -c)" -ne 32 ]; then
    echo "make-config: no 32-byte key found in src/LibAES256.cs" >&2
    exit 1
fi
hexkey=$(printf %s "$key" | od -An -tx1 -v | tr -d ' \n')
iv=00000000000000000000000000000000

mkdir -p "$out"
for json in "$here"/*.json; do
    name=$(basename "$json" .json)
    size=$(wc -c < "$json")
    pad=$(( (16 - size % 16) % 16 ))
    while :; do
        { cat "$json"; head -c "$pad" /dev/zero; } |
            openssl enc -aes-256-cbc -K "$hexkey" -iv "$iv" -nopad > "$out/$name.bytes"
        [ "$(tail -c 1 "$out/$name.bytes" | od -An -tx1 | tr -d ' \n')" != "00" ] && break
        pad=$((pad + 16))
    done
    echo "Config/$name.bytes"
done
