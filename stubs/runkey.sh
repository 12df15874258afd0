#!/bin/sh
# Stand-in for HKCU\Software\Microsoft\Windows\CurrentVersion\Run, which Windows always has and
# Mono's registry (a folder a key under $HOME/.mono/registry) lacks: creates it when it is missing.
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"
