namespace Client.UI
{
	/// <summary>
	/// A LinearLayout that lays its active children out in a row from the left edge and sets its
	/// own width to the row's width.
	/// </summary>
	public class HorizontalLayout : LinearLayout
	{
		protected override bool Horizontal
		{
			get { return true; }
		}
	}
}
