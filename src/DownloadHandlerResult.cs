namespace Braroren.OptimizeDownload.Plugin
{
	/// <summary>
	/// What one pass of a download hands back: the image and procedure (none to hand over to the
	/// host's standard download), the percent done and whether the download is finished.
	/// </summary>
	internal struct DownloadHandlerResult
	{
		public HawkImage Image;
		public LoadProcedure Procedure;
		public short PercentAfterThis;
		public bool FinishedAfterThis;

		public DownloadHandlerResult(
			HawkImage image,
			LoadProcedure procedure,
			short percentAfterThis,
			bool finishedAfterThis
			)
		{
			this.Image = image;
			this.Procedure = procedure;
			this.PercentAfterThis = percentAfterThis;
			this.FinishedAfterThis = finishedAfterThis;
		}
	}
}
