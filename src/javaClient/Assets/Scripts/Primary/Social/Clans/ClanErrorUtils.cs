/*
 * Turns server API errors into clan error codes and localized messages. GetCodeFromError matches
 * the error's runtime type against a fixed type table, and GetClanErrorString builds a
 * localization key from the code's enum name, so a caller holding an APIError can go straight to
 * display text.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.clan;
using Kitty.Utils;

namespace Kitty.Social.Clans
{
    public static class ClanErrorUtils
    {
        private const string CLAN_ERROR_FMT = "clan-error-{0}";

        /// <summary>
        /// Each clan error class maps to one code; an error type absent from this table falls
        /// through to ClanErrorCode.None.
        /// </summary>
        private static readonly IDictionary<Type, ClanErrorCode> TYPE_TO_ERROR_MAP =
            new Dictionary<Type, ClanErrorCode>
            {
                { typeof(NotConnectedError), ClanErrorCode.NotConnected },
                { typeof(AlreadyConnectedError), ClanErrorCode.AlreadyConnected },
                { typeof(NotAuthorizedError), ClanErrorCode.NotAuthorized },
                { typeof(NotAllowedError), ClanErrorCode.NotAllowed },
                { typeof(NotRequestedError), ClanErrorCode.NotRequested },
                { typeof(AlreadyRequestedError), ClanErrorCode.AlreadyRequested },
                { typeof(NotInvitedError), ClanErrorCode.NotInvited },
                { typeof(AlreadyInvitedError), ClanErrorCode.AlreadyInvited },
                { typeof(NotBannedError), ClanErrorCode.NotBanned },
                { typeof(AlreadyBannedError), ClanErrorCode.AlreadyBanned },
                { typeof(InvalidJoinPermissionError), ClanErrorCode.InvalidJoinPermission },
                { typeof(ClanFullError), ClanErrorCode.ClanFull },
                { typeof(NotFoundError), ClanErrorCode.NotFound },
                { typeof(InvalidIdError), ClanErrorCode.InvalidId },
                { typeof(AlreadyInClanError), ClanErrorCode.AlreadyInClan }
            };

        public static ClanErrorCode GetCodeFromError(APIError error)
        {
            var clanError = error as ClanError;
            if (clanError != null)
            {
                foreach (var kvp in TYPE_TO_ERROR_MAP)
                {
                    // Matches when the key type is the error's own runtime type or derives from
                    // it; the first match found while enumerating the dictionary is returned.
                    if(clanError.GetType().IsAssignableFrom(kvp.Key))
                    {
                        return kvp.Value;
                    }
                }
            }
            // Reached for null input, for errors that are not ClanError, and for ClanError types
            // with no matching table entry.
            return ClanErrorCode.None;
        }

        public static string GetClanErrorString(ClanErrorCode errorCode)
        {
            // For example ClanErrorCode.ClanFull gives the key clan-error-ClanFull, so each enum
            // name needs a matching localization entry to show text.
            var key = string.Format(CLAN_ERROR_FMT, Enum.GetName(typeof(ClanErrorCode), errorCode));
            return LocalizationUtils.Get(key);
        }

        public static string GetClanErrorString(APIError error)
        {
            return GetClanErrorString(GetCodeFromError(error));
        }
    }
}
