namespace Diarium
{
	/// <summary>
	/// The main screen's view of the diary; Timeline is the zero value.
	/// </summary>
	public enum ViewType
	{
		Timeline,
		Calendar
	}
}
