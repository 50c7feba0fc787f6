/*
 * Competition error that also reads an optional id string from the same error data it passes to
 * its base.
 */
using gs.data;

namespace Kitty.Social.Competitions.Exceptions
{
	public class AlreadyFinalizedException : CompetitionException
	{
		private const string ID_PATH = "id";

		public AlreadyFinalizedException(object errorData) : base(errorData)
		{
			Id = gs.data.Data.Opt<string>(errorData, ID_PATH);
		}
		
		public string Id { get; private set; }
	}
}
