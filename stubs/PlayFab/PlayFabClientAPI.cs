// Stands in for PlayFab's client SDK (a game back end and sign-in service), which can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.CloudScriptModels;
using PlayFab.SharedModels;
using Account = PlayFab.PlayFabBackEnd.Account;
using B = PlayFab.PlayFabBackEnd;

namespace PlayFab
{
    internal class PlayFabFailure : Exception
    {
        public readonly PlayFabError Error;
        public PlayFabFailure(PlayFabError error) : base(error.ErrorMessage) { Error = error; }
    }

    internal static class PlayFabService
    {
        internal static PlayFabFailure Fail(PlayFabErrorCode code, string message, string detailKey = null, string detail = null) =>
            new PlayFabFailure(new PlayFabError
            {
                Error = code, ErrorMessage = message,
                ErrorDetails = detailKey == null ? null : new Dictionary<string, List<string>> { { detailKey, new List<string> { detail } } }
            });

        // Works the request out now, in call order, and hands the answer over at the start of the next frame,
        // as the real service's answers arrive in a later frame. `delivered` runs just before the result callback.
        internal static void Call<TReq, TRes>(TReq request, Action<TRes> ok, Action<PlayFabError> fail, object customData,
            Func<TReq, Account, TRes> op, bool signedIn = true, Action<TRes> delivered = null)
            where TReq : PlayFabRequestCommon, new() where TRes : PlayFabResultCommon
        {
            TRes result = null;
            PlayFabError error = null;
            int generation;
            lock (B.Gate)
            {
                B.EnsureLoaded();
                generation = B.Generation;
                try
                {
                    if (B.Offline) throw Fail(PlayFabErrorCode.ConnectionError, "Cannot connect to destination host");
                    if (signedIn && B.Me == null) throw Fail(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                    result = op(request ?? new TReq(), B.Me);
                    result.CustomData = customData;
                }
                catch (PlayFabFailure f) { error = f.Error; }
            }
            UnityEngine.Engine.Post(() =>
            {
                lock (B.Gate)
                {
                    // An answer whose generation changed before delivery is dropped, and neither
                    // callback runs; the real SDK has no such step.
                    if (generation != B.Generation) return;
                    if (error == null) delivered?.Invoke(result);
                }
                if (error != null) fail?.Invoke(error); else ok?.Invoke(result);
            });
        }

        internal static UserDataRecord Copy(UserDataRecord r) => new UserDataRecord { Value = r.Value, Permission = r.Permission };
        /// <summary>
        /// Copies carry only ItemId, whereas the SDK's ItemInstance also has an instance ID, a
        /// catalog version and more.
        /// </summary>
        internal static ItemInstance Copy(ItemInstance i) => new ItemInstance { ItemId = i.ItemId };

        internal static GetUserDataResult ReadData(GetUserDataRequest r, Account me, bool readOnly)
        {
            var who = string.IsNullOrEmpty(r.PlayFabId) ? me : B.ById(r.PlayFabId) ?? throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
            var data = new Dictionary<string, UserDataRecord>();
            foreach (var kv in readOnly ? who.ReadOnly : who.Data)
                if ((r.Keys == null || r.Keys.Count == 0 || r.Keys.Contains(kv.Key)) && (who == me || kv.Value.Permission == UserDataPermission.Public))
                    data[kv.Key] = Copy(kv.Value);
            return new GetUserDataResult { Data = data };
        }

        internal static List<PlayerLeaderboardEntry> Ranking(string statistic)
        {
            var list = new List<PlayerLeaderboardEntry>();
            if (statistic == null) return list;
            foreach (var a in B.Accounts.Where(a => a.Stats.ContainsKey(statistic)).OrderByDescending(a => a.Stats[statistic]))
                list.Add(new PlayerLeaderboardEntry { PlayFabId = a.PlayFabId, DisplayName = a.DisplayName, StatValue = a.Stats[statistic], Position = list.Count });
            return list;
        }

        internal static int Rows(int? max) => Math.Clamp(max ?? 10, 0, 100);
    }

    public static class PlayFabClientAPI
    {
        static PlayFabFailure Fail(PlayFabErrorCode code, string message, string detailKey = null, string detail = null) => PlayFabService.Fail(code, message, detailKey, detail);

