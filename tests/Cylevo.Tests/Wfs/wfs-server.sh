#!/bin/sh
# Тестовый WFS-сервер: MapServer (Debian cgi-mapserver) за lighttpd на 127.0.0.1.
# Слои — shape-файлы, которые ogr2ogr (gdal-bin) делает из Data/*.geojson рядом со скриптом; с третьим
# аргументом сервер отдаёт готовую карту (например, WMS-карту снимков для отчётов, Reports/Data/wms.map).
# Использование: wfs-server.sh <порт> [рабочий каталог] [файл карты]
# Адрес сервиса: http://127.0.0.1:<порт>/cgi-bin/mapserv
# lighttpd работает на переднем плане (exec): остановить сервер — завершить этот процесс.
set -e
PORT="$1"
if [ -z "$PORT" ]; then
    echo "Использование: $0 <порт> [рабочий каталог] [файл карты]" >&2
    exit 2
fi
HERE="$(cd "$(dirname "$0")" && pwd)"
WORK="${2:-$(mktemp -d /tmp/cylevo-wfs.XXXXXX)}"
MAPFILE="$3"
mkdir -p "$WORK/data" "$WORK/www"

if [ -z "$MAPFILE" ]; then
MAPFILE="$WORK/wfs.map"
for src in "$HERE"/Data/*.geojson; do
    name="$(basename "$src" .geojson)"
    ogr2ogr -f "ESRI Shapefile" -overwrite -lco ENCODING=UTF-8 "$WORK/data/$name.shp" "$src"
done

{
    cat <<HEAD
MAP
    NAME "cylevo_test"
    EXTENT 30 59 31 60
    SHAPEPATH "$WORK/data"
    PROJECTION
        "init=epsg:4326"
    END
    WEB
        METADATA
            "wfs_title" "Cylevo test WFS"
            "wfs_onlineresource" "http://127.0.0.1:$PORT/cgi-bin/mapserv?"
            "wfs_srs" "EPSG:4326"
            "wfs_enable_request" "*"
        END
    END
HEAD
    for src in "$HERE"/Data/*.geojson; do
        name="$(basename "$src" .geojson)"
        case "$(ogrinfo -so "$WORK/data/$name.shp" "$name" | sed -n 's/^Geometry: //p')" in
            Point) type=POINT ;;
            "Line String") type=LINE ;;
            *) type=POLYGON ;;
        esac
        cat <<LAYER
    LAYER
        NAME "$name"
        TYPE $type
        DATA "$name"
        STATUS ON
        ENCODING "UTF-8"
        PROJECTION
            "init=epsg:4326"
        END
        METADATA
            "wfs_title" "$name"
            "wfs_srs" "EPSG:4326"
            "gml_include_items" "all"
            "gml_featureid" "id"
            "gml_types" "auto"
        END
    END
LAYER
    done
    echo "END"
} > "$MAPFILE"
fi

cat > "$WORK/mapserver.conf" <<CONF
CONFIG
    ENV
        "MS_MAPFILE" "$MAPFILE"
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
