#!/bin/sh
# Starts the program from its run folder (made by `make`) under Mono, with the arguments given:
#   ./start.sh /M=0                      stand-alone
#   ./start.sh controller [options]      the controller stand-in, which starts the program
# The remote utility's folders (HKLM SOFTWARE\Talnovex\Zenrotix-eNet) are set to folders of the
# run folder through Mono's registry emulation, kept in run/registry; its ClientSetting.inf is
# written there when missing.
run=$(cd "$(dirname "$0")/run" && pwd) || exit 1
export MONO_IOMAP=all MONO_REGISTRY_PATH="$run/registry"
key="$MONO_REGISTRY_PATH/LocalMachine/software/talnovex/zenrotix-enet"
mkdir -p "$key" "$run/EZiS/Setting" "$run/EZiS/Upload" "$run/EZiS/Download"
cat > "$key/values.xml" <<XML
<values>
<value name="SettingDir" type="string">$run/EZiS/Setting</value>
<value name="UploadDataDir" type="string">$run/EZiS/Upload</value>
<value name="DownloadFilesDir" type="string">$run/EZiS/Download</value>
</values>
XML
# The remote utility's client setting (account and store), as it leaves it in SettingDir.
[ -f "$run/EZiS/Setting/ClientSetting.inf" ] || printf '[SETTING]\r\nAccountNo=ACC0001\r\nStoreID=ST01\r\n' > "$run/EZiS/Setting/ClientSetting.inf"
cd "$run" || exit 1
if [ "$1" = controller ]; then
	shift
	exec mono Controller.exe "$@"
fi
exec mono PrinterCalibration.exe "$@"
