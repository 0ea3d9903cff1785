using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TorteTix
{
	/// <summary>
	/// Valid when the entry holds an email address.
	/// </summary>
	public class EmailValidatorBehavior : Behavior<Entry>, IValidatorBehavior
	{
		static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		readonly Entry entry;

		public EmailValidatorBehavior(Entry entry)
		{
			this.entry = entry;
		}

		public bool IsValid => entry.Text != null && Email.IsMatch(entry.Text);
	}

	/// <summary>
	/// Valid when the entry holds at least MinLength characters.
	/// </summary>
	public class MinLengthValidatorBehavior : Behavior<Entry>, IValidatorBehavior
	{
		readonly Entry entry;

		public MinLengthValidatorBehavior(Entry entry)
		{
			this.entry = entry;
		}

		public int MinLength { get; set; }

		public bool IsValid => (entry.Text ?? string.Empty).Length >= MinLength;
	}

	/// <summary>
	/// Valid when the entry holds a whole number, digits only.
	/// </summary>
	public class NumberValidatorBehavior : Behavior<Entry>, IValidatorBehavior
	{
		readonly Entry entry;

		public NumberValidatorBehavior(Entry entry)
		{
			this.entry = entry;
		}

		public bool IsValid => !string.IsNullOrEmpty(entry.Text) && entry.Text.All(char.IsDigit);
	}

	/// <summary>
	/// Cuts the entry's text back to MaxLength characters as it is typed.
	/// </summary>
	public class MaxLengthBehavior : Behavior<Entry>
	{
		public int MaxLength { get; set; }

		protected override void OnAttachedTo(Entry bindable)
		{
			base.OnAttachedTo(bindable);
			bindable.TextChanged += OnTextChanged;
		}

		protected override void OnDetachingFrom(Entry bindable)
		{
			bindable.TextChanged -= OnTextChanged;
			base.OnDetachingFrom(bindable);
		}

		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
			{
				((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
			}
		}
	}
}
