namespace bbFLAFa4YjWQOWeE20
{
	public enum TimerPriority
	{
		BelowNormal,
		Normal,
		AboveNormal,
		Highest
	}
}