        public static bool IsClientLoggedIn() { lock (B.Gate) return B.Me != null; }

        /// <summary>
        /// extraHeaders is never read here or in any other method of this stub, whereas the SDK
        /// sends them as HTTP headers.
        /// </summary>
        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Account account = null;
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, _) =>
            {
                account = B.ByEmail(r.Email);
                if (account == null || account.Password != r.Password) throw Fail(PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password");
                // The result carries only PlayFabId, without the session ticket that the service
                // also returns.
                var res = new LoginResult
                {
                    PlayFabId = account.PlayFabId,
                };
                return res;
            }, false, res => B.SignIn(account));
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Account account = null;
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, _) =>
            {
                // Only a missing '@' fails here, a looser email check than the service's, and no
                // upper bound is put on password length, although the message names 100.
                if (string.IsNullOrWhiteSpace(r.Email) || !r.Email.Contains('@')) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Email", "Email address is not valid.");
                if (r.Password == null || r.Password.Length < 6) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Password", "Password must be between 6 and 100 characters.");
                // A true flag always fails here, whereas the service accepts such a request when a
                // username is also supplied.
                if (r.RequireBothUsernameAndEmail == true) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Username", "Username is required.");
                if (B.ByEmail(r.Email) != null) throw Fail(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available");
                if (!string.IsNullOrEmpty(r.DisplayName) && B.ByName(r.DisplayName) != null) throw Fail(PlayFabErrorCode.NameNotAvailable, "The display name entered is not available.");
                account = B.NewAccount(B.NewPlayFabId(), r.Email, r.Password, string.IsNullOrEmpty(r.DisplayName) ? null : r.DisplayName);
                B.Accounts.Add(account);
                // The result is empty, whereas the service's holds the new PlayFabId and a session
                // ticket.
                return new RegisterPlayFabUserResult();
            }, false, res => B.SignIn(account));
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                if ((r.Data?.Keys ?? Enumerable.Empty<string>()).Any(string.IsNullOrEmpty))
                    throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Data", "Keys must not be empty.");
                foreach (var kv in r.Data ?? new Dictionary<string, string>())
                    if (kv.Value == null) me.Data.Remove(kv.Key);
                    else me.Data[kv.Key] = new UserDataRecord { Value = kv.Value, Permission = r.Permission ?? UserDataPermission.Private };
                return new UpdateUserDataResult();
            });

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) => PlayFabService.ReadData(r, me, false));

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) => PlayFabService.ReadData(r, me, true));

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, _) => new GetTitleDataResult
            {
                Data = B.TitleData.Where(kv => r.Keys == null || r.Keys.Count == 0 || r.Keys.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value)
            });

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, _) => new GetLeaderboardResult
            {
                Leaderboard = PlayFabService.Ranking(r.StatisticName).Skip(Math.Max(0, r.StartPosition)).Take(PlayFabService.Rows(r.MaxResultsCount)).ToList()
            });

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                var who = string.IsNullOrEmpty(r.PlayFabId) ? me : B.ById(r.PlayFabId) ?? throw Fail(PlayFabErrorCode.AccountNotFound, "User not found");
                var ranking = PlayFabService.Ranking(r.StatisticName);
                int at = ranking.FindIndex(e => e.PlayFabId == who.PlayFabId);
                // The window starts at the player, so higher-ranked players are never included;
                // the service centres its window on the player.
                return new GetLeaderboardAroundPlayerResult
                {
                    Leaderboard = at < 0 ? new List<PlayerLeaderboardEntry>() : ranking.Skip(at).Take(PlayFabService.Rows(r.MaxResultsCount)).ToList()
                };
            });

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                // Only a display name can identify the friend here; the service also accepts a
                // PlayFab ID, a username or an email.
                var friend = r.FriendTitleDisplayName != null ? B.ByName(r.FriendTitleDisplayName)
                    : throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "Friend", "One way to name the friend is required.");
                if (friend == null) throw Fail(PlayFabErrorCode.AccountNotFound, "Friend account not found");
                if (friend == me) throw Fail(PlayFabErrorCode.InvalidParams, "Cannot add yourself as a friend");
                if (me.Friends.Contains(friend.PlayFabId)) throw Fail(PlayFabErrorCode.UsersAlreadyFriends, "Users are already friends");
                me.Friends.Add(friend.PlayFabId);
                return new AddFriendResult();
            });

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) => new GetFriendsListResult
            {
                Friends = me.Friends.Select(B.ById).Where(f => f != null)
                    .Select(f => new FriendInfo { FriendPlayFabId = f.PlayFabId, TitleDisplayName = f.DisplayName }).ToList()
            });

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                // No length limit is checked, whereas the service requires 3 to 25 characters.
                if (string.IsNullOrWhiteSpace(r.DisplayName)) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "DisplayName", "DisplayName is required.");
                var owner = B.ByName(r.DisplayName);
                if (owner != null && owner != me) throw Fail(PlayFabErrorCode.NameNotAvailable, "Name not available");
                me.DisplayName = r.DisplayName;
                return new UpdateUserTitleDisplayNameResult();
            });

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                if (string.IsNullOrEmpty(r.VirtualCurrency) || r.Amount < 0) throw Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters");
                me.Currency.TryGetValue(r.VirtualCurrency, out var balance);
                me.Currency[r.VirtualCurrency] = balance += r.Amount;
                // Only Balance is set, whereas the service's result also gives the currency code,
                // the change and the player ID. The service also refuses this call from clients
                // unless the title allows it.
                return new ModifyUserVirtualCurrencyResult { Balance = balance };
            });

        // Every currency the title knows (any account's or any price's) is listed, at 0 when the player has none.
        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) => new GetUserInventoryResult
            {
                Inventory = me.Inventory.Select(PlayFabService.Copy).ToList(),
                VirtualCurrency = B.Accounts.SelectMany(a => a.Currency.Keys).Concat(B.Catalog.SelectMany(c => c.VirtualCurrencyPrices.Keys)).Distinct()
                    .ToDictionary(code => code, code => me.Currency.TryGetValue(code, out var v) ? v : 0)
            });

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, _) => new GetCatalogItemsResult
            {
                Catalog = B.Catalog.Select(c => new CatalogItem
                {
                    ItemId = c.ItemId, DisplayName = c.DisplayName, ItemImageUrl = c.ItemImageUrl,
                    CustomData = c.CustomData, VirtualCurrencyPrices = new Dictionary<string, uint>(c.VirtualCurrencyPrices)
                }).ToList()
            });

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                var item = B.Catalog.FirstOrDefault(c => c.ItemId == r.ItemId)
                    ?? throw Fail(PlayFabErrorCode.ItemNotFound, "Item not found");
                if (r.VirtualCurrency == null || !item.VirtualCurrencyPrices.TryGetValue(r.VirtualCurrency, out var price) || price != r.Price)
                    throw Fail(PlayFabErrorCode.WrongPrice, "Price does not match");
                me.Currency.TryGetValue(r.VirtualCurrency, out var balance);
                if (balance < price) throw Fail(PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
                me.Currency[r.VirtualCurrency] = balance - (int)price;
                var instance = B.NewInstance(item);
                me.Inventory.Add(instance);
                // The result is empty, whereas the service lists the granted item instances.
                return new PurchaseItemResult();
            });
    }

    public static class PlayFabCloudScriptAPI
    {
        // Cloud functions are not rebuilt: each call is logged and answered from the seed's answer for its name.
        public static void ExecuteFunction(ExecuteFunctionRequest request, Action<ExecuteFunctionResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null) =>
            PlayFabService.Call(request, resultCallback, errorCallback, customData, (r, me) =>
            {
                if (string.IsNullOrEmpty(r.FunctionName)) throw PlayFabService.Fail(PlayFabErrorCode.InvalidParams, "Invalid input parameters", "FunctionName", "FunctionName is required.");
                B.CallLog.Add(new CloudCall { FunctionName = r.FunctionName, Parameter = r.FunctionParameter, PlayFabId = me.PlayFabId });
                if (!B.CloudAnswers.TryGetValue(r.FunctionName, out var answer)) throw PlayFabService.Fail(PlayFabErrorCode.CloudScriptNotFound, "Function not found: " + r.FunctionName);
                return new ExecuteFunctionResult
                {
                    FunctionName = r.FunctionName, FunctionResult = answer is JToken t ? t.DeepClone() : answer,
                    FunctionResultTooLarge = false, ExecutionTimeMilliseconds = 1
                };
            });
    }
}
