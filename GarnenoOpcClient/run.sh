#!/bin/bash
# Builds the OPC client and the DatenLoader stand-in, lays out an installation below $GARNENO_ROOT
# (default /tmp/garneno): system folder, program folder, registry, OPC server files from example/,
# and starts the client in the foreground, as the service starts it. A configuration, system file
# or server file already there is kept. "run.sh service" starts the service CalmeLor instead,
# under mono-service in the background (stop: kill $(cat $GARNENO_ROOT/CalmeLor.lock)).
set -e
cd "$(dirname "$0")/.."
R=${GARNENO_ROOT:-/tmp/garneno}
export MONO_IOMAP=all LANG=de_DE.UTF-8 MONO_REGISTRY_PATH=$R/registry OPC_SERVER_DIR=$R/opcservers
S=$R/system P=$R/programm
dotnet build -v q GarnenoOpcClient/GarnenoOpcClient.csproj && dotnet build -v q stubs/DatenLoader/DatenLoader.csproj
mkdir -p $S/KONFIGPRGDATA/FRAKONET-OPC-CLIENT $S/KONFIGPRGDATA/DATENLOADER $P/FRAKONET-OPC-CLIENT $P/DatenLoader \
         $OPC_SERVER_DIR $R/registry/LocalMachine/software/garneno/system
cp GarnenoOpcClient/bin/Debug/net48/*.* $P/FRAKONET-OPC-CLIENT/ && cp stubs/DatenLoader/bin/Debug/net48/*.* $P/DatenLoader/
cp GarnenoOpcClient/bin/Debug/net48/SYSTEM.DTD $S/KONFIGPRGDATA/DATENLOADER/
cp -n GarnenoOpcClient/example/SYSTEM.XML $S/ && cp -n GarnenoOpcClient/example/OPCCLIENT_CONFIG.XML $S/KONFIGPRGDATA/FRAKONET-OPC-CLIENT/
cp -n GarnenoOpcClient/example/Server?.txt $OPC_SERVER_DIR/
printf '<values>\n<value name="SYSTEMDIR" type="string">%s</value>\n<value name="PROGRAMDIR" type="string">%s</value>\n</values>\n' \
       $S $P > $R/registry/LocalMachine/software/garneno/system/values.xml
if [ "$1" = service ]; then
  dotnet build -v q CalmeLor/CalmeLor.csproj && mkdir -p $P/CalmeLor && cp CalmeLor/bin/Debug/net48/*.* $P/CalmeLor/
  exec mono-service -l:$R/CalmeLor.lock -d:$P/CalmeLor $P/CalmeLor/CalmeLor.exe
fi
exec mono $P/FRAKONET-OPC-CLIENT/GarnenoOpcClient.exe
