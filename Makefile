# Builds the program, its stand-ins (stubs/) and the tests into run/, and runs the tests.
#   make        build everything into run/
#   make test   build, then run the tests under Mono and Xvfb
RUN := run
NATIVE := $(patsubst stubs/native/%.c,$(RUN)/lib%.so,$(wildcard stubs/native/*.c))
DEVICES := $(patsubst stubs/colorimeter/%.c,$(RUN)/Colorimeter/%.dll,$(wildcard stubs/colorimeter/*/*.c))
PLACEHOLDERS := $(patsubst stubs/placeholders/%,$(RUN)/%,$(shell find stubs/placeholders -type f 2>/dev/null))
TESTBIN := tests/PrinterCalibration.Tests/bin
XUNIT := $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

.PHONY: all managed test
all: managed $(NATIVE) $(DEVICES) $(RUN)/Colorimeter/Measurement.txt $(PLACEHOLDERS)

managed:
	dotnet build src/PrinterCalibration.csproj -nologo -v q
	dotnet build stubs/controller/Controller.csproj -nologo -v q

$(RUN)/lib%.so: stubs/native/%.c
	@mkdir -p $(@D)
	gcc -shared -fPIC -O2 -Wall -o $@ $<

$(RUN)/Colorimeter/%.dll: stubs/colorimeter/%.c stubs/colorimeter/measurement.c $(wildcard stubs/colorimeter/*.h)
	@mkdir -p $(@D)
	gcc -shared -fPIC -O2 -Wall -pthread -Istubs/colorimeter -o $@ $< stubs/colorimeter/measurement.c

$(RUN)/Colorimeter/Measurement.txt: stubs/colorimeter/Measurement.txt
	@mkdir -p $(@D)
	cp $< $@

$(RUN)/%: stubs/placeholders/%
	@mkdir -p $(@D)
	cp $< $@

test: all
	dotnet build tests/PrinterCalibration.Tests/PrinterCalibration.Tests.csproj -nologo -v q
	cp -r $(RUN)/. $(TESTBIN)/
	cd $(TESTBIN) && MONO_IOMAP=all MONO_REGISTRY_PATH=$(CURDIR)/$(TESTBIN)/registry xvfb-run -a mono $(XUNIT) PrinterCalibration.Tests.dll -parallel none -noshadow
