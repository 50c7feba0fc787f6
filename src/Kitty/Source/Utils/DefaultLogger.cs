/*
 * Declares DefaultLogger, a public class with no members.
 */
using gs;
using gs.log;

namespace Kitty.Utils
{
    public class DefaultLogger
	{
	}
}
