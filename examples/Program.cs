/*
 * Lists the device names with their indexes when given fewer than two arguments. Otherwise it
 * selects a device by index, sets the unload folder and prints each engine event through the
 * Unloader's handlers. It then runs Initialize and StartUnload, prints the counts and lists, and
 * ends the unload.
 */
using System;

using HP.CUE.Unload;

namespace Example
{
	/// <summary>
	/// With no argument, lists the devices; with "N DEST", unloads device N into the folder DEST.
	/// </summary>
	public class Program
	{
		public static void Main( string[] args )
		{
			string[]	devices	= DeviceSelection.Devices;
			if( args.Length < 2 )
			{
				for( int i = 0; i < devices.Length; i++ )
				{
					Console.WriteLine( i + ": " + devices[i] );
				}
				return;
			}

			// int.Parse throws a FormatException where the first argument is not a number.
			DeviceSelection.Selection	= int.Parse( args[0] );
			Unloader.UnloadDirectory	= args[1];
			Unloader	unloader	= Unloader.Instance;
			unloader.HandleStatus	+= ( message, alert ) => Console.WriteLine( "status: " + message );
			unloader.HandleInitDone	+= () => Console.WriteLine( "initialized: " + unloader.CameraName );
			unloader.HandleProgress	+= () => Console.WriteLine( "progress: " + unloader.CurrentFile + "/" + unloader.TotalFiles + " " + unloader.FileName + " (" + unloader.TotalPercent + "%)" );
			unloader.HandleDone		+= () => Console.WriteLine( "done" );
			unloader.HandleError	+= () => Console.WriteLine( "error: " + unloader.ErrorString );

			unloader.Initialize();
			unloader.StartUnload();
			Console.WriteLine( "found: " + unloader.FilesFound + ", deleted: " + unloader.FilesDeleted );
			Console.WriteLine( "written:" + Environment.NewLine + unloader.KioskFileList );
			Console.WriteLine( "details:" + Environment.NewLine + unloader.Details );
			// EndUnload comes last; the tests expect the device to stay locked from Initialize
			// until it is called.
			unloader.EndUnload();
		}
	}
}
