NUNIT = /usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll

all: bin/WiFiEnhancer.exe bin/libwlanapi.so

bin/WiFiEnhancer.exe: WiFiEnhancer.csproj src/*.cs src/Form1.resx src/Resources/*
	xbuild /nologo /verbosity:quiet WiFiEnhancer.csproj

bin/libwlanapi.so: stubs/wlanapi.c
	mkdir -p bin
	gcc -shared -fPIC -O2 -Wall -o $@ $<

bin/Tests.dll: tests/*.cs bin/WiFiEnhancer.exe
	mcs -nologo -unsafe -target:library -out:$@ -r:System.Windows.Forms -r:System.Drawing -r:$(NUNIT) -r:bin/WiFiEnhancer.exe tests/*.cs

test: all bin/Tests.dll
	export HOME=$$(mktemp -d) && sh stubs/runkey.sh && xvfb-run -a nunit-console -nologo -noshadow -noresult bin/Tests.dll

run: all
	sh stubs/runkey.sh
	mono bin/WiFiEnhancer.exe

.PHONY: all test run
