/*
 * Abstract base for competition errors. It passes the raw error data on to AsyncOpException.
 */
using Core.Exceptions;

namespace Kitty.Social.Competitions.Exceptions
{
	public abstract class CompetitionException : AsyncOpException
	{
		protected CompetitionException(object errorData) : base(errorData)
		{ }
	}
}
