/*
 * Bindable holder for one chat message's sender name, text, image and an ownership flag.
 */
namespace TorteTix
{
	public class ChatMessageViewModel : BaseViewModel
	{
		string _name;
		string _message;
		string _image;
		bool _isMine;

		/// <summary>
		/// Each setter stores the value and raises change notification under the property's name,
		/// even when the new value equals the old one.
		/// </summary>
		public string Name
		{
			get { return this._name; }
			set { this._name = value; this.OnPropertyChanged("Name"); }
		}

		public string Message
		{
			get { return this._message; }
			set { this._message = value; this.OnPropertyChanged("Message"); }
		}

		public string Image
		{
			get { return this._image; }
			set { this._image = value; this.OnPropertyChanged("Image"); }
		}

		public bool IsMine
		{
			get { return this._isMine; }
			set { this._isMine = value; this.OnPropertyChanged("IsMine"); }
		}
	}
}
