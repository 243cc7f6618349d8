namespace Quavolia.SotA.Operations
{
	/// <summary>
	/// Result code of a server response.
	/// </summary>
	public enum ErrorCode
	{
		OK = 0
	}
}
