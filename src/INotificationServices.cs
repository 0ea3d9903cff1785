using System.Threading.Tasks;

namespace TorteTix
{
	/// <summary>
	/// Contract for sending a new-registration notification for a given id.
	/// </summary>
	public interface INotificationServices
	{
		Task SendNewRegistrationNotificationAsync (int id);
	}
}
