/*
 * Creates the COM objects the unloader depends on, the unload engine and the UI callback
 * connection. When construction throws, it registers a fixed list of DLLs from the common
 * directory with regsvr32 and tries once more, and a null result means that retry failed too.
 */
using System;
using System.Diagnostics;

namespace HP.CUE.Unload
{
	public class OnDemandInstall
	{
		public static HPQUNLDLib.IUnload CreateUnloadObject( string device )
		{
			HPQUNLDLib.IUnload		unload	= AttemptToCreateUnload( device );

			// if failure, install and try again
			if( unload == null )
			{
				RegisterAllDlls();
				unload  = AttemptToCreateUnload( device );
			}

			return unload;
		}

		private static HPQUNLDLib.IUnload AttemptToCreateUnload( string device )
		{
			try
			{
				return new HPQUNLDLib.UnloadClass();
			}
			catch( Exception )
			{
				return null;
			}
		}

		public static HPQUTILLib.UiConnection CreateCallbackObject()
		{
			HPQUTILLib.UiConnection		callback	= AttemptToCreateCallback();

			// if failure, install and try again
			if( callback == null )
			{
				RegisterAllDlls();
				callback	= AttemptToCreateCallback();
			}

			return callback;
		}

		private static HPQUTILLib.UiConnection AttemptToCreateCallback()
		{
			try
			{
				return new HPQUTILLib.UiConnectionClass();
			}
			catch( Exception )
			{
				return null;
			}
		}

		private static void RegisterAllDlls()
		{
			RegisterDll( "HpqLog" );
			RegisterDll( "HpqXml" );
			RegisterDll( "HpqUtil" );
			RegisterDll( "HpqUnld" );
			RegisterDll( "HpqDevUn" );
			RegisterDll( "HpqCamUn" );
			RegisterDll( "HpqUnld" );
		}

		private static void RegisterDll( string dll )
		{
			string		commonDir	= Res.StrCommonDir;

			// The -s switch keeps regsvr32 quiet, and WaitForExit makes each registration finish
			// before the next starts; the directory string is joined to the DLL name with no
			// separator added.
			using( Process proc = Process.Start("regsvr32.exe", "-s \"" + commonDir + dll + ".dll\"") )
			{
				proc.WaitForExit();
			}
		}
	}
}
