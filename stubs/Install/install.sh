#!/usr/bin/env bash
# Stand-in for the product's Windows installer: lays out an installed product under ROOT as the
# installer would, seeds Mono's registry, and writes the files the stand-ins work on.
#   install.sh [ROOT]          lay out ROOT (default ./run/install), then boot
#   install.sh --boot [ROOT]   copy the built program files again and start the services whose
#                              start type is Automatic (as Windows does at boot)
# ROOT/MailEssentials  the product folder (registry Path value; the SwitchBoard's working folder)
# ROOT/hosts           the stand-ins' folder (MEC_STANDINS): services.xml, iis.xml, snapins.txt,
#                      transport-agents.xml, directory.xml, the Exchange service stand-ins, run/ (pids)
# ROOT/registry        Mono's registry (MONO_REGISTRY_PATH); MEC_REGISTRY sets another folder
# Settings: MEC_AD_MODE=local|remote|landetro (default remote), MEC_UI_MODE=iis|local (default iis),
#           MEC_MODEXCH (default 5 = Exchange 2013), MEC_WEB_HOST (default localhost),
#           MEC_PORTS="backend attendant avupdater" (default: the ports of MECSwitchBoard/data/RemotingPorts.xml).
# Build first (dotnet build AddOn.sln).
set -e
BOOT=0
if [ "$1" = "--boot" ]; then BOOT=1; shift; fi
REPO=$(cd "$(dirname "$0")/../.." && pwd)
mkdir -p "${1:-$REPO/run/install}"
ROOT=$(cd "${1:-$REPO/run/install}" && pwd)
P=$ROOT/MailEssentials
H=$ROOT/hosts
REG=${MEC_REGISTRY:-$ROOT/registry}
AD_MODE=${MEC_AD_MODE:-remote}
UI_MODE=${MEC_UI_MODE:-iis}
MODEXCH=${MEC_MODEXCH:-5}
WEB=${MEC_WEB_HOST:-localhost}
DATA=$REPO/MECSwitchBoard/data
port() { awk -v s="$1" '/<PORT>/{gsub(/[^0-9]/,"");p=$0} $0 ~ "<SERVICE>"s"<"{print p}' "$2/RemotingPorts.xml"; }

# Service table: name, display name, start type, runtime copy (named after the process), program, dependents.
SERVICES="MECBackend|MailEssentials Backend|Manual|$P/Backend/Bin/MailEssentials.Backend.Service|
MECAttendant|MailEssentials Attendant|Automatic|$P/Attendant/Bin/MailEssentials.Attendant.Service|MECActionServices
MECAVUpdater|MailEssentials AV Updater|Manual|$P/AVUpdater/Bin/MailEssentials.AVUpdater.Service|
MECActionServices|MailEssentials Action Services|Manual|$P/ActionServices/Bin/MailEssentials.ActionServices|
MSExchangeTransport|Microsoft Exchange Transport|Automatic|$H/Exchange/MSExchangeTransport|MECBackend
SMTPSVC|Simple Mail Transfer Protocol (SMTP)|Automatic|$H/Exchange/SMTPSVC|"

