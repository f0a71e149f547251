// A stand-in for the VelriRex Platform service, the local Windows service that this machine lacks,
// for trying and testing the suite on Linux. It answers VelriRexCmd's requests
// (GET https://localhost:<port>/velrirex?token=<token>&m=<COMMAND>&...) from the state in
// state.json (or the file given as its argument), which the commands change in memory, and serves
// the sign-up licence as velrirex.net on port 443. The certificate comes from stubs/setup.sh.
// Start: dotnet run --project stubs/PlatformService [-- state.json]
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

var jsonOptions = new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true };
string statePath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "state.json");
State state = JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), jsonOptions);

string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
// The device part of a device identity "<device>.<identity>" has no dot: the screens split there.
string device = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLowerInvariant();
var activeIdentities = new List<string>();
var oneTimeCodes = new Dictionary<string, string>();
string[] needIdentity = { "GETACCOUNTS", "GETDEVICES", "DEVICEACTION", "DELETE_ALL_LOCAL_DEVICES", "GETDEVICESTATUS" };
const string BadCredentials = "Bad email address, password or activation code";

var listener = new TcpListener(IPAddress.Loopback, 0);
listener.Start();
int port = ((IPEndPoint)listener.LocalEndpoint).Port;
listener.Stop();

var cert = X509Certificate2.CreateFromPemFile("/etc/velrirex-stub/stub.crt", "/etc/velrirex-stub/stub.key");
var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.ListenLocalhost(port, listen => listen.UseHttps(cert));
    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(cert));
});
var app = builder.Build();

app.MapGet("/api/v1/license", () => Results.Json(new Dictionary<string, object>
{
    ["version"] = state.license.version,
    ["license"] = state.license.text
}));

app.MapGet("/velrirex", (HttpRequest request) =>
{
    string Q(string name) => request.Query[name].ToString();
    string m = Q("m");
    lock (state)
    {
        if (Q("token") != token)
            return Results.Json(new Dictionary<string, object> { ["m"] = m, ["error"] = "No Access" });
        if (needIdentity.Contains(m) && activeIdentities.Count == 0)
            return Results.Json(new Dictionary<string, object> { ["m"] = "INITIATEACTIVATENAME" });
        return Results.Json(Handle(m, Q));
    }
});

