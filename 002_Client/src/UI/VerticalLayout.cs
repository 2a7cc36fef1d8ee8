namespace Client.UI
{
	/// <summary>
	/// A LinearLayout that lays its active children out in a column from the top edge and sets its
	/// own height to the column's height.
	/// </summary>
	public class VerticalLayout : LinearLayout
	{
		protected override bool Horizontal
		{
			get { return false; }
		}
	}
}
