// Stand-in for the ManagedNativeWifi library (not served by any registry here): a simulated Wi-Fi adapter, only the members the launcher calls.
// One interface, the networks in range (CALLEMEX_WIFI_NETWORKS = "ssid:password:signal;ssid::signal", empty password = open),
// saved WLAN profiles and the connection are kept per process. ConnectNetwork accepts a request for a saved profile like
// Windows does; the outcome shows in the interface state: Connected only if the network is in range and the key matches.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace ManagedNativeWifi
{
    public enum InterfaceState
    {
        NotReady, Connected, AdHocNetworkFormed, Disconnecting, Disconnected, Associating, Discovering, Authenticating
    }

    public enum BssType
    {
        Any, Infrastructure, Independent
    }

    public enum ProfileType
    {
        AllUser, GroupPolicy, PerUser
    }

    public class NetworkIdentifier
    {
        private readonly string _ssid;

        public NetworkIdentifier(string ssid)
        {
            _ssid = ssid ?? "";
        }

        public override string ToString() => _ssid;
    }

    public class InterfaceInfo
    {
        public Guid Id { get; }
        public InterfaceState State { get; }

        public InterfaceInfo(Guid id, InterfaceState state)
        {
            Id = id;
            State = state;
        }
    }

    public class AvailableNetworkPack
    {
        public NetworkIdentifier Ssid { get; }
        public int SignalQuality { get; }
        public bool IsSecurityEnabled { get; }

        public AvailableNetworkPack(string ssid, int signalQuality, bool isSecurityEnabled)
        {
            Ssid = new NetworkIdentifier(ssid);
            SignalQuality = signalQuality;
            IsSecurityEnabled = isSecurityEnabled;
        }
    }

    public static class NativeWifi
    {
        private const int ErrorAlreadyExists = 183;
        private const int ErrorBadProfile = 1206;
        private const int ErrorNotFound = 1168;
        private const string DefaultNetworks = "Kiosk-Open::80;Kiosk-Secure:callemex123:70;Cafe-WiFi:coffee2024:40";

        private class Network
        {
            public string Ssid, Password;
            public int Signal;
            public bool Secured => Password.Length > 0;
        }

        private class Profile
        {
            public string Name, Ssid, Key, Xml;
            public bool Secured;
        }

        private static readonly object Gate = new object();
        private static readonly Guid InterfaceId = new Guid("3f1e2d4c-5b6a-4978-8a9b-0c1d2e3f4a5b");
        private static string _networksSpec;
        private static List<Network> _networks;
        // The networks in range follow CALLEMEX_WIFI_NETWORKS as it is now (a network may come into or leave range).
        private static List<Network> Networks
        {
            get
            {
                string spec = Environment.GetEnvironmentVariable("CALLEMEX_WIFI_NETWORKS") ?? DefaultNetworks;
                if (spec != _networksSpec) { _networksSpec = spec; _networks = LoadNetworks(spec); }
                return _networks;
            }
        }
        private static readonly List<Profile> Profiles = new List<Profile>();
        private static InterfaceState _state = InterfaceState.Disconnected;
        private static string _connectedSsid;

        private static List<Network> LoadNetworks(string spec)
        {
            var list = new List<Network>();
            foreach (string entry in spec.Split(';'))
            {
                if (entry.Trim().Length == 0) continue;
                string[] parts = entry.Split(':');
                string ssid = parts[0];
                string password = parts.Length > 2 ? string.Join(":", parts, 1, parts.Length - 2) : parts.Length == 2 ? parts[1] : "";
                int signal = 60;
                if (parts.Length > 2 && !int.TryParse(parts[parts.Length - 1], out signal)) signal = 60;
                if (ssid.Length == 0) continue;
                list.Add(new Network { Ssid = ssid, Password = password, Signal = Math.Clamp(signal, 0, 100) });
            }
            return list;
        }

        public static IEnumerable<InterfaceInfo> EnumerateInterfaces()
        {
            lock (Gate) return new[] { new InterfaceInfo(InterfaceId, _state) };
        }

        public static IEnumerable<NetworkIdentifier> EnumerateConnectedNetworkSsids()
        {
            lock (Gate)
            {
                return _state == InterfaceState.Connected && _connectedSsid != null
                    ? new[] { new NetworkIdentifier(_connectedSsid) }
                    : new NetworkIdentifier[0];
            }
        }

        public static IEnumerable<AvailableNetworkPack> EnumerateAvailableNetworks()
        {
            lock (Gate) return Networks.Select(n => new AvailableNetworkPack(n.Ssid, n.Signal, n.Secured)).ToList();
        }

        public static async Task<IEnumerable<Guid>> ScanNetworksAsync(TimeSpan timeout)
        {
            // A real scan takes a moment; the list of networks in range itself does not change.
            var wait = TimeSpan.FromMilliseconds(300);
            await Task.Delay(timeout < wait ? (timeout < TimeSpan.Zero ? TimeSpan.Zero : timeout) : wait).ConfigureAwait(false);
            return new[] { InterfaceId };
        }

        public static IEnumerable<string> EnumerateProfileNames()
        {
            lock (Gate) return Profiles.Select(p => p.Name).ToList();
        }

        public static bool SetProfile(Guid interfaceId, ProfileType profileType, string profileXml, string profileSecurity, bool overwrite)
        {
            CheckInterface(interfaceId);
            Profile profile = ParseProfile(profileXml);
            lock (Gate)
            {
                int index = Profiles.FindIndex(p => p.Name == profile.Name);
                if (index >= 0 && !overwrite)
                    throw new Win32Exception(ErrorAlreadyExists, $"Profile '{profile.Name}' already exists.");
                if (index >= 0) Profiles[index] = profile;
                else Profiles.Add(profile);
            }
            return true;
        }

        public static bool DeleteProfile(Guid interfaceId, string profileName)
        {
            CheckInterface(interfaceId);
            lock (Gate)
            {
                Profile profile = Profiles.FirstOrDefault(p => p.Name == profileName);
                if (profile == null) return false;
                Profiles.Remove(profile);
                if (_state == InterfaceState.Connected && _connectedSsid == profile.Ssid) Disconnect();
                return true;
            }
        }

        public static bool ConnectNetwork(Guid interfaceId, string profileName, BssType bssType, PhysicalAddress bssid = null)
        {
            if (interfaceId != InterfaceId) return false;
            lock (Gate)
            {
                Profile profile = Profiles.FirstOrDefault(p => p.Name == profileName);
                if (profile == null || bssType == BssType.Independent) return false;

                // The request is accepted; the adapter leaves the current network and then associates or fails.
                Disconnect();
                Network network = Networks.FirstOrDefault(n => n.Ssid == profile.Ssid);
                bool ok = network != null && network.Secured == profile.Secured
                    && (!network.Secured || profile.Key == network.Password);
                if (ok)
                {
                    _state = InterfaceState.Connected;
                    _connectedSsid = network.Ssid;
                }
                return true;
            }
        }

        public static bool DisconnectNetwork(Guid interfaceId)
        {
            CheckInterface(interfaceId);
            lock (Gate) Disconnect();
            return true;
        }

        private static void Disconnect()
        {
            _state = InterfaceState.Disconnected;
            _connectedSsid = null;
        }

        private static void CheckInterface(Guid interfaceId)
        {
            if (interfaceId != InterfaceId)
                throw new Win32Exception(ErrorNotFound, $"Wi-Fi interface {interfaceId} not found.");
        }

        // Reads a WLANProfile document (any namespace): profile name, SSID, authentication and shared key.
        private static Profile ParseProfile(string xml)
        {
            XElement root;
            try { root = XDocument.Parse(xml ?? "").Root; }
            catch (XmlException e) { throw new Win32Exception(ErrorBadProfile, "The network connection profile is corrupted: " + e.Message); }

            string Child(XElement parent, string name) =>
                parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
            XElement Find(string name) => root.Descendants().FirstOrDefault(e => e.Name.LocalName == name);

            string profileName = root?.Name.LocalName == "WLANProfile" ? Child(root, "name") : null;
            string ssid = Child(Find("SSID"), "name");
            if (string.IsNullOrEmpty(profileName) || string.IsNullOrEmpty(ssid))
                throw new Win32Exception(ErrorBadProfile, "The network connection profile is corrupted: name or SSID missing.");

            string auth = (Find("authentication")?.Value ?? "open").Trim();
            string encryption = (Find("encryption")?.Value ?? "none").Trim();
            string key = Find("keyMaterial")?.Value;
            bool secured = !auth.Equals("open", StringComparison.OrdinalIgnoreCase)
                || !encryption.Equals("none", StringComparison.OrdinalIgnoreCase);
            bool passPhrase = (Find("keyType")?.Value.Trim() ?? "passPhrase") == "passPhrase";
            if (secured && auth.EndsWith("PSK", StringComparison.OrdinalIgnoreCase) && passPhrase
                && (key == null || key.Length < 8 || key.Length > 63))
                throw new Win32Exception(ErrorBadProfile, "The network connection profile is corrupted: the pass phrase must be 8 to 63 characters.");

            return new Profile { Name = profileName, Ssid = ssid, Key = key, Secured = secured, Xml = xml };
        }
    }
}
