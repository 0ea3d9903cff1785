/*
 * The two gender values a profile can hold: male or female.
 */
namespace TorteTix
{
	public enum Gender
	{
		Male,
		Female
	}
}