# Copies the built programs: the SwitchBoard into the product folder, the service host once per service.
# A running program keeps its files: changed ones are replaced, never overwritten in place.
put() {
    cmp -s "$1" "$2" || { cp "$1" "$2.new" && mv -f "$2.new" "$2"; }
}
copy_programs() {
    local f
    for f in "$REPO"/bin/MECSwitchBoard/*.exe "$REPO"/bin/MECSwitchBoard/*.dll; do
        [ -f "$f" ] && put "$f" "$P/$(basename "$f")"
    done
    put "$REPO/bin/E2k7Wiz/e2k7wiz.exe" "$P/e2k7wiz.exe" && chmod +x "$P/e2k7wiz.exe"
    [ -f "$H/mono-runtime" ] || cp "$(readlink -f "$(command -v mono)")" "$H/mono-runtime"
    echo "$SERVICES" | while IFS='|' read -r name display start cmd deps; do
        mkdir -p "$(dirname "$cmd")"
        put "$REPO/bin/ServiceHost/MEC.ServiceHost.exe" "$cmd.exe"
        for f in "$REPO"/bin/ServiceHost/*.dll; do put "$f" "$(dirname "$cmd")/$(basename "$f")"; done
        [ -f "$cmd" ] || ln "$H/mono-runtime" "$cmd" 2>/dev/null || cp "$H/mono-runtime" "$cmd"
    done
}

# Starts the Automatic services that are not running; the pid files are those the service-control stand-in keeps.
boot() {
    mkdir -p "$H/run"
    echo "$SERVICES" | while IFS='|' read -r name display start cmd deps; do
        [ "$start" = Automatic ] || continue
        pid=$(cat "$H/run/$name.pid" 2>/dev/null || true)
        if [ -n "$pid" ] && [ "$(tr '\0' '\n' < "/proc/$pid/cmdline" 2>/dev/null | head -1)" = "$cmd" ]; then continue; fi
        cd "$(dirname "$cmd")"
        MONO_IOMAP=all setsid "$cmd" "$cmd.exe" >> "$H/run/$name.out" 2>&1 < /dev/null &
        echo $! > "$H/run/$name.pid"
    done
}

if [ $BOOT = 1 ]; then
    copy_programs
    boot
    exit 0
fi

# Mono registry: one values.xml per key, key folders in lower case.
reg() {
    local dir="$REG/LocalMachine/$(echo "$1" | tr 'A-Z\\' 'a-z/')"
    mkdir -p "$dir"
    [ -f "$dir/values.xml" ] || printf '<values>\n</values>\n' > "$dir/values.xml"
    sed -i "s|^</values>\$|<value name=\"$2\"\ntype=\"$3\">$4</value>\n</values>|" "$dir/values.xml"
}
some_files() {
    mkdir -p "$1"
    for i in 1 2 3; do head -c "$2" /dev/zero | tr '\0' 'x' > "$1/$3$i.$4"; done
}

rm -rf "$P" "$H" "$REG/LocalMachine/software/landetro"
mkdir -p "$P" "$H/Exchange" "$H/run"
cp "$DATA"/registrykey.ini "$DATA"/Services.xml "$DATA"/RemotingPorts.xml "$DATA"/MEC.Services.config "$DATA"/MECSwitchBoard.exe.config "$P/"
PB=$(port MECBackend "$DATA"); PA=$(port MECAttendant "$DATA"); PV=$(port MECAVUpdater "$DATA")
if [ -n "$MEC_PORTS" ]; then
    read -r NB NA NV <<< "$MEC_PORTS"
    sed -i "s/\b$PB\b/$NB/g; s/\b$PA\b/$NA/g; s/\b$PV\b/$NV/g" "$P/RemotingPorts.xml" "$P/MEC.Services.config" "$P/MECSwitchBoard.exe.config"
    PB=$NB; PA=$NA; PV=$NV
fi

KEY='SOFTWARE\LANDETRO\MailEssentials'
reg "$KEY" Path string "$P/"
reg "$KEY\\Config" Debug int 1
reg "$KEY\\Config" SourceArchives int 1
reg "$KEY\\Config" use_local_smtp string 0
reg "$KEY\\Config" LogDir string "$P/Logs/"
reg "$KEY\\Antispam" Path string "$P/Antispam/"
reg "$KEY\\Antispam\\Config" LogDir string "$P/Antispam/Logs/"
reg "$KEY\\Antispam\\Config" usermode string AD
for u in pftrainingurl:PFTraining pftrainurlews:PFTrainingEws tickmanurl:TicketManager notifhlpurl:NotificationHelper; do
    reg "$KEY\\Antispam\\Config" "${u%%:*}" string "tcp://localhost:$PA/${u##*:}.rem"
done
reg "$KEY\\EmailSecurity" Path string "$P/EmailSecurity/"
reg "$KEY\\EmailSecurity\\Config" LogDir string "$P/EmailSecurity/Logs/"
reg "$KEY\\EmailSecurity" VirtualDir string MailEssentials
reg "$KEY\\EmailSecurity" RssVirtualDir string MailEssentialsRSS
reg "$KEY\\EmailSecurity" WebAddress string "http://$WEB/MailEssentials"
reg "$KEY\\EmailSecurity" RssWebAddress string "http://$WEB/MailEssentialsRSS"
reg "$KEY\\EmailSecurity" WebSiteNum int 1
reg "$KEY\\Setup" ConfigVirtualDir string MailEssentials
reg "$KEY\\Setup" IISWebSiteId string 1
reg "$KEY\\Setup" IISWebSiteUrl string "http://$WEB/"
reg "$KEY\\Setup" RssVirtualDir string MailEssentialsRSS
for c in WwwConf smtpwebhook ActionServices Attendant Backend; do
    reg "$KEY\\$c\\Config" LogDir string "$P/$c/Logs/"
    some_files "$P/$c/Logs" 2048 "$c" log
done
some_files "$P/Logs" 4096 switchboard log
some_files "$P/Antispam/Logs" 4096 antispam log
some_files "$P/EmailSecurity/Logs" 4096 emailsecurity log
some_files "$P/Antispam/Quarantine/Spam" 307200 spam eml
some_files "$P/EmailSecurity/QuarStoreFB/Malware" 204800 malware eml
mkdir -p "$P/AVUpdater/Logs" "$P/Antispam/SourceArchives" "$P/EmailSecurity/SourceArchives" "$P/EmailSecurity/WwwRss" "$P/wwwservices" "$P/Data" "$P/Antispam/Data"

# Configuration database (rules) of the configuration-service stand-in.
cat > "$P/Data/rules.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<Rules>
  <Rule Uri="Rule://exchenv/exchenv"><Value Name="MODEXCH">$MODEXCH</Value></Rule>
  <Rule Uri="Rule://general/&lt;General&gt;"><Value Name="UIMODE">$([ "$UI_MODE" = iis ] && echo 0 || echo 1)</Value></Rule>
  <Rule Uri="Rule://ews/default"><Value Name="ENABLED">1</Value></Rule>
</Rules>
EOF
cat > "$P/Antispam/Data/antispam.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<AntispamSettings>
  <QuarantinePath>$P/Antispam/Quarantine</QuarantinePath>
  <QuarantineURL>http://$WEB/MailEssentials/Quarantine</QuarantineURL>
  <QuarSiteId>1</QuarSiteId>
  <MoveToExchangeUsername>EXAMPLE\mteadmin</MoveToExchangeUsername>
  <MoveToExchangePassword>Mte-Passw0rd</MoveToExchangePassword>
</AntispamSettings>
EOF
printf '<appSettings>\n  <add key="SourceArchives" value="1" />\n</appSettings>\n' > "$P/Data/product.config"
for s in Backend Attendant; do
    mkdir -p "$P/$s/Data"
    printf '<appSettings>\n  <add key="QuarStorePath" value="%s" />\n</appSettings>\n' "$P/EmailSecurity/QuarStoreFB" > "$P/$s/Data/product.config"
done
for d in Data Attendant/Data Antispam/Data Backend/Data EmailSecurity/Data; do
    mkdir -p "$P/$d"
    cat > "$P/$d/WCFClientSettings.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<WCFClientSettings>
  <WCFServiceEndPoint ContractName="LANDETRO.Directory.API.ISecurity" EndPoint="net.tcp://directory.example.local:8019/Security" />
  <WCFServiceEndPoint ContractName="LANDETRO.Directory.API.IUsers" EndPoint="net.tcp://directory.example.local:8019/Users" />
</WCFClientSettings>
EOF
done
ln -s Data "$P/Attendant/data"; ln -s Data "$P/Backend/data"  # the SwitchBoard writes these spellings too
cat > "$P/Attendant/Data/ASettings.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<ASettings>
  <PlugIn Enabled="true"><Path>bin\MEC.FailedMailsNotify.dll</Path><Type>MEC.FailedMailsNotify.Plugin</Type></PlugIn>
  <PlugIn Enabled="$([ "$UI_MODE" = iis ] && echo false || echo true)"><Path>bin\MEC.Cassini.Host.dll</Path><Type>MEC.Cassini.Host.Plugin</Type></PlugIn>
  <PlugIn Enabled="true"><Path>bin\MEC.QuarantineCleanup.dll</Path><Type>MEC.QuarantineCleanup.Plugin</Type></PlugIn>
</ASettings>
EOF
ln -s ASettings.xml "$P/Attendant/Data/asettings.xml"  # Windows names ignore case; the SwitchBoard writes both spellings
printf '<?xml version="1.0" encoding="utf-8"?>\n<ShortcutSettings>\n  <HostId>%s</HostId>\n</ShortcutSettings>\n' \
    "$([ "$UI_MODE" = iis ] && echo 0 || echo 1)" > "$P/MEC.ConfigurationShortcut.xml"

# Web UI configuration: web.config is the active one, the twin is the other mode's.
webconfig() {
    printf '<?xml version="1.0" encoding="utf-8"?>\n<configuration>\n  <appSettings>\n    <add key="ConfigurationServiceUrl" value="tcp://localhost:%s/ConfigurationService.rem" />\n  </appSettings>\n  <system.web>\n    %s\n  </system.web>\n</configuration>\n' "$PA" "$2" > "$1"
}
mkdir -p "$P/WwwConf"
if [ "$AD_MODE" = local ]; then AUTH_IIS='<authentication mode="Windows" />'; else
    AUTH_IIS='<authentication mode="Forms"><forms name=".MECAUTH" loginUrl="Login.aspx" path="/" timeout="30" /></authentication>'; fi
AUTH_CASSINI='<authentication mode="Forms"><forms name=".MECAUTH" loginUrl="Login.aspx" path="/" timeout="30" /></authentication>'
if [ "$UI_MODE" = iis ]; then
    webconfig "$P/WwwConf/web.config" "$AUTH_IIS"; webconfig "$P/WwwConf/web.config.cassini" "$AUTH_CASSINI"
else
    webconfig "$P/WwwConf/web.config" "$AUTH_CASSINI"; webconfig "$P/WwwConf/web.config.iis" "$AUTH_IIS"
fi

# Directory settings and web UI users (read by the Attendant's remoting helper).
case "$AD_MODE" in
    local)    AD="<IsLocalAD>true</IsLocalAD><RemoteAD><IsSSL>false</IsSSL><Password /><Port>389</Port><Server /><Username /><IsLANDETRODirectory>false</IsLANDETRODirectory></RemoteAD>" ;;
    landetro) AD="<IsLocalAD>false</IsLocalAD><RemoteAD><IsSSL>false</IsSSL><Password>Dir-Passw0rd</Password><Port>389</Port><Server>directory.example.local</Server><Username>admin@directory</Username><IsLANDETRODirectory>true</IsLANDETRODirectory></RemoteAD>" ;;
    *)        AD="<IsLocalAD>false</IsLocalAD><RemoteAD><IsSSL>false</IsSSL><Password>Passw0rd</Password><Port>389</Port><Server>dc1.example.local</Server><Username>EXAMPLE\\administrator</Username><IsLANDETRODirectory>false</IsLANDETRODirectory></RemoteAD>" ;;
esac
printf '<?xml version="1.0" encoding="utf-8"?>\n<ADSettings>%s</ADSettings>\n' "$AD" > "$P/Attendant/Data/ADSettings.xml"
cat > "$P/Attendant/Data/UserManagement.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<UserManagement>
  <UsingActiveDirectory>true</UsingActiveDirectory>
  <UserList>
    <User><Sid>S-1-5-21-1004336348-1177238915-682003330-500</Sid><Username>EXAMPLE\administrator</Username></User>
    <User><Sid /><Username>EXAMPLE\helpdesk</Username></User>
  </UserList>
</UserManagement>
EOF

# Back-end services: each a copy of the service host with its own .config (remoting server, port).
TRACE='<system.diagnostics><trace autoflush="true"><listeners><add name="ServiceLog" type="System.Diagnostics.TextWriterTraceListener" initializeData="../Logs/service.log" /><add name="ServiceConsole" type="System.Diagnostics.ConsoleTraceListener" /></listeners></trace></system.diagnostics>'
server_config() {
    mkdir -p "$(dirname "$1")"
    cat > "$1.exe.config" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <appSettings>
$3  </appSettings>
  <system.runtime.remoting>
    <application>
      <service>
$4      </service>
      <channels>
        <channel ref="tcp" port="$2" />
      </channels>
    </application>
  </system.runtime.remoting>
  $TRACE
</configuration>
EOF
}
server_config "$P/Backend/Bin/MailEssentials.Backend.Service" "$PB" \
"    <add key=\"QuarStorePath\" value=\"$P/EmailSecurity/QuarStoreFB\" />
" ""
sed -i 's|<appSettings>|<appSettings file="..\\Data\\product.config">|' "$P/Backend/Bin/MailEssentials.Backend.Service.exe.config"
server_config "$P/Attendant/Bin/MailEssentials.Attendant.Service" "$PA" \
"    <add key=\"RulesFile\" value=\"../../Data/rules.xml\" />
    <add key=\"AntispamConfigFile\" value=\"../../Antispam/Data/antispam.xml\" />
    <add key=\"DataFolder\" value=\"../Data\" />
    <add key=\"DirectoryFile\" value=\"$H/directory.xml\" />
" "        <wellknown mode=\"Singleton\" type=\"MEC.ConfigurationServices.ConfigurationService, MEC.ConfigurationServices\" objectUri=\"ConfigurationService.rem\" />
        <wellknown mode=\"Singleton\" type=\"SelraNix.ML.MECS.Configuration, MEC.ConfigurationServices\" objectUri=\"Configuration.rem\" />
        <wellknown mode=\"Singleton\" type=\"MEC.ServiceHost.RemotingHelper, MEC.ServiceHost\" objectUri=\"RemotingHelper.rem\" />
"
server_config "$P/AVUpdater/Bin/MailEssentials.AVUpdater.Service" "$PV" "" ""
mkdir -p "$P/ActionServices/Bin"
cat > "$P/ActionServices/Bin/MailEssentials.ActionServices.exe.config" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.runtime.remoting>
    <application>
      <client url="tcp://localhost:$PA">
        <wellknown type="MEC.ConfigurationServices.ConfigurationService, MEC.ConfigurationServices" url="tcp://localhost:$PA/ConfigurationService.rem" />
      </client>
    </application>
  </system.runtime.remoting>
  $TRACE
</configuration>
EOF
cat > "$P/e2k7wiz.exe.config" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.runtime.remoting>
    <application>
      <client>
        <wellknown type="SelraNix.ML.MECS.Configuration, MEC.ConfigurationServices" url="tcp://localhost:$PA/Configuration.rem" />
      </client>
    </application>
  </system.runtime.remoting>
</configuration>
EOF
for e in MSExchangeTransport SMTPSVC; do printf '<?xml version="1.0" encoding="utf-8"?>\n<configuration />\n' > "$H/Exchange/$e.exe.config"; done

# Stand-ins' files.
{
    echo '<?xml version="1.0" encoding="utf-8"?>'
    echo '<Services>'
    echo "$SERVICES" | while IFS='|' read -r name display start cmd deps; do
        printf '  <Service Name="%s" DisplayName="%s" StartType="%s" Command="%s" Arguments="&quot;%s.exe&quot;">' "$name" "$display" "$start" "$cmd" "$cmd"
        [ -n "$deps" ] && printf '<DependentService>%s</DependentService>' "$deps"
        echo '</Service>'
    done
    echo '</Services>'
} > "$H/services.xml"
cat > "$H/iis.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<Sites>
  <Site Id="1" Name="Default Web Site" Url="http://$WEB">
    $([ "$UI_MODE" = iis ] && echo "<VirtualDirectory Name=\"MailEssentials\" Path=\"$P/WwwConf\" />")
    <VirtualDirectory Name="MailEssentials_smtpWebHook" Path="$P/wwwservices" />
    <VirtualDirectory Name="MailEssentials_Services" Path="$P/wwwservices" />
    <VirtualDirectory Name="MailEssentialsRSS" Path="$P/EmailSecurity/WwwRss" />
  </Site>
  <Site Id="2" Name="Intranet" Url="http://$WEB:8080" />
</Sites>
EOF
echo "Microsoft.Exchange.Management.PowerShell.E2010" > "$H/snapins.txt"
cat > "$H/transport-agents.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<TransportAgents>
  <TransportAgent Identity="Transport Rule Agent" Enabled="true" />
  <TransportAgent Identity="Malware Agent" Enabled="false" />
  <TransportAgent Identity="LandetroAsRtSubmittedAgent" Enabled="true" />
  <TransportAgent Identity="LandetroAsRtRoutedAgent" Enabled="true" />
  <TransportAgent Identity="LandetroAvRoutingAgent" Enabled="true" />
  <TransportAgent Identity="LandetroMeSmtpAgent" Enabled="true" />
</TransportAgents>
EOF
cat > "$H/directory.xml" <<EOF
<?xml version="1.0" encoding="utf-8"?>
<Directory>
  <Server Host="dc1.example.local" Port="389" SSL="false" LandetroDirectory="false"><Account User="administrator" Domain="EXAMPLE" Password="Passw0rd" /></Server>
  <Server Host="dc1.example.local" Port="636" SSL="true" LandetroDirectory="false"><Account User="administrator" Domain="EXAMPLE" Password="Passw0rd" /></Server>
  <Server Host="dc2.example.local" Port="389" SSL="false" LandetroDirectory="false"><Account User="administrator" Domain="EXAMPLE" Password="Passw0rd" /></Server>
  <Server Host="directory.example.local" Port="389" SSL="false" LandetroDirectory="true"><Account User="admin" Domain="directory" Password="Dir-Passw0rd" /></Server>
</Directory>
EOF

copy_programs
boot
echo "Installed under $ROOT (product folder $P)"
