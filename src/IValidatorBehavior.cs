namespace TorteTix
{
	/// <summary>
	/// Behaviour exposing IsValid, read by FormEntry and FormPicker to decide validity.
	/// </summary>
	public interface IValidatorBehavior
	{
		bool IsValid {
			get;
		}
	}
}
