#!/usr/bin/env bash
# Host example (stand-in for the SharePoint farm): builds the solution, lays out a web root as
# SharePoint deploys it, creates a fresh sample Innovator database and serves the site with
# fastcgi-mono-server4 behind nginx on http://127.0.0.1:PORT/ (default 8080) until stopped.
set -euo pipefail
port=${1:-8080}
top=$(cd "$(dirname "$0")/.." && pwd)
root=$top/.webroot
parts=_CONTROLTEMPLATES/Fenromex.SP.Innovator.WebParts

dotnet build "$top/src/Fenromex.SP.Innovator.WebParts.csproj" -nologo -v q
rm -rf "$root"
mkdir -p "$root/bin" "$root/App_Data" "$root/tmp" "$root/_layouts/images" "$root/$parts"
cp -r "$top/host/site/." "$root/"
cp "$top"/src/bin/Debug/net48/*.dll "$root/bin/"
for part in StructureBrowserWebPart CompositeWebPart; do
    mkdir -p "$root/$parts/$part"
    cp "$top/src/$part/"*.ascx "$root/$parts/$part/"
done
cp -r "$top/src/Layouts/Fenromex.SP.Innovator.WebParts" "$root/_layouts/"
cp -r "$top/src/Images/Fenromex.SP.Innovator.WebParts" "$root/_layouts/images/"
cat "$top/stubs/Aras.IOM/schema.sql" "$top/stubs/Aras.IOM/sample-data.sql" | sqlite3 "$root/App_Data/InnovatorSolutions.db"
sed -e "s|@ROOT@|$root|g" -e "s|@PORT@|$port|g" "$top/host/nginx.conf" > "$root/tmp/nginx.conf"

INNOVATOR_DB_DIR="$root/App_Data" fastcgi-mono-server4 --applications=/:"$root" --socket=unix:"$root/tmp/fastcgi.sock" &
trap 'kill $!' EXIT
echo "Serving http://127.0.0.1:$port/SitePages/Home.aspx?ID=10000000000000000000000000001000"
nginx -c "$root/tmp/nginx.conf"
