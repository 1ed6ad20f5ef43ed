#!/usr/bin/env bash
# Stands in for the company's MySQL server: installs MariaDB from Debian's packages when it is
# missing, starts it on 127.0.0.1:3306 when it is not running, loads src/Database/schema.sql and
# creates the app's user (carrental / carrental), who connects over TLS only (a self-signed
# certificate, made here).
set -euo pipefail
cd "$(dirname "$0")/.."

if [ ! -x /usr/sbin/mariadbd ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server mariadb-client openssl >/dev/null
fi

tls=/var/lib/mysql-tls
if [ ! -f $tls/cert.pem ]; then
    mkdir -p $tls
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
        -keyout $tls/key.pem -out $tls/cert.pem 2>/dev/null
    chown -R mysql:mysql $tls
fi

if ! mariadb-admin --protocol=tcp -h 127.0.0.1 -P 3306 ping >/dev/null 2>&1; then
    [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    setsid /usr/sbin/mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 \
        --ssl-cert=$tls/cert.pem --ssl-key=$tls/key.pem >/tmp/mariadb.log 2>&1 < /dev/null &
    for _ in $(seq 60); do
        mariadb-admin --protocol=tcp -h 127.0.0.1 -P 3306 ping >/dev/null 2>&1 && break
        sleep 0.5
    done
fi

mariadb -u root < src/Database/schema.sql
mariadb -u root <<'SQL'
CREATE USER IF NOT EXISTS 'carrental'@'localhost' IDENTIFIED BY 'carrental';
CREATE USER IF NOT EXISTS 'carrental'@'127.0.0.1' IDENTIFIED BY 'carrental';
GRANT ALL ON CalsaNex2015.* TO 'carrental'@'localhost';
GRANT ALL ON CalsaNex2015.* TO 'carrental'@'127.0.0.1';
ALTER USER 'carrental'@'localhost', 'carrental'@'127.0.0.1' REQUIRE SSL;
SQL
echo "MariaDB is up on 127.0.0.1:3306 (database CalsaNex2015, user carrental)"
