# The run environment shared by start.sh, build.sh test and .ci/run (sourced, not run).
export MONO_IOMAP=all
