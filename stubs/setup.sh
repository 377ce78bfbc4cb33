#!/usr/bin/env bash
# Prepares this machine for the watchdog and starts its stand-ins (run as root; safe to run again):
# Debian packages, MariaDB with stubs/SqlServer/maestros.sql, a local CA and server certificate for
# the HTTPS host names (each CA named anew: Mono keeps one CA per subject), those names and
# db.monitor.example on 127.0.0.1, then the two stand-in servers (stubs/SqlServer and
# stubs/Servicios) in the background. Their logs go to stubs/run/.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
run="$stubs/run"
mkdir -p "$run"

paquetes="mono-complete ca-certificates-mono xvfb xauth mariadb-server openssl curl"
if ! dpkg -s $paquetes >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $paquetes >/dev/null
fi

# A server killed with its session leaves a pid file that can name a process not yet reaped.
service mariadb status >/dev/null 2>&1 || { rm -f /run/mysqld/mysqld.pid; service mariadb start >/dev/null; }
mariadb < "$stubs/SqlServer/maestros.sql"

if [ ! -f "$run/servidor.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=VIGIA APIS stand-in CA $(date +%s)" \
        -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
        -keyout "$run/ca.key" -out "$run/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=auth.monitor.example" \
        -keyout "$run/servidor.key" -out "$run/servidor.csr" 2>/dev/null
    printf '%s\n' "subjectAltName=DNS:auth.monitor.example,DNS:api10.monitor.example,DNS:api.sendinblue.com" \
        "basicConstraints=CA:FALSE" "extendedKeyUsage=serverAuth" > "$run/servidor.ext"
    openssl x509 -req -in "$run/servidor.csr" -CA "$run/ca.crt" -CAkey "$run/ca.key" -CAcreateserial \
        -days 825 -extfile "$run/servidor.ext" -out "$run/servidor.crt" 2>/dev/null
fi
if ! cmp -s "$run/ca.crt" /usr/local/share/ca-certificates/vigia-apis-stand-in.crt; then
    cp "$run/ca.crt" /usr/local/share/ca-certificates/vigia-apis-stand-in.crt
    update-ca-certificates >/dev/null 2>&1
fi

grep -q "db.monitor.example" /etc/hosts ||
    echo "127.0.0.1 db.monitor.example auth.monitor.example api10.monitor.example api.sendinblue.com" >> /etc/hosts

for servidor in SqlServer Servicios; do
    dotnet build -nologo -v q "$stubs/$servidor/$servidor.csproj" >/dev/null
    pkill -f "bin/Debug/net10.0/$servidor.dll" && sleep 1 || true
    (cd "$stubs/$servidor"; setsid nohup dotnet "bin/Debug/net10.0/$servidor.dll" > "$run/$servidor.log" 2>&1 &)
done
rm -f "$run/api10.down"

for _ in $(seq 60); do
    if (exec 3<>/dev/tcp/127.0.0.1/57209) 2>/dev/null &&
        curl -s -o /dev/null https://api10.monitor.example/servicio/disponibilidad/read; then
        echo "stand-ins ready: SQL Server on 127.0.0.1:57209, HTTPS services on 127.0.0.1:443"
        exit 0
    fi
    sleep 1
done
echo "stand-ins did not answer; see $run/*.log" >&2
exit 1
