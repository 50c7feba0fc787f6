/*
 * Numeric error codes, from 2000 up, that game-services tasks attach to their AsyncTaskError so
 * callers can tell failures apart.
 */
namespace Kitty.GameServices
{
    public static class GameServicesErrorCodes
    {
        public static readonly int UNKNOWN = 2000;
        public static readonly int AUTHENTICATION_FAILED = 2001;
        public static readonly int NOT_AUTHENTICATED = 2002;
        public static readonly int UNDEFINED_ACHIEVEMENT_ID = 2003;
        public static readonly int REPORT_ACHIEVEMENT_PROGRESS_FAILED = 2004;

    }
}
