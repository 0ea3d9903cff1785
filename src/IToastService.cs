/*
 * Toast contract showing a message for a short or long duration.
 */
namespace TorteTix
{
	public enum ToastLength
	{
		Short,
		Long
	}

	public interface IToastService
	{
		void MakeText(string message, ToastLength duration);
	}
}
