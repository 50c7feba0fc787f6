using System;
using System.Collections.Generic;

namespace gs.clan
{
    /// <summary>
    /// A clan operation refused by the server. The server's error map carries the reason as "error": a code
    /// (the Code of one of the subclasses below) and "msg". FromErrorData makes the matching error, or returns
    /// null for a code that is not a clan error.
    /// </summary>
    public abstract class ClanError : APIError
    {
        private static readonly Dictionary<int, Func<string, ClanError>> BY_CODE = new Dictionary<int, Func<string, ClanError>>
        {
            { NotConnectedError.CODE, m => new NotConnectedError(m) },
            { AlreadyConnectedError.CODE, m => new AlreadyConnectedError(m) },
            { NotAuthorizedError.CODE, m => new NotAuthorizedError(m) },
            { NotAllowedError.CODE, m => new NotAllowedError(m) },
            { NotRequestedError.CODE, m => new NotRequestedError(m) },
            { AlreadyRequestedError.CODE, m => new AlreadyRequestedError(m) },
            { NotInvitedError.CODE, m => new NotInvitedError(m) },
            { AlreadyInvitedError.CODE, m => new AlreadyInvitedError(m) },
            { NotBannedError.CODE, m => new NotBannedError(m) },
            { AlreadyBannedError.CODE, m => new AlreadyBannedError(m) },
            { InvalidJoinPermissionError.CODE, m => new InvalidJoinPermissionError(m) },
            { ClanFullError.CODE, m => new ClanFullError(m) },
            { NotFoundError.CODE, m => new NotFoundError(m) },
            { InvalidIdError.CODE, m => new InvalidIdError(m) },
            { AlreadyInClanError.CODE, m => new AlreadyInClanError(m) },
        };

        protected ClanError(string message)
            : base(message)
        {
        }

        public static ClanError FromErrorData(object errorData)
        {
            Func<string, ClanError> create;
            if (!BY_CODE.TryGetValue(gs.data.Data.Opt<int>(errorData, "error", 0), out create))
            {
                return null;
            }
            return create(gs.data.Data.Opt<string>(errorData, "msg", string.Empty));
        }
    }

    /// <summary>The player is not a member of the clan.</summary>
    public class NotConnectedError : ClanError
    {
        public const int CODE = 1;

        public NotConnectedError(string message) : base(message) { }
    }

    /// <summary>The player is already a member of the clan.</summary>
    public class AlreadyConnectedError : ClanError
    {
        public const int CODE = 2;

        public AlreadyConnectedError(string message) : base(message) { }
    }

    /// <summary>The player's rank does not allow the operation.</summary>
    public class NotAuthorizedError : ClanError
    {
        public const int CODE = 3;

        public NotAuthorizedError(string message) : base(message) { }
    }

    /// <summary>The operation is not allowed on that player or clan (e.g. demoting the only leader).</summary>
    public class NotAllowedError : ClanError
    {
        public const int CODE = 4;

        public NotAllowedError(string message) : base(message) { }
    }

    /// <summary>The player has no pending request to join.</summary>
    public class NotRequestedError : ClanError
    {
        public const int CODE = 5;

        public NotRequestedError(string message) : base(message) { }
    }

    /// <summary>The player already asked to join.</summary>
    public class AlreadyRequestedError : ClanError
    {
        public const int CODE = 6;

        public AlreadyRequestedError(string message) : base(message) { }
    }

    /// <summary>The player was not invited.</summary>
    public class NotInvitedError : ClanError
    {
        public const int CODE = 7;

        public NotInvitedError(string message) : base(message) { }
    }

    /// <summary>The player was already invited.</summary>
    public class AlreadyInvitedError : ClanError
    {
        public const int CODE = 8;

        public AlreadyInvitedError(string message) : base(message) { }
    }

    /// <summary>The player is not banned.</summary>
    public class NotBannedError : ClanError
    {
        public const int CODE = 9;

        public NotBannedError(string message) : base(message) { }
    }

    /// <summary>The player is already banned.</summary>
    public class AlreadyBannedError : ClanError
    {
        public const int CODE = 10;

        public AlreadyBannedError(string message) : base(message) { }
    }

    /// <summary>The clan's join permission does not allow the operation (e.g. asking to join a closed clan).</summary>
    public class InvalidJoinPermissionError : ClanError
    {
        public const int CODE = 11;

        public InvalidJoinPermissionError(string message) : base(message) { }
    }

    /// <summary>The clan has no room for another member.</summary>
    public class ClanFullError : ClanError
    {
        public const int CODE = 12;

        public ClanFullError(string message) : base(message) { }
    }

    /// <summary>No clan (or player) with that id.</summary>
    public class NotFoundError : ClanError
    {
        public const int CODE = 13;

        public NotFoundError(string message) : base(message) { }
    }

    /// <summary>The id is not a valid clan or player id.</summary>
    public class InvalidIdError : ClanError
    {
        public const int CODE = 14;

        public InvalidIdError(string message) : base(message) { }
    }

    /// <summary>The player is already in a clan (another one).</summary>
    public class AlreadyInClanError : ClanError
    {
        public const int CODE = 15;

        public AlreadyInClanError(string message) : base(message) { }
    }
}
