# The run environment shared by start.sh, build.sh test and .ci/run (sourced, not run).
export MONO_IOMAP=all
export MSBUILD_EXE_PATH=/usr/lib/mono/xbuild/14.0/bin/xbuild.exe

# The stand-in server (stubs/StubServer): "stub_start" builds it if needed, makes the local CA and
# the server certificate (cached in $RALVALIA_STUB_DIR), trusts the CA for Mono, and starts it in the
# background; "stub_stop" stops it. Mono's web requests reach it through http_proxy.
_ralvalia=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export RALVALIA_STUB_DIR=${RALVALIA_STUB_DIR:-${XDG_CACHE_HOME:-$HOME/.cache}/ralvalia-stub}
export STUB_PORT=${STUB_PORT:-8877}
# http_proxy serves HttpWebRequest (http and https); HttpClient takes https_proxy for https. Tools
# that fetch from the internet (dotnet restore) must run without these.
export http_proxy=http://127.0.0.1:$STUB_PORT https_proxy=http://127.0.0.1:$STUB_PORT no_proxy=127.0.0.1,localhost
export LD_LIBRARY_PATH=$_ralvalia/stubs/wininet/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
# The system zones plus the Windows id the code looks up.
export TZDIR=$RALVALIA_STUB_DIR/zoneinfo
if [ ! -e "$TZDIR/Eastern Standard Time" ]; then
	mkdir -p "$TZDIR" && ln -sfn /usr/share/zoneinfo/* "$TZDIR/" && cp /usr/share/zoneinfo/America/New_York "$TZDIR/Eastern Standard Time"
fi

stub_start() {
	local d=$RALVALIA_STUB_DIR exe=$_ralvalia/stubs/StubServer/bin/Debug/StubServer.exe so=$_ralvalia/stubs/wininet/bin/libwininet.so
	mkdir -p "$d" "$(dirname "$so")"
	if [ ! -f "$exe" ] || [ -n "$(find "$_ralvalia/stubs/StubServer" -name '*.cs' -newer "$exe")" ]; then
		env -u MSBUILD_EXE_PATH -u http_proxy -u https_proxy dotnet build "$_ralvalia/stubs/StubServer/StubServer.csproj" -nologo -v q >"$d/build.log" 2>&1 || { cat "$d/build.log"; return 1; }
	fi
	[ "$so" -nt "$_ralvalia/stubs/wininet/wininet.c" ] || gcc -shared -fPIC -O2 -o "$so" "$_ralvalia/stubs/wininet/wininet.c" || return 1
	local hosts; hosts=$(mono "$exe" --hosts) || return 1
	if [ ! -f "$d/server.pfx" ] || [ "$(cat "$d/hosts" 2>/dev/null)" != "$hosts" ] || ! openssl x509 -checkend 86400 -noout -in "$d/server.pem" >/dev/null 2>&1; then
		( cd "$d" && rm -f ca.* server.* hosts &&
		openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=RalvaLia stand-in CA $(date +%Y%m%d%H%M%S)-$$" -keyout ca.key -out ca.pem \
			-addext basicConstraints=critical,CA:TRUE -addext keyUsage=critical,keyCertSign,cRLSign &&
		openssl req -newkey rsa:2048 -nodes -subj "/CN=RalvaLia stand-in server" -keyout server.key -out server.csr &&
		printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' \
			"$(printf 'DNS:%s,' $hosts | sed 's/,$//')" > server.ext &&
		openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 800 -extfile server.ext -out server.pem &&
		openssl pkcs12 -export -inkey server.key -in server.pem -certfile ca.pem -out server.pfx -passout pass:stub \
			-keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 && echo "$hosts" > hosts ) >"$d/certs.log" 2>&1 || { cat "$d/certs.log"; return 1; }
	fi
	cert-sync --user "$d/ca.pem" >"$d/trust.log" 2>&1 || { cat "$d/trust.log"; return 1; }
	stub_stop
	mono "$exe" "$STUB_PORT" >"$d/server.log" 2>&1 &
	echo $! >"$d/server.pid"
	for _ in $(seq 50); do
		grep -q listening "$d/server.log" && return 0
		kill -0 "$(cat "$d/server.pid")" 2>/dev/null || break
		sleep 0.2
	done
	echo "stand-in server did not start:"; cat "$d/server.log"; return 1
}

stub_stop() {
	local pid; pid=$(cat "$RALVALIA_STUB_DIR/server.pid" 2>/dev/null) || return 0
	case $(ps -o args= -p "$pid" 2>/dev/null) in *StubServer.exe*) kill "$pid";; esac
	rm -f "$RALVALIA_STUB_DIR/server.pid"
}
