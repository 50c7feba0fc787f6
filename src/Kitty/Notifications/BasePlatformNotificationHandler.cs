using UnityEngine;
using System.Collections.Generic;

namespace Kitty
{
	namespace Notifications
	{
		/// <summary>
		/// This is an abstract class for the platform-specific implementations that allow users to
		/// receive news notifications on core events.
		/// </summary>
		public abstract class BasePlatformNotificationHandler
		{
			/// <summary>
			/// The platform handler contract. Subclasses supply registration, scheduling and
			/// clearing of notifications.
			/// </summary>
			public abstract void Register();
			public abstract void ScheduleLocalNotification(int delayInSeconds, string titleString, string messageString);
			public abstract void ClearAllNotifications();
			public abstract string RegistrationToken { get; }
			public abstract string RegistrationError { get; }

			/// <summary>
			/// Only subclasses call these. ClearAllNotifications is the public entry point.
			/// </summary>
			protected abstract void ClearLocalNotifications();
			protected abstract void ClearRemoteNotifications();

			/// <summary>
			/// Iterates the notification backlog in order to group notifications before they are sent
			/// </summary>
			/// <param name="notifications">List of notifications that were requested to be sent</param>
			public virtual void GroupNotifications( List<LocalNotificationVO> notifications )
			{
			}
		}
	}
}
