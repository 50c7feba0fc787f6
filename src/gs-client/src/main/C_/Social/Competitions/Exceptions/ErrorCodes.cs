/*
 * Turns numeric competition error codes from a server reply into typed exception objects that
 * carry the reply's error data. MapErrorCode picks the subclass for a code and passes the raw data
 * along. Each subclass hands that data to its base and may read one extra field from it. Codes
 * without a case, including UNKNOWN, give null, so a caller can fall back to its own generic
 * mapping, as CompetitionOp does with ??.
 */
using System;
using gs;

namespace Kitty.Social.Competitions.Exceptions
{
    public static class ErrorCodes
    {
        public const int UNKNOWN               = 0;
        public const int INVALID_ID            = 1;
        public const int ALREADY_FINALIZED     = 2;
        public const int INVALID_INDEX         = 3;
        public const int NOT_IN_CLAN           = 4;
        public const int ID_CREATION_FAILED    = 5;
        public const int RESOURCE_UPDATE_FAILED= 6;
        public const int PLAYER_NOT_PARTICIPATING = 7;
        public const int NO_CURRENT_COMPETITION = 8;
        public const int BUCKET_UNFILLABLE = 9;

        /// <summary>
        /// Gives null for UNKNOWN (0) and for any value not listed, e.g. code 42 returns null, so
        /// callers must check for null before throwing or reporting the result.
        /// </summary>
        public static CompetitionException MapErrorCode(int code, object data)
        {
            switch(code)
            {
                case INVALID_ID:
                    return new InvalidIdException(data);
                case ALREADY_FINALIZED:
                    return new AlreadyFinalizedException(data);
                case INVALID_INDEX:
                    return new InvalidIndexException(data);
                case NOT_IN_CLAN:
                    return new NotInClanException(data);
				case ID_CREATION_FAILED:
					return new IdCreationFailedException(data);
                case RESOURCE_UPDATE_FAILED:
                    return new ResourceUpdateFailedException(data);
                case PLAYER_NOT_PARTICIPATING:
                    return new PlayerNotParticipatingException(data);
                case NO_CURRENT_COMPETITION:
                    return new NoCurrentCompetitionException(data);
                case BUCKET_UNFILLABLE:
                    return new BucketUnfillableException(data);
                default:
                    return null;
            }
        }
    }

    public class InvalidIdException : CompetitionException
    {
        private const string ID_PATH = "id";

        public InvalidIdException(object errorData) : base(errorData)
        {
            // Id stays null when the error data has no "id" entry.
            Id = gs.data.Data.Opt<string>(errorData, ID_PATH, null);
        }

        public string Id { get; private set; }
    }

    public class InvalidIndexException : CompetitionException
    {
        private const string INDEX_PATH = "index";

        public InvalidIndexException(object errorData) : base(errorData)
        {
            // A missing "index" entry gives 0, so an absent index looks the same as a real index
            // 0.
            Index = gs.data.Data.Opt<int>(errorData, INDEX_PATH, 0);
        }

        public int Index { get; private set; }
    }

    public class NotInClanException : CompetitionException
    {
        public NotInClanException(object errorData) : base(errorData)
        {
        }
    }

    public class IdCreationFailedException : CompetitionException
    {
		public enum ObjectType
		{
			Unknown = 0,
			CompetitionInstance = 1,
            Leaderboard = 2,
            Lobby = 3,
            Task = 4
		}

        private const string OBJECT_TYPE_PATH = "objecttype";
        public ObjectType Type { get; private set; }

        public IdCreationFailedException(object errorData) : base(errorData)
        {
			// The raw integer is cast directly: a missing entry gives Unknown (0), and a number
			// outside 0–4 still casts to an ObjectType value with no named member, because C#
			// enums accept any int.
			Type = (ObjectType)gs.data.Data.Opt<int>(errorData, OBJECT_TYPE_PATH, 0);
        }
    }

    public class ResourceUpdateFailedException : CompetitionException
    {
        public ResourceUpdateFailedException(object errorData) : base(errorData)
        {
        }
    }

    public class PlayerNotParticipatingException : CompetitionException
    {
        private const string ID_PATH = "id";

        public PlayerNotParticipatingException(object errorData) : base(errorData)
        {
            // Id is null when the error data carries no "id" entry.
            Id = gs.data.Data.Opt<string>(errorData, ID_PATH, null);
        }

        public string Id { get; private set; }
    }

    public class NoCurrentCompetitionException : CompetitionException
    {
        public NoCurrentCompetitionException(object errorData) : base(errorData)
        {
        }
    }
}
