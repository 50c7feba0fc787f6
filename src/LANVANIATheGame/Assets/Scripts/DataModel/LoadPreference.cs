/*
 * String constants for the two load-preference values, onintro and onstartup.
 */
namespace Kitty.DataModel
{
    public class LoadPreference
    {
        public const string ON_INTRO = "onintro";
        public const string ON_STARTUP = "onstartup";
    }
}
