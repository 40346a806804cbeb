namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// What a download handler asks of the host about the device being downloaded.
	/// </summary>
	internal interface IDownloadContext
	{
		/// <summary>
		/// Whether the download options include the parameters.
		/// </summary>
		bool IncludesParameters { get; }
		/// <summary>
		/// Whether the download options include the group communication.
		/// </summary>
		bool IncludesGroupCommunication { get; }

		/// <summary>
		/// The host's standard image, with parameter bits marked in the masks, and its procedure.
		/// </summary>
		HawkImageAndProcedure CreateEtsImage();
		/// <summary>
		/// The ranges of all the device's parameters.
		/// </summary>
		HawkImageRange[] GetAllParameters();
		/// <summary>
		/// The range of the group object table.
		/// </summary>
		HawkImageRange GetObjectTableLocation();
		void GetApplicationId(
			out ushort manufacturerCode,
			out ushort applicationNumber,
			out byte applicationVersion
			);
		ushort GetIndividualAddress();

		bool IsSystemB { get; }
	}
}
