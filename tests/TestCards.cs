using System;
using System.Collections.Generic;
using System.IO;

using HP.CUE.Unload;
using HP.Utilities;
using Xunit;

// DeviceSelection and Unloader are static singletons: the tests run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace HP.CUE.Unload.Tests
{
	/// <summary>
	/// A device table in a new temp folder, for the stand-ins of stubs/: "test-cam" (drive E, three
	/// pictures) and "test-reader" (drive F, one picture).
	/// </summary>
	public abstract class TestCards : IDisposable
	{
		protected readonly string	Root	= Path.Combine( Path.GetTempPath(), "unload" + Guid.NewGuid().ToString( "N" ) );
		protected readonly string	Out;

		protected TestCards()
		{
			Out	= Path.Combine( Root, "out" );
			Directory.CreateDirectory( Root );
			File.WriteAllText( Path.Combine( Root, "devices.xml" ), "<devices>"
				+ "<device><contextId>test-cam</contextId><friendlyName>Test Camera</friendlyName><folder>cam</folder><drive>E</drive><vidPid>03F0_1234</vidPid></device>"
				+ "<device><contextId>test-reader</contextId><friendlyName>Card Reader</friendlyName><folder>reader</folder><drive>F</drive></device></devices>" );
			Environment.SetEnvironmentVariable( "UNLOAD_DEVICES", Path.Combine( Root, "devices.xml" ) );
			Card( "cam", 3 );
			Card( "reader", 1 );
			DeviceOptions.SetOption( "unload", "FakeCamera", "false" );
			DeviceSelection.Refresh();
		}

		protected string Card( string name, int pictures )
		{
			string	dir	= Path.Combine( Root, name, "DCIM" );
			Directory.CreateDirectory( dir );
			for( int i = 1; i <= pictures; i++ )
				File.WriteAllText( Path.Combine( dir, "IMG_000" + i + ".JPG" ), "picture " + i );
			return dir;
		}

		/// <summary>
		/// Selects the device, sets all its options (then the given key/value pairs) and returns a
		/// new Unloader for it.
		/// </summary>
		protected Unloader Fresh( string device, params string[] options )
		{
			DeviceSelection.CurrentDevice	= device;
			string[]	all	= { "UnloadDir0", Out, "SyncImages", "false", "Delete", "false", "Interactive", "false", "UnloadSubdirectory", Res.StrDirNone };
			foreach( string[] pairs in new string[][] { all, options } )
				for( int i = 0; i < pairs.Length; i += 2 )
					DeviceOptions.SetOption( device, pairs[i], pairs[i + 1] );
			End();
			return Unloader.Instance;
		}

		protected static List<string> Record( Unloader unloader )
		{
			List<string>	events	= new List<string>();
			unloader.HandleStatus	+= ( message, alert ) => events.Add( message );
			unloader.HandleInitDone	+= () => events.Add( "init done" );
			unloader.HandleProgress	+= () => events.Add( "progress " + unloader.TotalPercent );
			unloader.HandleDone		+= () => events.Add( "done" );
			unloader.HandleError	+= () => events.Add( "error " + unloader.ErrorString );
			return events;
		}

		protected static void End()
		{
			if( Unloader._instance != null )
				Unloader._instance.EndUnload();
			Unloader._instance	= null;
		}

		public void Dispose()
		{
			End();
			Directory.Delete( Root, true );
		}
	}
}
