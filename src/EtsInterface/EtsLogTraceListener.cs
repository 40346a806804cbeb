/*
 * Routes Trace output to a log source, joining partial Write calls into whole lines and mapping a
 * two-character prefix such as "E#" to a log severity. Write buffers text until a message ends in
 * a newline, then WriteLine prepends the buffered text and logs the complete line. If the log
 * source cannot be created, lines are still parsed but dropped.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using EIBA.Interop.EtecFwk;

namespace Braroren.OptimizeDownload.Plugin.EtsInterface
{
	[ComVisible(false)]
	class EtsLogTraceListener : TraceListener
	{
		private EIBA.Interop.EtecFwk.ILogSource _logSource;
		private readonly StringBuilder _currentLine;

		public EtsLogTraceListener()
		{
			// A creation failure is swallowed and leaves _logSource null; every later use checks
			// for null.
			try
			{
				_logSource = new LogSource();
                ((ILogSourceDisp)_logSource).Source = "Braroren.OptimizeDownload.Plugin";
			}
			catch
			{
			}
			_currentLine = new StringBuilder();
		}

		public override void Write(string strMessage)
		{
			// A trailing "\n" ends the line: it is removed and the buffered text is flushed
			// through WriteLine.
			if (strMessage.EndsWith("\n"))
			{
				WriteLine(strMessage.Substring(0, strMessage.Length - 1));
			}
			else
			{
				_currentLine.Append(strMessage);
			}
		}

		public override void WriteLine(string strMessage)
		{
			string sMessage;
			if (_currentLine.Length > 0)
			{
				_currentLine.Append(strMessage);
				sMessage = _currentLine.ToString();
				// Setting the length to zero empties the buffer for the next line.
				_currentLine.Length = 0;
			}
			else
			{
				sMessage = strMessage;
			}

			LOGSEVERITY enLevel = LOGSEVERITY.LOG_INFO;
			// Only 'E', 'W', 'I', '1' or '2' before '#' is stripped: "E#Disk full" logs "Disk
			// full" as an error, while "X#text" keeps its prefix and stays at info level.
			if (sMessage.Length >= 2 && sMessage[1] == '#')
			{
				switch (sMessage[0])
				{
					case 'E':
						enLevel = LOGSEVERITY.LOG_ERROR;
						sMessage = sMessage.Substring(2);
						break;

					case 'W':
						enLevel = LOGSEVERITY.LOG_WARNING;
						sMessage = sMessage.Substring(2);
						break;

					case 'I':
						enLevel = LOGSEVERITY.LOG_INFO;
						sMessage = sMessage.Substring(2);
						break;

					case '1':
						enLevel = LOGSEVERITY.LOG_DEBUG_INFO;
						sMessage = sMessage.Substring(2);
						break;

					case '2':
						enLevel = LOGSEVERITY.LOG_DEBUG_USER;
						sMessage = sMessage.Substring(2);
						break;
				}
			}

			if (_logSource != null)
			{
				_logSource.Log(enLevel, sMessage);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (_logSource != null)
			{
				if (Marshal.IsComObject(_logSource))
				{
					Marshal.ReleaseComObject(_logSource);
				}
				_logSource = null;
			}
			base.Dispose(disposing);
		}

		public bool IsLogEnabled(LOGSEVERITY enSev)
		{
			// False whenever the log source could not be created.
			return _logSource != null && _logSource.get_LogEnabled(enSev);
		}
	}

	internal class Guids
	{
		/// <summary>
		/// Used as the COM class GUID of HawkPlugInAdapter.
		/// </summary>
		public const string HawkPlugInGuid = "8EF0B7D0-DF45-49A4-9E92-001EE739B968";
	}
}
