#!/usr/bin/env bash
# Construye ZaldeRix y lo arranca (./run.sh start) o pasa sus pruebas (./run.sh test) en Linux, bajo Mono,
# con los sustitutos de stubs/ en su sitio: user32 y WebView2 (en la construcción), el servidor sustituto
# con su CA local (proxy de http_proxy/https_proxy) y Xvfb cuando no hay DISPLAY o no se puede abrir.
set -euo pipefail
raiz=$(cd "$(dirname "$0")" && pwd)
estado=$raiz/.run
export MONO_WINFORMS_XIM_STYLE=disabled

case "${1:-}" in
    start) proyecto=src/ZaldeRix.csproj; carpeta=src/bin/Debug/net48; servidor=$estado/servidor ;;
    test) proyecto=tests/ZaldeRix.Tests.csproj; carpeta=tests/bin/Debug/net48; servidor=$estado/pruebas; rm -rf "$servidor" ;;
    *) echo "uso: $0 start|test" >&2; exit 2 ;;
esac
dotnet build "$raiz/$proyecto" -nologo -v quiet

# El almacén de certificados del usuario y la carpeta Descargas: en Windows siempre existen, aquí hay que crearlos.
mkdir -p "$HOME/.config/.mono/certs/MY" "$HOME/Downloads"

# CA local (un nombre nuevo cada vez: Mono guarda las CA de confianza por nombre) y certificado de los hosts
# del servidor sustituto; Mono confía en la CA.
mkdir -p "$servidor"
if [ ! -s "$estado/servidor.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=ZaldeRix CA local $(date +%s)-$$" \
        -keyout "$estado/ca.key" -out "$estado/ca.crt" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=app.accounting.example" \
        -keyout "$estado/servidor.key" -out "$estado/servidor.csr" 2>/dev/null
    printf 'subjectAltName=DNS:app.accounting.example,DNS:app.example,DNS:portal.example,DNS:main.example\n' > "$estado/hosts.ext"
    openssl x509 -req -days 3650 -in "$estado/servidor.csr" -CA "$estado/ca.crt" -CAkey "$estado/ca.key" \
        -CAcreateserial -extfile "$estado/hosts.ext" -out "$estado/servidor.crt" 2>/dev/null
    cat "$estado/servidor.crt" "$estado/ca.crt" > "$estado/servidor.pem"
fi
cert-sync --quiet --user "$estado/ca.crt"

procesos=""
trap 'kill $procesos 2>/dev/null || true' EXIT
rm -f "$estado/puerto" "$estado/pantalla"
python3 "$raiz/stubs/server/server.py" "$servidor" "$estado/servidor.pem" "$estado/servidor.key" "$estado/puerto" &
procesos="$procesos $!"
if ! xdotool getdisplaygeometry >/dev/null 2>&1; then
    Xvfb -displayfd 3 -screen 0 1280x800x24 3>"$estado/pantalla" 2>/dev/null &
    procesos="$procesos $!"
    while [ ! -s "$estado/pantalla" ]; do sleep 0.1; done
    export DISPLAY=":$(cat "$estado/pantalla")"
fi
while [ ! -s "$estado/puerto" ]; do sleep 0.1; done
proxy="http://127.0.0.1:$(cat "$estado/puerto")"
export http_proxy="$proxy" https_proxy="$proxy"
export ZALDERIX_SERVIDOR="$servidor"

cd "$raiz/$carpeta"
if [ "$1" = start ]; then
    echo "Servidor sustituto: $ZALDERIX_SERVIDOR (host/ruta, p. ej. app.accounting.example/tmp_cer/7_empresa.pfx)"
    mono ZaldeRix.exe
else
    resultado=0
    mono xunit.console.exe ZaldeRix.Tests.dll -noappdomain -parallel none | tee "$estado/pruebas.log" || resultado=$?
    read -r total errores fallos omitidas < <(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' \
        "$estado/pruebas.log" | tr -cs '0-9' ' ') || true
    echo "$((${total:-0} - ${errores:-0} - ${fallos:-0} - ${omitidas:-0})) passed, $((${errores:-0} + ${fallos:-0})) failed, ${omitidas:-0} skipped"
    exit $resultado
fi
