#!/usr/bin/env bash
# Stand-in for the Arial font that Windows has: a copy of DejaVu Sans whose family names read
# "Arial", put where SixLabors.Fonts' SystemFonts finds it. Run as root; running it again does no harm.
set -euo pipefail
apt-get update -qq
apt-get install -y -qq fonts-dejavu-core python3-fonttools >/dev/null
mkdir -p /usr/local/share/fonts
/usr/bin/python3 - <<'PY'
from fontTools.ttLib import TTFont
font = TTFont("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf")
for record in font["name"].names:
    if record.nameID in (1, 16):
        record.string = "Arial"
font.save("/usr/local/share/fonts/Arial.ttf")
PY
