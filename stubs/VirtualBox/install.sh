#!/bin/sh
# Installs the stand-in for VirtualBox (no virtualisation; see Program.cs) at /usr/lib/virtualbox/, the path the
# program uses on Linux: VBoxStandIn.exe and the wrappers vboxwebsrv and VBoxManage. Run as root after the build.
# usage: install.sh [folder holding VBoxStandIn.exe, default <repo>/bin/Debug] | install.sh -r (removes it again)
set -e
dest=/usr/lib/virtualbox
for f in "$dest/vboxwebsrv" "$dest/VBoxManage"; do  # a real VirtualBox stays untouched
  if [ -e "$f" ] && ! grep -q "Stand-in for VirtualBox" "$f"; then echo "install.sh: $f is not the stand-in" >&2; exit 1; fi
done
if [ "$1" = "-r" ]; then
  rm -f "$dest/vboxwebsrv" "$dest/VBoxManage" "$dest/VBoxStandIn.exe"
  rmdir "$dest" 2>/dev/null || true
  exit 0
fi
src="${1:-$(cd "$(dirname "$0")/../.." && pwd)/bin/Debug}"
[ -f "$src/VBoxStandIn.exe" ] || { echo "install.sh: $src/VBoxStandIn.exe not found: build stubs/VirtualBox first" >&2; exit 1; }
mono="$(command -v mono)" || { echo "install.sh: mono not found" >&2; exit 1; }
mkdir -p "$dest"
cp "$src/VBoxStandIn.exe" "$dest/VBoxStandIn.exe"
printf '#!/bin/sh\n# Stand-in for VirtualBox'"'"'s web service (vboxwebsrv): SOAP over HTTP, no virtualisation.\nexec %s %s/VBoxStandIn.exe vboxwebsrv "$@"\n' "$mono" "$dest" > "$dest/vboxwebsrv"
printf '#!/bin/sh\n# Stand-in for VirtualBox'"'"'s command line tool (VBoxManage), no virtualisation.\nexec %s %s/VBoxStandIn.exe VBoxManage "$@"\n' "$mono" "$dest" > "$dest/VBoxManage"
chmod 755 "$dest/vboxwebsrv" "$dest/VBoxManage"
echo "VirtualBox stand-in installed in $dest"
