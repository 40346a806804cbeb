// Stand-in for the host tool's interop assembly EIBA.Interop.EtecFwk, which cannot be had here:
// the host's log. Each line goes to standard output with its severity and source; every
// severity is enabled.
using System;

namespace EIBA.Interop.EtecFwk
{
	public enum LOGSEVERITY
	{
		LOG_ERROR = 1,
		LOG_WARNING = 2,
		LOG_INFO = 3,
		LOG_DEBUG_INFO = 4,
		LOG_DEBUG_USER = 5
	}

	public interface ILogSource
	{
		void Log(LOGSEVERITY enSeverity, string strMessage);
		bool get_LogEnabled(LOGSEVERITY enSeverity);
	}

	public interface ILogSourceDisp
	{
		string Source { get; set; }
	}

	public class LogSource : ILogSource, ILogSourceDisp
	{
		public string Source { get; set; }

		public void Log(LOGSEVERITY enSeverity, string strMessage)
		{
			Console.WriteLine("{0} {1}: {2}", enSeverity, Source, strMessage);
		}

		public bool get_LogEnabled(LOGSEVERITY enSeverity)
		{
			return true;
		}
	}
}
