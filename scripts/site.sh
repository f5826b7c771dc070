# Sourced by the scripts: points the download site's host names at its loopback address (an /etc/hosts line, added
# when missing), makes once under .run/site/ a CA and the site's certificate for those names (PSDR_SITE_CERT: the
# certificate and its key), and trusts that CA besides the system's through SSL_CERT_FILE. Installs openssl when it
# is missing.
if ! command -v openssl >/dev/null; then
    apt-get update -qq && apt-get install -y -qq openssl
fi
site="$PWD/.run/site"
grep -q '^127\.0\.0\.10[[:space:]]\+drivers\.example[[:space:]]\+downloads\.example' /etc/hosts \
    || echo '127.0.0.10 drivers.example downloads.example' >> /etc/hosts
if ! openssl x509 -checkend 86400 -noout -in "$site/site.pem" >/dev/null 2>&1; then
    mkdir -p "$site"
    openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 3650 -subj "/CN=Stand-in download site CA" \
        -keyout "$site/ca.key" -out "$site/ca.pem" 2>/dev/null
    openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:P-256 -nodes -days 825 -subj "/CN=drivers.example" \
        -CA "$site/ca.pem" -CAkey "$site/ca.key" -addext "subjectAltName=DNS:drivers.example,DNS:downloads.example" \
        -addext "basicConstraints=critical,CA:FALSE" -keyout "$site/key.pem" -out "$site/cert.pem" 2>/dev/null
    cat "$site/cert.pem" "$site/key.pem" > "$site/site.pem"
fi
{ cat "${SSL_CERT_FILE:-/etc/ssl/certs/ca-certificates.crt}" 2>/dev/null || true; cat "$site/ca.pem"; } > "$site/trust.pem"
export SSL_CERT_FILE="$site/trust.pem" PSDR_SITE_CERT="$site/site.pem"
