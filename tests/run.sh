#!/usr/bin/env bash
# End-to-end tests: the built program runs in tmux, keys are typed with send-keys and the
# screen is read with capture-pane. It runs in a mount namespace of its own, so that a
# tmpfs mounted there is one more drive for the cleanup to go through.
set -u
[ -n "${PREREQS_TEST_NAMESPACE:-}" ] || PREREQS_TEST_NAMESPACE=1 exec unshare -m bash "$0" "$@"

root=$(cd "$(dirname "$0")/.." && pwd)
project="$root/src/Silently_Install_ALL_PM_Prereqs"
tmp=$(mktemp -d)
trap 'umount "$tmp/drive" 2> /dev/null; rm -rf "$tmp"' EXIT
dotnet build "$project" -c Release > "$tmp/build.log" || { cat "$tmp/build.log"; exit 1; }
program="dotnet $project/bin/Release/net10.0/Silently_Install_ALL_PM_Prereqs.dll"

tm() { tmux -L "prereqs-tests-$$" -f /dev/null "$@"; }

# shows PATTERN [gone]: waits up to 20 s for the screen to show the extended regex PATTERN
# (with "gone", to stop showing it); prints the screen when it does not.
shows() {
	for _ in $(seq 200); do
		if tm capture-pane -p | grep -qE -- "$1"; then [ -z "${2:-}" ] && return 0
		elif [ -n "${2:-}" ]; then return 0; fi
		sleep 0.1
	done
	echo "  waited for /$1/ ${2:-to show} on the screen:"; tm capture-pane -p; return 1
}

# start DIR: starts the program in DIR and passes its introduction.
start() {
	tm new-session -d -x 120 -y 40 -c "$1" "$program"
	shows "Press any key to continue" && tm send-keys x && shows "^Choice:"
}

# A folder with the stand-in installers.
installers() {
	local dir; dir=$(mktemp -d -p "$tmp")
	cp -P "$root"/stubs/*.exe "$dir"
	echo "$dir"
}

cancel() {
	local dir; dir=$(installers)
	start "$dir" && tm send-keys Enter &&
		shows "Invalid response. Please enter either 'y' or 'n'." && tm send-keys x &&
		shows "Invalid response" gone && shows "Are you sure you want to install" &&
		tm send-keys n Enter && shows "Installation cancelled!" &&
		{ [ ! -e "$dir/installed.log" ] || { echo "  an installer ran"; return 1; }; }
}

remnants=(eula.1033.txt globdata.ini install.exe install.ini install.res.1033.dll VC_RED.cab VC_RED.MSI vcredist.bmp)

install_and_cleanup() {
	local dir drive="$tmp/drive" file; dir=$(installers)
	mkdir "$drive"
	printf '#!/bin/sh\ntouch ran\n' > "$dir/Silently_Install_ALL_PM_Prereqs.exe"
	chmod +x "$dir/Silently_Install_ALL_PM_Prereqs.exe"
	printf '#!/bin/sh\n' > "$dir/Broken.exe"
	echo VisualBasicPowerPacksSetup.exe > "$dir/installed.log"
	mount -t tmpfs prereqs-drive "$drive" || return 1
	(cd "$drive" && touch "${remnants[@]}" notes.txt)

	start "$dir" && tm send-keys y Enter && shows "All necessary prereqs for PM have been installed!" &&
		shows "^VCRedist 2008 - VC\+\+ 9.0 - SP1 \(64bit\) +COMPLETED" &&
		shows "^VisualBasicPowerPacksSetup +FAILED \(A newer version" &&
		shows "^An error occurred: .*Broken.exe" || return 1
	[ ! -e "$dir/ran" ] || { echo "  Silently_Install_ALL_PM_Prereqs.exe ran"; return 1; }

	tm send-keys x && shows "Cleanup completed!" || return 1
	for file in "${remnants[@]}"; do
		[ ! -e "$drive/$file" ] || { echo "  $file was not deleted"; return 1; }
	done
	[ -e "$drive/notes.txt" ] || { echo "  notes.txt was deleted"; return 1; }
}

passed=0 failed=0
for test in cancel install_and_cleanup; do
	if $test; then passed=$((passed + 1)); echo "ok: $test"
	else failed=$((failed + 1)); echo "FAILED: $test"; fi
	tm kill-server 2> /dev/null
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
