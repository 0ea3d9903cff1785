/*
 * Describes a push notification's kind, sending profile id and message text.
 */
using System;

namespace TorteTix
{
	/// <summary>
	/// Values start at 1, so a new PushParam's Type is 0, matching no member.
	/// </summary>
	public enum PushType
	{
		ChatMessage = 1,
		NewRegistration = 2,
		Generic = 3
	}

	public class PushParam
	{
		public PushParam ()
		{
		}

		public PushType Type { get; set; }

		public int SenderId { get; set; }

		public string NotificationMessage { get; set; }
	}
}
