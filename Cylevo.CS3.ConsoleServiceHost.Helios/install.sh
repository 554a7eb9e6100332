#!/bin/sh
# Установка программы cylevo.prognoz и запуск под mono (нужны права root):
#   сборка (dotnet build), программа - /usr/lib/cylevo/prognoz, запуск - /usr/sbin/cylevo.prognoz,
#   настройки (exe.config, Cylevo.CS3*.config, InnerTests.xml, справочники XML) - /etc/cylevo/prognoz,
#   журналы - /var/log/cylevo/prognoz, данные - /usr/share/cylevo/prognoz/{MapData,matrices}.
# Аргументы передаются программе: install.sh -s -l (служба с журналом в консоль), install.sh -c (самопроверка),
# без аргументов - справка.
set -e

here=$(cd "$(dirname "$0")" && pwd)
exe=Cylevo.CS3.ConsoleServiceHost.Helios.exe
lib=/usr/lib/cylevo/prognoz
etc=/etc/cylevo/prognoz

dotnet build "$here/Cylevo.CS3.ConsoleServiceHost.Helios.csproj" -o "$here/bin/install" >&2

mkdir -p "$lib" "$etc" /var/log/cylevo/prognoz /usr/share/cylevo/prognoz/MapData /usr/share/cylevo/prognoz/matrices
cp -r "$here/bin/install/." "$lib/"
cp "$here/bin/install/$exe.config" "$here/config/"* "$etc/"
rm -f "$lib/$exe.config"
# Пример рельефа района (ровный, 150 м) - только если данных рельефа еще нет
cp -n "$here/data/relief.grd" /usr/share/cylevo/prognoz/MapData/relief.grd

# Mono читает конфигурацию рядом с программой, а файлы Cylevo.CS3*.config ищутся в ее каталоге:
# они остаются в /etc/cylevo/prognoz, в каталоге программы - ссылки на них.
for f in "$etc"/*.config; do
    ln -sf "$f" "$lib/$(basename "$f")"
done

cat > /usr/sbin/cylevo.prognoz <<SCRIPT
#!/bin/sh
exec mono "$lib/$exe" "\$@"
SCRIPT
chmod +x /usr/sbin/cylevo.prognoz

exec /usr/sbin/cylevo.prognoz "$@"
