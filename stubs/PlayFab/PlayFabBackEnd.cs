// Stands in for PlayFab's client SDK (a game back end and sign-in service), which can't be had here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    public class CloudCall
    {
        public string FunctionName;
        public object Parameter;
        public string PlayFabId;
    }

    // The in-memory service behind PlayFabClientAPI and PlayFabCloudScriptAPI, for tests and for the host acting as the server.
    public static class PlayFabBackEnd
    {
        internal class Account
        {
            public string PlayFabId, EntityId, Email, Password, DisplayName;
            public Dictionary<string, UserDataRecord> Data = new(), ReadOnly = new();
            public Dictionary<string, int> Stats = new(), Currency = new();
            public List<ItemInstance> Inventory = new();
            public List<string> Friends = new();
        }

#pragma warning disable CS0649 // seed classes are filled by the JSON reader
        class Seed
        {
            public List<SeedAccount> Accounts;
            public Dictionary<string, JToken> TitleData, CloudAnswers;
            public List<SeedItem> Catalog;
        }
        class SeedAccount
        {
            public string PlayFabId, Email, Password, DisplayName;
            public Dictionary<string, JToken> UserData, ReadOnlyData;
            public Dictionary<string, int> Statistics, VirtualCurrency;
            public List<string> Inventory, Friends;
        }
        class SeedItem
        {
            public string ItemId, DisplayName, ItemImageUrl;
            public JToken CustomData;
            public Dictionary<string, uint> VirtualCurrencyPrices;
        }
#pragma warning restore CS0649

        internal static readonly object Gate = new object();
        internal static List<Account> Accounts;
        internal static Dictionary<string, string> TitleData;
        internal static List<CatalogItem> Catalog;
        internal static Dictionary<string, object> CloudAnswers;
        internal static List<CloudCall> CallLog = new();
        internal static Account Me;
        internal static int Generation;
        internal static bool Offline;
        static long _nextId;

        public static void Load(string seedPath = null)
        {
            seedPath ??= Environment.GetEnvironmentVariable("PLAYFAB_SEED");
            if (string.IsNullOrEmpty(seedPath)) seedPath = Path.Combine(AppContext.BaseDirectory, "PlayFab", "seed.json");
            if (!File.Exists(seedPath)) throw new FileNotFoundException("PlayFab stand-in seed not found (set PLAYFAB_SEED to another file)", seedPath);
            var seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(seedPath),
                new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new Seed();
            lock (Gate)
            {
                Generation++;
                Me = null;
                Offline = false;
                var p = PlayFabSettings.staticPlayer ??= new PlayFabAuthenticationContext();
                p.EntityId = p.EntityType = null;
                CallLog = new List<CloudCall>();
                _nextId = 0x5EED0000000000;
                TitleData = (seed.TitleData ?? new()).ToDictionary(kv => kv.Key, kv => Text(kv.Value));
                CloudAnswers = (seed.CloudAnswers ?? new()).ToDictionary(kv => kv.Key, kv => kv.Value is JValue v ? v.Value : (object)kv.Value);
                Catalog = (seed.Catalog ?? new()).Select(i => new CatalogItem
                {
                    ItemId = i.ItemId, DisplayName = i.DisplayName, ItemImageUrl = i.ItemImageUrl,
                    CustomData = Text(i.CustomData),
                    VirtualCurrencyPrices = new Dictionary<string, uint>(i.VirtualCurrencyPrices ?? new())
                }).ToList();
                Accounts = new List<Account>();
                foreach (var s in seed.Accounts ?? new())
                {
                    var a = NewAccount(s.PlayFabId ?? NewPlayFabId(), s.Email, s.Password, s.DisplayName);
                    foreach (var kv in s.UserData ?? new()) a.Data[kv.Key] = Record(kv.Value);
                    foreach (var kv in s.ReadOnlyData ?? new()) a.ReadOnly[kv.Key] = Record(kv.Value);
                    a.Stats = new Dictionary<string, int>(s.Statistics ?? new());
                    a.Currency = new Dictionary<string, int>(s.VirtualCurrency ?? new());
                    foreach (var id in s.Inventory ?? new())
                        a.Inventory.Add(NewInstance(Catalog.FirstOrDefault(c => c.ItemId == id) ?? new CatalogItem { ItemId = id }));
                    a.Friends = new List<string>(s.Friends ?? new());
                    Accounts.Add(a);
                }
            }
        }

        // A seed text is a JSON string taken as it is; any other JSON value is kept as its compact JSON text.
        static string Text(JToken t) => t == null || t.Type == JTokenType.Null ? null : t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);

        // A seed data entry is a text (Private) or { "Value": text-or-JSON, "Permission": "Public"|"Private" }.
        static UserDataRecord Record(JToken t)
        {
            var o = t as JObject;
            bool wrapped = o != null && o.ContainsKey("Value");
            var perm = wrapped && string.Equals((string)o["Permission"], "Public", StringComparison.OrdinalIgnoreCase) ? UserDataPermission.Public : UserDataPermission.Private;
            return new UserDataRecord { Value = Text(wrapped ? o["Value"] : t), Permission = perm };
        }

        internal static void EnsureLoaded() { if (Accounts == null) Load(); }

        internal static Account NewAccount(string id, string email, string password, string displayName) =>
            new Account { PlayFabId = id, EntityId = "7E" + id, Email = email, Password = password, DisplayName = displayName };

        internal static string NewPlayFabId()
        {
            string id;
            do id = (++_nextId).ToString("X14"); while (Accounts != null && ById(id) != null);
            return id;
        }

        /// <summary>
        /// Each copy carries only the item id, so two copies of one item can't be told apart;
        /// PlayFab gives each granted item its own ItemInstanceId.
        /// </summary>
        internal static ItemInstance NewInstance(CatalogItem item) => new ItemInstance
        { ItemId = item.ItemId };

        internal static Account ById(string id) => id == null ? null : Accounts.FirstOrDefault(a => a.PlayFabId == id);
        internal static Account ByEmail(string email) => email == null ? null : Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        internal static Account ByName(string name) => name == null ? null : Accounts.FirstOrDefault(a => string.Equals(a.DisplayName, name, StringComparison.OrdinalIgnoreCase));

        internal static void SignIn(Account a)
        {
            Me = a;
            var p = PlayFabSettings.staticPlayer ??= new PlayFabAuthenticationContext();
            p.EntityId = a.EntityId; p.EntityType = "title_player_account";
        }

        static T With<T>(Func<T> f) { lock (Gate) { EnsureLoaded(); return f(); } }
        static void With(Action f) { lock (Gate) { EnsureLoaded(); f(); } }
        static Account Find(string playFabId) => ById(playFabId) ?? throw new KeyNotFoundException("No PlayFab account " + playFabId);

        static void Put(Account a, Dictionary<string, UserDataRecord> d, string key, string value, UserDataPermission permission)
        {
            if (value == null) d.Remove(key);
            else d[key] = new UserDataRecord { Value = value, Permission = permission };
        }

        public static string SignedInPlayFabId => With(() => Me?.PlayFabId);
        public static IReadOnlyList<CloudCall> Calls => With(() => CallLog.ToList());
        public static string FindPlayFabId(string emailOrDisplayName) => With(() => (ByEmail(emailOrDisplayName) ?? ByName(emailOrDisplayName))?.PlayFabId);

        public static void SetUserData(string playFabId, string key, string value, UserDataPermission permission = UserDataPermission.Private) =>
            With(() => { var a = Find(playFabId); Put(a, a.Data, key, value, permission); });
        public static void SetReadOnlyData(string playFabId, string key, string value, UserDataPermission permission = UserDataPermission.Private) =>
            With(() => { var a = Find(playFabId); Put(a, a.ReadOnly, key, value, permission); });
        public static string GetUserDataValue(string playFabId, string key) => With(() => Find(playFabId).Data.TryGetValue(key, out var r) ? r.Value : null);

        public static void SetStatistic(string playFabId, string name, int value) => With(() => { Find(playFabId).Stats[name] = value; });

        public static void SetVirtualCurrency(string playFabId, string code, int amount) => With(() => { Find(playFabId).Currency[code] = amount; });
        public static int GetVirtualCurrency(string playFabId, string code) => With(() => Find(playFabId).Currency.TryGetValue(code, out var v) ? v : 0);

        public static IReadOnlyList<string> InventoryItemIds(string playFabId) => With(() => Find(playFabId).Inventory.Select(i => i.ItemId).ToList());

        public static void SetCloudAnswer(string functionName, object result) => With(() => { CloudAnswers[functionName] = result; });

        // While offline every call fails, as the real SDK's calls do when the network is down.
        public static void SetOffline(bool offline) => With(() => { Offline = offline; });
    }
}
