namespace footprint
{
	/// <summary>
	/// Keyboard return key kinds that input fields can request.
	/// </summary>
	public enum ReturnType { Go, Next, Done, Send, Search }
}
