/*
 * Contract to register or unregister the device for push notifications.
 */
namespace TorteTix
{
	public interface IPushNotificationServices
	{
		void RegisterPushNotificationServices ();

		void UnRegisterPushNotificationServices ();
	}
}
