namespace Kitty.Notifications
{
	/// <summary>A local notification waiting to be scheduled: shown after DelayInSeconds with its title and message.</summary>
	public class LocalNotificationVO
	{
		public LocalNotificationVO(int delayInSeconds, string title, string message)
		{
			DelayInSeconds = delayInSeconds;
			Title = title;
			Message = message;
		}

		public int DelayInSeconds { get; private set; }

		public string Title { get; private set; }

		public string Message { get; private set; }
	}
}
