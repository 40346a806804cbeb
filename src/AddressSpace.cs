namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// The address spaces of a device's resources. The host's <code>ADDRESS_SPACE</code> gives the
	/// same spaces the same numbers, so the two convert by cast; default value files hold the names.
	/// </summary>
	public enum AddressSpace
	{
		StandardMemory = 0,
		RelativeMemory = 1,
		SystemProperty = 2,
		AppProperty = 3
	}
}
