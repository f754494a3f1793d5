#!/usr/bin/env bash
# Starts the game on the PSM stand-in (stubs/). As the PSM runtime does, it presents the
# application data as /Application and the save data folder as /Documents: symbolic links at the
# filesystem root (these machines run as root). It builds the program when it is missing or older
# than its sources, then runs it with standard input passed through: the pad reads its button
# steps from there (see stubs/Core/Input/GamePad.cs).
#
# Usage:  stubs/start.sh [program arguments...] [< pad-steps.txt]
#   /Application -> <repo>/001_aldeTor/Application
#   /Documents   -> $DOCUMENTS_DIR (default <repo>/.documents), created if missing
# An existing symbolic link is replaced; a real file or folder there is never touched.
# The build log is shown (on standard error) only when the build fails.

set -euo pipefail

repo="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
app_dir="$repo/001_aldeTor/Application"
project="$repo/001_aldeTor/001_aldeTor.csproj"
dll="$repo/001_aldeTor/bin/Release/net10.0/001_aldeTor.dll"

fail() {
    echo "start.sh: $*" >&2
    exit 1
}

# link_root NAME TARGET: makes /NAME a symbolic link to TARGET.
link_root() {
    local link="/$1" target="$2"
    if [ -L "$link" ]; then
        ln -sfn "$target" "$link"
    elif [ -e "$link" ]; then
        fail "$link exists and is not a symbolic link; not replacing it"
    else
        ln -s "$target" "$link"
    fi
}

[ -d "$app_dir" ] || fail "no application folder at $app_dir"
docs_dir="${DOCUMENTS_DIR:-$repo/.documents}"
mkdir -p "$docs_dir"
docs_dir="$(cd "$docs_dir" && pwd)"

link_root Application "$app_dir"
link_root Documents "$docs_dir"

# Build when the program is missing or a source or project file is newer than it.
if [ ! -f "$dll" ] || [ -n "$(find "$repo" \( -name .git -o -name bin -o -name obj -o -name tests \
        -o -name Application -o -path "$docs_dir" \) -prune -o -type f \
        \( -name '*.cs' -o -name '*.csproj' -o -name '*.props' -o -name '*.targets' \) \
        -newer "$dll" -print -quit)" ]; then
    log="$(mktemp)"
    if ! dotnet build "$project" -c Release -nologo -v quiet >"$log" 2>&1; then
        cat "$log" >&2
        rm -f "$log"
        fail "build failed"
    fi
    rm -f "$log"
    [ -f "$dll" ] || fail "the build made no $dll"
    touch "$dll"   # up to date now, even if only files left out of the build were newer
fi

exec dotnet "$dll" "$@"
