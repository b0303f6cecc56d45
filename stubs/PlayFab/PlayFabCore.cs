// Stands in for PlayFab's client SDK (a game back end and sign-in service), which can't be had here.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        /// <summary>
        /// Unlike the real enum, this one has only a few codes, numbered from 2 up, so numeric
        /// values do not match the SDK's.
        /// </summary>
        InvalidParams = 2, NotAuthenticated, AccountNotFound, InvalidEmailOrPassword,
        EmailAddressNotAvailable, NameNotAvailable, UsersAlreadyFriends,
        InsufficientFunds, WrongPrice, ItemNotFound, CloudScriptNotFound, ConnectionError
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;

        public string GenerateErrorReport()
        {
            var sb = new StringBuilder(ErrorMessage ?? Error.ToString());
            if (ErrorDetails != null)
                foreach (var kv in ErrorDetails) sb.Append('\n').Append(kv.Key).Append(": ").Append(string.Join(", ", kv.Value));
            return sb.ToString();
        }

        public override string ToString() => GenerateErrorReport();
    }

    public class PlayFabAuthenticationContext
    {
        public string EntityId, EntityType;
    }

    public static class PlayFabSettings
    {
        public static PlayFabAuthenticationContext staticPlayer = new PlayFabAuthenticationContext();
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon { }

    public class PlayFabResultCommon
    {
        public object CustomData;
    }
}
