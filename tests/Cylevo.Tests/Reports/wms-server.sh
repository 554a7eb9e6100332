#!/bin/sh
# Тестовый WMS-сервер для снимков карты в отчётах: MapServer (Debian cgi-mapserver) за lighttpd на 127.0.0.1.
# Слой "flood" — многоугольник зоны затопления (WGS 84), залитый синим; фон белый.
# Использование: wms-server.sh <порт> [рабочий каталог]
# Адрес сервиса: http://127.0.0.1:<порт>/cgi-bin/mapserv
# lighttpd работает на переднем плане (exec): остановить сервер — завершить этот процесс.
set -e
PORT="$1"
if [ -z "$PORT" ]; then
    echo "Использование: $0 <порт> [рабочий каталог]" >&2
    exit 2
fi
WORK="${2:-$(mktemp -d /tmp/cylevo-wms.XXXXXX)}"
mkdir -p "$WORK/www"

cat > "$WORK/wms.map" <<MAPFILE
MAP
    NAME "cylevo_report_test"
    EXTENT 3300000 8100000 3450000 8300000
    SIZE 400 300
    IMAGECOLOR 255 255 255
    PROJECTION
        "init=epsg:3857"
    END
    WEB
        METADATA
            "wms_title" "Cylevo test WMS"
            "wms_onlineresource" "http://127.0.0.1:$PORT/cgi-bin/mapserv?"
            "wms_srs" "EPSG:3857 EPSG:4326"
            "wms_enable_request" "*"
        END
    END
    LAYER
        NAME "flood"
        TYPE POLYGON
        STATUS ON
        PROJECTION
            "init=epsg:4326"
        END
        METADATA
            "wms_title" "flood"
        END
        FEATURE
            POINTS 30.0 59.0 30.5 59.0 30.5 59.5 30.0 59.5 30.0 59.0 END
        END
        CLASS
            STYLE
                COLOR 0 0 255
            END
        END
    END
END
MAPFILE

cat > "$WORK/mapserver.conf" <<CONF
CONFIG
    ENV
        "MS_MAPFILE" "$WORK/wms.map"
    END
END
CONF

cat > "$WORK/lighttpd.conf" <<CONF
server.modules = ("mod_alias", "mod_setenv", "mod_cgi")
server.bind = "127.0.0.1"
server.port = $PORT
server.document-root = "$WORK/www"
server.errorlog = "$WORK/lighttpd.log"
alias.url = ("/cgi-bin/mapserv" => "/usr/lib/cgi-bin/mapserv")
cgi.assign = ("" => "")
setenv.add-environment = ("MAPSERVER_CONFIG_FILE" => "$WORK/mapserver.conf")
CONF

exec lighttpd -D -f "$WORK/lighttpd.conf"