object Handle(string m, Func<string, string> q)
{
    var reply = new Dictionary<string, object> { ["m"] = m };
    User user = FindUser(q("username"));
    switch (m)
    {
        case "USERLOOKUP":
            if (user == null)
            {
                reply["next"] = 2;   // SIGNUP
                break;
            }
            string code = string.Concat(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(32)]));
            oneTimeCodes[user.email] = code;
            Console.WriteLine($"One-time code for {user.email}: {code}");
            reply["next"] = 1;       // OTP
            break;

        case "REQUESTIDENTITIES":
            if (q("otp") != "")
            {
                if (user == null || !oneTimeCodes.TryGetValue(user.email, out string sent) || sent != q("otp"))
                    return Error(reply, BadCredentials);
                oneTimeCodes.Remove(user.email);
                reply["isNew"] = !user.signedUp;
                reply["newPassword"] = !user.signedUp;
                if (user.signedUp)
                    reply["activationResults"] = Activate(user);
            }
            else
            {
                if (user == null || !user.signedUp || user.password != q("password"))
                    return Error(reply, BadCredentials);
                reply["activationResults"] = Activate(user);
            }
            break;

        case "SIGNUP":
            if (user == null)
            {
                user = new User { email = q("username") };
                state.users.Add(user);
            }
            else if (user.signedUp)
                return Error(reply, "This e-mail address has already signed up");
            user.firstName = q("fname");
            user.lastName = q("lname");
            user.password = q("newPassword");
            user.domain = q("domain");
            user.signedUp = true;
            reply["activationResults"] = Activate(user);
            break;

        case "ACTIVATENAME":
            User named = FindUser(q("userName"));
            if (named == null || !named.signedUp || named.password != q("pass") || (q("identity") != named.Identity && q("identity") != DeviceIdentity(named)))
                return Error(reply, "ERROR - Username or password error.");
            Activate(named);
            reply["error"] = "";
            break;

        case "GETACCOUNTS":
            reply["accounts"] = activeIdentities.ToList();
            break;

        case "GETDEVICES":
            User owner = state.users.FirstOrDefault(u => activeIdentities.Contains(DeviceIdentity(u)) && (q("account") == DeviceIdentity(u) || q("account") == u.Identity));
            if (owner == null)
                return Error(reply, "Unknown account " + q("account"));
            reply["firstName"] = owner.firstName;
            reply["lastName"] = owner.lastName;
            reply["email"] = owner.email;
            break;

        case "DEVICEACTION":
            if (q("action") != "DELETE")
                return Error(reply, "Unknown device action " + q("action"));
            string deleted = activeIdentities.FirstOrDefault(d => d.StartsWith(q("name") + ".") && (d == q("account") || IdentityOf(d) == q("account")));
            if (deleted == null)
                return Error(reply, "Unknown device " + q("name"));
            activeIdentities.Remove(deleted);
            break;

        case "DELETE_ALL_LOCAL_DEVICES":
            activeIdentities.Clear();
            break;

        case "GETSYSTEMSTATUS":
            reply["status"] = state.status;
            reply["registrar"] = state.registrar;
            reply["version"] = state.version;
            reply["updatesReady"] = state.updatesReady ? 1 : 0;
            reply["groupLogging"] = state.groupLogging.Select(g => new Dictionary<string, object> { ["name"] = g.name, ["id"] = g.id, ["state"] = g.state }).ToList();
            break;

        case "GETDEVICESTATUS":
            if (state.connections.Count == 0)
                return new Dictionary<string, object> { ["m"] = "WEBREPLYMSG", ["error"] = "No active VPNS" };
            string connectedAs = IdentityOf(activeIdentities[0]);
            return state.connections.Select(c => new Dictionary<string, object>
            {
                ["name"] = c.name, ["connectedAs"] = connectedAs, ["connection"] = c.connection, ["uptime"] = c.uptime,
                ["roundtrip"] = c.roundtrip, ["tcpReceived"] = c.tcpReceived, ["tcpSent"] = c.tcpSent,
                ["udpReceived"] = c.udpReceived, ["udpSent"] = c.udpSent, ["relay"] = c.relay,
                ["udpDirect"] = c.udpDirect, ["udpAddress"] = c.udpAddress
            }).ToList();

        case "LOGLEVEL":
            if (q("level") != "")
                state.logLevel = q("level");
            reply["newLevel"] = state.logLevel;
            break;

        case "LOGMESSAGE":
            Console.WriteLine($"LOG [{q("tag")}] {q("level")} {q("msg")}");
            break;

        case "GETUPDATECHANNELSTRING":
            reply["channel"] = state.updateChannel;
            break;

        case "SETUPDATECHANNELSTRING":
            state.updateChannel = q("channel");
            reply["channel"] = state.updateChannel;
            break;

        case "ENABLEMESSAGELOG":
            Group group = state.groupLogging.FirstOrDefault(g => g.id.ToString() == q("groupId"));
            if (group == null || !int.TryParse(q("state"), out int groupState))
                return Error(reply, "Unknown logging group " + q("groupId"));
            group.state = groupState;
            break;

        case "CHECKFORUPDATES":
            reply["status"] = state.updateStatus;
            break;

        case "INSTALLUPDATES":
            Console.WriteLine($"Installing updates for {state.version}");
            state.updateStatus = "none";
            state.updatesReady = false;
            break;

        case "EXIT":
            Task.Delay(200).ContinueWith(_ => app.Lifetime.StopApplication());
            break;

        default:
            return Error(reply, "Unknown command " + m);
    }
    return reply;
}

static object Error(Dictionary<string, object> reply, string error)
{
    reply["error"] = error;
    return reply;
}

User FindUser(string email) => state.users.FirstOrDefault(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));

string DeviceIdentity(User user) => device + "." + user.Identity;

static string IdentityOf(string deviceIdentity) => deviceIdentity.Substring(deviceIdentity.IndexOf('.') + 1);

List<Dictionary<string, object>> Activate(User user)
{
    string deviceIdentity = DeviceIdentity(user);
    if (!activeIdentities.Contains(deviceIdentity))
        activeIdentities.Add(deviceIdentity);
    return new List<Dictionary<string, object>> { new Dictionary<string, object> { ["identity"] = deviceIdentity, ["response"] = "activated" } };
}

await app.StartAsync();

string userProfile = Environment.GetEnvironmentVariable("USERPROFILE") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
string webRoot = Path.Combine(userProfile, ".velrirex", "gui");
Directory.CreateDirectory(webRoot);
File.WriteAllText(Path.Combine(userProfile, ".velrirex", "HKCU_registry.ini"), $"WebToken={token}\nWebPorts={port}\nWebRoot={webRoot}\n");
Console.WriteLine($"VelriRex Platform stand-in listening on https://localhost:{port}");

await app.WaitForShutdownAsync();

class State
{
    public string version, registrar, status, updateStatus, logLevel, updateChannel;
    public bool updatesReady;
    public License license;
    public List<User> users;
    public List<Group> groupLogging;
    public List<Connection> connections;
}

class License
{
    public int version;
    public string text;
}

class User
{
    public string email, firstName, lastName, password, domain;
    public bool signedUp;
    public string Identity => email.Split('@')[0] + "@" + domain;
}

class Group
{
    public string name;
    public int id, state;
}

class Connection
{
    public string name, connection, uptime, roundtrip, tcpReceived, tcpSent, udpReceived, udpSent, relay, udpDirect, udpAddress;
}
