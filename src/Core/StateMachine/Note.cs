namespace Core
{
	/// <summary>
	/// Checks that log when they fail: note.Error.UnlessTrue(condition) logs an error, note.Warn.UnlessTrue(condition)
	/// a warning, when the condition is false. They return the condition.
	/// </summary>
	public class Note
	{
		public class Level
		{
			private readonly gs.log.Logger logger;
			private readonly bool error;

			public Level(gs.log.Logger logger, bool error)
			{
				this.logger = logger;
				this.error = error;
			}

			public bool UnlessTrue(bool condition, string message = null)
			{
				if (!condition)
				{
					string text = message ?? "A checked condition was false.";
					if (error)
					{
						logger.Error(text);
					}
					else
					{
						logger.Warn(text);
					}
				}

				return condition;
			}
		}

		public Note(gs.log.Logger logger)
		{
			Error = new Level(logger, true);
			Warn = new Level(logger, false);
		}

		public Level Error { get; private set; }

		public Level Warn { get; private set; }
	}
}
