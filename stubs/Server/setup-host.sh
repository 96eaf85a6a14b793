#!/usr/bin/env bash
# Stand-in setup for the app's servers (run as root, once per machine; running it again changes nothing).
# The app names its hosts in its code; this maps them to this machine and makes a local CA that the machine trusts,
# with a server certificate for those names that stubs/Server presents on 443 (HTTPS) and 8883 (MQTT over TLS),
# and the CA's (empty) revocation list that the server publishes on http://crm.example/ixnovik-ca-<serial>.crl.
set -euo pipefail
HOSTS="portal.worksite.example sync.example crm.example mqtt-broker.example"
DIR="${IXNOVIK_CERTS:-/var/lib/ixnovik-server/certs}"

command -v openssl >/dev/null && command -v update-ca-certificates >/dev/null \
  || { apt-get update -qq && apt-get install -y -qq openssl ca-certificates >/dev/null; }

# /etc/hosts is edited in place (it may be a mount point): one marked line, replaced on each run.
line="127.0.0.1 $HOSTS # ixnovik-server"
if ! grep -qxF "$line" /etc/hosts; then
  sed -i '/# ixnovik-server$/d' /etc/hosts
  echo "$line" >> /etc/hosts
fi

mkdir -p "$DIR"
cd "$DIR"
if [ ! -f ca.key ] || [ ! -f ca.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -sha256 \
    -subj "/CN=Ixnovik local test CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  rm -f server.crt ca.crl.der
fi
# An empty CRL of the CA, served by the server over plain HTTP: TLS clients that check revocation (MQTTnet's
# default) then find the server certificate's status.
if [ ! -f ca.crl.der ]; then
  : > index.txt; echo 01 > crlnumber
  printf '[ca]\ndefault_ca=local\n[local]\ndatabase=index.txt\ncrlnumber=crlnumber\ndefault_md=sha256\ndefault_crl_days=3650\n' > ca.cnf
  openssl ca -config ca.cnf -gencrl -keyfile ca.key -cert ca.crt -out ca.crl 2>/dev/null
  openssl crl -in ca.crl -outform DER -out ca.crl.der
fi
# The CA serial is in the address, so a new CA is never checked against a list cached for an old one.
crl="http://crm.example/ixnovik-ca-$(openssl x509 -in ca.crt -noout -serial | cut -d= -f2 | cut -c1-12).crl"
san="DNS:localhost,IP:127.0.0.1$(printf ',DNS:%s' $HOSTS)"
if [ ! -f server.crt ] || ! openssl x509 -in server.crt -noout -text | grep -q "$crl" \
   || ! openssl verify -CAfile ca.crt server.crt >/dev/null 2>&1; then
  openssl req -newkey rsa:2048 -nodes -keyout server.key -out server.csr -subj "/CN=portal.worksite.example" 2>/dev/null
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\ncrlDistributionPoints=URI:%s\n' "$san" "$crl" > server.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out server.crt -days 825 -sha256 \
    -extfile server.ext 2>/dev/null
  rm -f server.csr server.ext
fi
chmod 600 ca.key
chmod 644 server.key server.crt ca.crt

# The machine trusts the CA (the .NET runtime on Linux reads the OpenSSL store that this updates).
if ! cmp -s ca.crt /usr/local/share/ca-certificates/ixnovik-server-ca.crt; then
  cp ca.crt /usr/local/share/ca-certificates/ixnovik-server-ca.crt
  update-ca-certificates >/dev/null
fi
echo "ixnovik-server: hosts mapped, certificate in $DIR"
