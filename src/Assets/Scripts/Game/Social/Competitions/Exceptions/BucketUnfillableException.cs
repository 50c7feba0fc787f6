/*
 * Competition error type with no extra fields. It only forwards the error data to its base.
 */
namespace Kitty.Social.Competitions.Exceptions
{
	public class BucketUnfillableException : CompetitionException
	{
		public BucketUnfillableException(object errorData) : base(errorData)
		{ }
	}
}
