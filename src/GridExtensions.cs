using Xamarin.Forms;

namespace TorteTix
{
	/// <summary>
	/// Grid.Children.Add with the named column and row spans that ErrorPage passes.
	/// </summary>
	public static class GridExtensions
	{
		public static void Add(this Grid.IGridList<View> children, View view, int startColumn, int endColumn, int startRow, int endRow)
		{
			children.Add(view, startColumn, endColumn, startRow, endRow);
		}
	}
}
