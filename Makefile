# make test: builds the program, the PComm replacement (stubs/pcomm) and the tests into bin/
#            and runs the tests under Xvfb.
# make run:  builds, then starts the program.
# Both run the board stand-in (stubs/board.py) on /dev/ttyS21 while they last; the images it
# receives go to bin/received.
BOARD = python3 stubs/board.py bin/received & trap 'kill $$!' EXIT; sleep 1;

build:
	mkdir -p bin
	gcc -shared -fPIC -O2 -Wall -o bin/libPComm.so stubs/pcomm/pcomm.c -lpthread
	xbuild /nologo /v:minimal tests/Pcomm.Tests.csproj

test: build
	$(BOARD) xvfb-run -a nunit-console -nologo -noshadow -noresult bin/Pcomm.Tests.dll

run: build
	$(BOARD) cd bin && mono Pcomm.exe

.PHONY: build test run
