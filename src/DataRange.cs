namespace Valmebex.GraphPlugin
{
	/// <summary>
	/// The presets of m_ComboBox_DataRange. Custom comes first, because a pan or zoom selects
	/// index 0.
	/// </summary>
	public enum DataRange
	{
		Custom,
		Last24Hours,
		Last7Days,
		LastWeek,
		ThisWeek,
		Last2Weeks,
		Last30Days,
		LastMonth,
		ThisMonth,
		LastYear,
		ThisYear
	}
}
