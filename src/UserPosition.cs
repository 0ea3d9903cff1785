using System.ComponentModel;

namespace TorteTix
{
	/// <summary>
	/// The address and town of the map's centre; the map page's address entry binds to Address.
	/// </summary>
	public class UserPosition : INotifyPropertyChanged
	{
		string address;
		string city;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Address
		{
			get { return address; }
			set { address = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Address))); }
		}

		public string City
		{
			get { return city; }
			set { city = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(City))); }
		}
	}
}
