using System;
using System.IO;

namespace HP.Utilities
{
	/// <summary>
	/// Appends timestamped lines to one log file in the temp folder.
	/// </summary>
	public class Log
	{
		private static readonly string	_file	= Path.Combine( Path.GetTempPath(), "HP.Utilities.log" );
		private static readonly object	_lock	= new object();

		public static void Append( string source, string message )
		{
			string	line	= DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss.fff" ) + " [" + source + "] " + message;
			lock( _lock )
			{
				File.AppendAllText( _file, line + Environment.NewLine );
			}
		}
	}
}
