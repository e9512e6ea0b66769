# Builds both programs, the add-in proxy library and the stand-ins of stubs/ (see README.md).
DOTNET ?= dotnet
CONFIGURATION ?= Debug
PORT ?= 6255
STUBS = stubs/bin/libkernel32.so stubs/bin/libshlwapi.so stubs/bin/Bridge.dll
CONFIGTOOL_BIN = ConfigTool/bin/$(CONFIGURATION)/net48
SOURCE_DIR = run/Sources/AtscQam

.PHONY: all build test run-configtool run-addin

all: build

build: $(STUBS)
	$(DOTNET) build -c $(CONFIGURATION) tests/Tests.csproj

stubs/bin/lib%.so: stubs/%.c stubs/utf16.h
	mkdir -p stubs/bin
	gcc -Wall -shared -fPIC -o $@ $< -ldl

stubs/bin/Bridge.dll: stubs/bridge.c stubs/utf16.h
	mkdir -p stubs/bin
	gcc -Wall -shared -fPIC -o $@ $< -ldl

test: build
	MONO_IOMAP=all xvfb-run -a $(DOTNET) test --no-build -c $(CONFIGURATION) tests/Tests.csproj

run-configtool: build
	mkdir -p $(SOURCE_DIR) run/Data/AtscQam
	cp stubs/server/dvblink_configuration.xml run/
	cp $(CONFIGTOOL_BIN)/*.exe $(CONFIGTOOL_BIN)/*.dll stubs/ConfigTool.exe.config stubs/Air.txt $(STUBS) $(SOURCE_DIR)/
	cd $(SOURCE_DIR) && MONO_IOMAP=all mono ConfigTool.exe

run-addin: build
	mono stubs/MediaCenterAddin/bin/$(CONFIGURATION)/net48/MediaCenterAddin.exe $(PORT)

