// Stands in for PlayFab's client SDK (a game back end and sign-in service), which can't be had here.
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    public class LoginWithEmailAddressRequest : PlayFabRequestCommon
    {
        public string Email, Password;
    }
    /// <summary>
    /// Only PlayFabId here; the SDK's LoginResult also carries SessionTicket, EntityToken,
    /// NewlyCreated and InfoResultPayload.
    /// </summary>
    public class LoginResult : PlayFabResultCommon
    {
        public string PlayFabId;
    }

    public class RegisterPlayFabUserRequest : PlayFabRequestCommon
    {
        public string Email, Password, DisplayName;
        public bool? RequireBothUsernameAndEmail;
    }
    public class RegisterPlayFabUserResult : PlayFabResultCommon { }

    public class UserDataRecord
    {
        public string Value;
        public UserDataPermission? Permission;
    }
    public class UpdateUserDataRequest : PlayFabRequestCommon
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }
    public class UpdateUserDataResult : PlayFabResultCommon { }
    public class GetUserDataRequest : PlayFabRequestCommon { public List<string> Keys; public string PlayFabId; }
    public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data; }

    public class GetTitleDataRequest : PlayFabRequestCommon { public List<string> Keys; }
    public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data; }

    /// <summary>
    /// The SDK's leaderboard entry also has a Profile.
    /// </summary>
    public class PlayerLeaderboardEntry { public string PlayFabId, DisplayName; public int StatValue, Position; }
    public class GetLeaderboardRequest : PlayFabRequestCommon { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
    public class GetLeaderboardResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon { public string StatisticName, PlayFabId; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }

    /// <summary>
    /// Only the display name here; the SDK's request can instead name the friend by
    /// FriendPlayFabId, FriendEmail or FriendUsername.
    /// </summary>
    public class AddFriendRequest : PlayFabRequestCommon { public string FriendTitleDisplayName; }
    public class AddFriendResult : PlayFabResultCommon { }
    public class FriendInfo { public string FriendPlayFabId, TitleDisplayName; }
    public class GetFriendsListRequest : PlayFabRequestCommon { }
    public class GetFriendsListResult : PlayFabResultCommon { public List<FriendInfo> Friends; }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { }

    public class AddUserVirtualCurrencyRequest : PlayFabRequestCommon { public string VirtualCurrency; public int Amount; }
    public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon { public int Balance; }

    /// <summary>
    /// Only ItemId here; the SDK's ItemInstance also has ItemInstanceId, CatalogVersion,
    /// RemainingUses and more.
    /// </summary>
    public class ItemInstance { public string ItemId; }
    public class GetUserInventoryRequest : PlayFabRequestCommon { }
    public class GetUserInventoryResult : PlayFabResultCommon { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }

    public class CatalogItem
    {
        public string ItemId, DisplayName, ItemImageUrl, CustomData;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }
    public class GetCatalogItemsRequest : PlayFabRequestCommon { }
    public class GetCatalogItemsResult : PlayFabResultCommon { public List<CatalogItem> Catalog; }
    public class PurchaseItemRequest : PlayFabRequestCommon { public string ItemId, VirtualCurrency; public int Price; }
    public class PurchaseItemResult : PlayFabResultCommon { }
}

namespace PlayFab.CloudScriptModels
{
    public class EntityKey { public string Id, Type; }

    public class ExecuteFunctionRequest : PlayFabRequestCommon
    {
        public EntityKey Entity;
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }
    public class ExecuteFunctionResult : PlayFabResultCommon
    {
        public string FunctionName;
        public object FunctionResult;
        public bool? FunctionResultTooLarge;
        public int ExecutionTimeMilliseconds;
    }
}

