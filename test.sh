#!/bin/bash
# Builds the solution and runs the tests under Mono with xunit.console (the tests start the site
# themselves on free ports). Ends with one line "N passed, N failed, N skipped"; exits non-zero
# on any failure.
cd "$(dirname "$0")"
fail() {
    echo "$1"
    echo "0 passed, 1 failed"
    exit 1
}
dotnet build LiveViewViewer.slnx || fail "build failed"
PACKAGES=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')
RUNNER="$PACKAGES/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
[ -f "$RUNNER" ] || fail "xunit.console.exe not found at $RUNNER"

export LVV_TESTS_TMP=$(mktemp -d /tmp/lvv-tests.XXXXXX)
RESULTS=$(mktemp /tmp/lvv-results.XXXXXX.xml)
mono "$RUNNER" tests/LiveViewViewer.Tests/bin/LiveViewViewer.Tests.dll -noshadow -xml "$RESULTS" "$@"
CODE=$?

# Should the run have died before the fixture stopped the site, stop what it left behind.
if [ -d "$LVV_TESTS_TMP" ]; then
    PORT=$(cat "$LVV_TESTS_TMP/port" 2>/dev/null)
    for pid in $(grep -l -a -F -e "$LVV_TESTS_TMP" ${PORT:+-e "$PWD/run/$PORT/"} /proc/[0-9]*/cmdline 2>/dev/null | cut -d/ -f3); do
        [ "$pid" != "$$" ] && kill -KILL "$pid" 2>/dev/null
    done
    rm -rf "$LVV_TESTS_TMP" ${PORT:+"run/$PORT"}
fi

count() {
    grep -o "<assembly [^>]*" "$RESULTS" 2>/dev/null | grep -o " $1=\"[0-9]*\"" | grep -o "[0-9]*" | head -1
}
PASSED=$(count passed)
FAILED=$(count failed)
ERRORS=$(count errors)
SKIPPED=$(count skipped)
rm -f "$RESULTS"
[ -n "$PASSED" ] || fail "the test runner wrote no results (exit code $CODE)"
FAILED=$(( ${FAILED:-0} + ${ERRORS:-0} ))
echo "$PASSED passed, $FAILED failed, ${SKIPPED:-0} skipped"
[ "$CODE" -eq 0 ] && [ "$FAILED" -eq 0 ]
