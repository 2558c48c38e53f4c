# Builds the native library's stand-in and runs the tests or the program against the controller's.
# The library is built as lib + the DllImport name in src/Program.cs + .so, a name .NET tries on Linux.
LIB = stubs/lib$(shell grep -om1 'DllImport..[^"]*' src/Program.cs | cut -d'"' -f2).so
export LD_LIBRARY_PATH := $(CURDIR)/stubs

# Runs $(1) while the controller's stand-in runs in the background, and exits with its status.
with_controller = python3 stubs/controller.py & pid=$$!; sleep 1; $(1); status=$$?; kill $$pid; exit $$status

$(LIB): stubs/controller_api.c
	gcc -shared -fPIC -o $@ $<

test: $(LIB)
	$(call with_controller,dotnet test tests)

run: $(LIB)
	$(call with_controller,dotnet run --project src -- 127.0.0.1)

.PHONY: test run
