using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace TorteTix
{
	/// <summary>
	/// A parent as the app shows it. NoOfChildren raises a change so the profile page's count
	/// label follows the stepper.
	/// </summary>
	public class Profile : INotifyPropertyChanged
	{
		int noOfChildren;

		public event PropertyChangedEventHandler PropertyChanged;

		public int Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string FullName => $"{FirstName} {LastName}".Trim();
		public string Email { get; set; }
		public string FacebookId { get; set; }
		public string FacebookUrl { get; set; }
		public bool FacebookVerified { get; set; }
		public string Gender { get; set; }
		public string DateOfBirth { get; set; }
		public string Telephone { get; set; }
		public string Locale { get; set; }
		public string Timezone { get; set; }
		public string SchoolName { get; set; }
		public string PictureUrl { get; set; }
		public List<Child> Children { get; set; } = new List<Child>();
		public List<Location> Locations { get; set; } = new List<Location>();
		public bool IsVerified { get; set; }
		public bool IsPaid { get; set; }
		public bool SendInvite { get; set; }

		public int NoOfChildren
		{
			get { return noOfChildren; }
			set { noOfChildren = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NoOfChildren))); }
		}

		/// <summary>The children's ages for a result card, such as "7, 9 years old".</summary>
		public static string ChildrenAgeToString(List<Child> children)
		{
			return string.Join(", ", children.Select(c => c.Age)) + " years old";
		}

		/// <summary>Carries a membership taken out since the given profile was loaded over to it.</summary>
		public Profile AssignIfPaid(Profile profile)
		{
			if (IsPaid)
			{
				profile.IsPaid = true;
			}
			return profile;
		}
	}
}
