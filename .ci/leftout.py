#!/usr/bin/env python3
"""Rewrites the left-out ItemGroup of Game.csproj: builds with every src file, leaves out the files that
fail (with their first error as the reason), and repeats until the rest builds. Run from the repo root."""
import os, re, subprocess, sys

PROJ = "Game.csproj"
START = "  <!-- First-commit files still left out of the build, each with its reason. This list only shrinks. -->\n  <ItemGroup>\n"

def write(left):
    text = open(PROJ).read()
    head, rest = text.split(START, 1)
    tail = rest[rest.index("  </ItemGroup>\n"):]
    body = "".join('    <Compile Remove="%s" /><!-- %s -->\n' % (f, r) for f, r in sorted(left.items()))
    open(PROJ, "w").write(head + START + body + tail)

def build():
    out = subprocess.run(["dotnet", "build", PROJ, "-nologo", "-v", "q", "-clp:NoSummary;ErrorsOnly"],
                         capture_output=True, text=True).stdout
    errs = {}
    for line in out.splitlines():
        m = re.match(r"\s*(.+?\.cs)\(\d+,\d+\): error (CS\d+): (.*?) \[", line)
        if not m:
            continue
        path = m.group(1).replace("\\", "/")
        i = path.find("src/")
        if i < 0:
            print(line); sys.exit("error outside src/")
        reason = (m.group(2) + ": " + m.group(3)).replace("--", "-").replace("<", "(").replace(">", ")")
        errs.setdefault(path[i:], reason[:140])
    return errs, out

before = set(re.findall(r'<Compile Remove="([^"]+)" />', open(PROJ).read()))
left = {}
while True:
    write(left)
    errs, out = build()
    if not errs:
        if "error" in out and "Build FAILED" in out:
            print(out); sys.exit(1)
        break
    for f, r in errs.items():
        left.setdefault(f, r)
    print("left out:", len(left), file=sys.stderr)
print(len(left), "files left out")
grown = sorted(f for f in left if f not in before and os.path.exists(f) and subprocess.run(
    ["git", "cat-file", "-e", "HEAD:" + f], capture_output=True).returncode == 0)
if before and grown:
    print("NEWLY LEFT OUT (the list must only shrink):", *grown, sep="\n  ")
