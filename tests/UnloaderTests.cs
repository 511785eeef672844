/*
 * Drives Unloader end to end over the card folders from TestCards. Each test selects a device with
 * Fresh, which saves its options and drops the old instance, and hooks Record to capture events.
 * It then calls Initialize and StartUnload and checks the events, copied files and counters. The
 * expected events follow what UnloadClass sends: status codes during Initialize, one progress per
 * picture, then done or a single error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using HP.Utilities;
using Xunit;

namespace HP.CUE.Unload.Tests
{
	public class UnloaderTests : TestCards
	{
		[Fact]
		public void InitializeReportsStatusThenInitDoneWithDpofIntentAndDetails()
		{
			// UnloadClass reads AUTPRINT.MRK and INTENT.XML from MISC as DPOF and intent data and
			// leaves them out of its pictures, so Details holds only the three DCIM files.
			Directory.CreateDirectory( Path.Combine( Root, "cam", "MISC" ) );
			File.WriteAllText( Path.Combine( Root, "cam", "MISC", "AUTPRINT.MRK" ), "[JOB]" );
			File.WriteAllText( Path.Combine( Root, "cam", "MISC", "INTENT.XML" ), "<intent/>" );
			Unloader		unloader	= Fresh( "test-cam" );
			List<string>	events		= Record( unloader );
			unloader.Initialize();

			// UnloadClass sends status "3", then "1" and INIT_DONE; these are expected as the
			// connecting text, the initializing text formatted with 0, and the init-done event.
			Assert.Equal( new[] { Res.StrConnecting, string.Format( Res.StrInitializing, 0 ), "init done" }, events );
			Assert.Equal( "[JOB]", unloader.Dpof );
			Assert.Equal( "<intent/>", unloader.Intent );
			// Three paths joined with Environment.NewLine split on '\n' into three pieces.
			Assert.Equal( 3, unloader.Details.Split( '\n' ).Length );
			Assert.Equal( "TEST CAMERA", unloader.CameraName );
		}

		[Fact]
		public void InitializeReportsAGoneDeviceAndAnEmptyCard()
		{
			// With its folder gone the device drops out of the table, the folder lookup gives null
			// and status "9" follows, expected as the no-connection text.
			Directory.Delete( Path.Combine( Root, "cam" ), true );
			Unloader		unloader	= Fresh( "test-cam" );
			List<string>	events		= Record( unloader );
			unloader.Initialize();
			Assert.Equal( new[] { Res.StrConnecting, Res.StrErrorNoConnect }, events );

			// With no pictures left on the reader, status "10" follows, expected as the no-media
			// text.
			File.Delete( Path.Combine( Root, "reader", "DCIM", "IMG_0001.JPG" ) );
			unloader	= Fresh( "test-reader" );
			events		= Record( unloader );
			unloader.Initialize();
			Assert.Equal( new[] { Res.StrConnecting, Res.StrErrorNoMedia }, events );
		}

		[Fact]
		public void StartUnloadCopiesThePicturesWithProgressAndDone()
		{
			Unloader		unloader	= Fresh( "test-cam" );
			unloader.Initialize();
			List<string>	events		= Record( unloader );
			unloader.StartUnload();

			// One progress per picture, TotalPercent by integer division: 1*100/3 = 33, 2*100/3 =
			// 66, 3*100/3 = 100.
			Assert.Equal( new[] { "progress 33", "progress 66", "progress 100", "done" }, events );
			Assert.Equal( 3, unloader.FilesFound );
			Assert.Equal( "picture 2", File.ReadAllText( Path.Combine( Out, "IMG_0002.JPG" ) ) );
			// Each written path ends with Environment.NewLine, so dropping empty pieces counts
			// just the three copies.
			Assert.Equal( 3, unloader.KioskFileList.Split( new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries ).Length );
			Assert.Contains( Path.Combine( Out, "IMG_0003.JPG" ), unloader.Details );
		}

		[Fact]
		public void SubfolderModesPutThePicturesWhereEachSays()
		{
			// All pictures dated 6 May 2021, so the month mode must file them under "2021-05".
			foreach( string picture in Directory.GetFiles( Path.Combine( Root, "cam", "DCIM" ) ) )
				File.SetLastWriteTime( picture, new DateTime( 2021, 5, 6 ) );
			// Each row pairs an UnloadSubdirectory value with the subfolder of Out it should give;
			// the empty one means Out itself, as Path.Combine with "" returns the first path.
			string[][]	modes	=
			{
				new[] { Res.StrDirMonthTaken, "2021-05" },
				new[] { Res.StrDirCurrentDate, DateTime.Now.ToString( "yyyy-MM-dd" ) },
				new[] { "Trip", "Trip" },
				new[] { Res.StrDirNone, "" },
			};
			// One Unloader for all runs: the mode is changed between them, as a user does.
			Unloader	unloader	= Fresh( "test-cam" );
			foreach( string[] mode in modes )
			{
				DeviceOptions.SetOption( "test-cam", "UnloadSubdirectory", mode[0] );
				unloader.Initialize();
				unloader.StartUnload();
				Assert.True( File.Exists( Path.Combine( Out, mode[1], "IMG_0001.JPG" ) ), mode[0] );
			}
		}

		[Fact]
		public void SyncSkipsWhatIsThereAndDeleteKeepsReadOnlyPictures()
		{
			// Out starts empty, so even with synchronization every picture is copied.
			Unloader	unloader	= Fresh( "test-cam", "SyncImages", "true" );
			unloader.Initialize();
			unloader.StartUnload();
			Assert.NotEqual( "", unloader.KioskFileList );

			string		readOnly	= Path.Combine( Root, "cam", "DCIM", "IMG_0002.JPG" );
			File.SetAttributes( readOnly, FileAttributes.ReadOnly );
			// Equal-sized copies are now in Out, so synchronization copies none; deletion skips
			// the read-only picture, giving 3 - 1 = 2 deleted and 1 write-protected.
			unloader	= Fresh( "test-cam", "SyncImages", "true", "Delete", "true" );
			unloader.Initialize();
			unloader.StartUnload();
			Assert.Equal( "", unloader.KioskFileList );
			Assert.Equal( 2, unloader.FilesDeleted );
			Assert.Equal( 1, unloader.FilesWriteProtected );
			Assert.Equal( new[] { readOnly }, Directory.GetFiles( Path.Combine( Root, "cam", "DCIM" ) ) );
		}

		[Fact]
		public void UnloadDirectoryIsKeptPerDeviceWithMyPicturesAsDefault()
		{
			Fresh( "test-cam" );
			// A new random device ID has no saved options, so after End the defaults are expected:
			// My Pictures and no subfolder; reselecting test-cam brings back Root.
			Unloader.UnloadDirectory	= Root;
			DeviceSelection.CurrentDevice	= "new-" + Guid.NewGuid().ToString( "N" );
			End();
			Assert.Equal( Environment.GetFolderPath( Environment.SpecialFolder.MyPictures ), Unloader.UnloadDirectory );
			Assert.Equal( Res.StrDirNone, Unloader.UnloadSubdirectory );
			DeviceSelection.CurrentDevice	= "test-cam";
			End();
			Assert.Equal( Root, Unloader.UnloadDirectory );
		}

		[Fact]
		public void StopUnloadEndsTheRunWithTheStoppedText()
		{
			Unloader		unloader	= Fresh( "test-cam" );
			unloader.Initialize();
			List<string>	events		= Record( unloader );
			// UnloadClass checks the stop flag right after each progress event, so stopping there
			// fails with code 0 after one copied file.
			unloader.HandleProgress	+= () => unloader.StopUnload();
			unloader.StartUnload();

			Assert.Equal( new[] { "progress 33", "error " + Res.StrErrorStopped }, events );
			Assert.Equal( 0, unloader.FilesWriteProtected );
			Assert.Single( Directory.GetFiles( Out ) );
		}

		[Fact]
		public void EngineErrorsBecomeTheirTextsAndOneErrorEvent()
		{
			Unloader		unloader	= Fresh( "test-cam" );
			unloader.Initialize();
			// With the pictures removed after Initialize, Start finds none and fails with code 5.
			foreach( string picture in Directory.GetFiles( Path.Combine( Root, "cam", "DCIM" ) ) )
				File.Delete( picture );
			List<string>	events		= Record( unloader );
			unloader.StartUnload();
			Assert.Equal( new[] { "error " + Res.StrErrorNoFiles }, events );
			Assert.Equal( 5, unloader.Error );

			// "<Root>/reader/out/" starts with "<Root>/reader/", so UnloadClass fails with code 8,
			// expected as the same-drive text.
			unloader	= Fresh( "test-reader", "UnloadDir0", Path.Combine( Root, "reader", "out" ) );
			unloader.Initialize();
			events		= Record( unloader );
			unloader.StartUnload();
			Assert.Equal( new[] { "error " + Res.StrErrorSameDrive }, events );
		}

		[Fact]
		public void FakeCameraUnloadsFromItsOptionFolder()
		{
			Card( "fake", 2 );
			// Fake Camera is in no device table; its pictures are expected from the folder under
			// its FakeCameraDirectory option.
			DeviceOptions.SetOption( "Fake Camera", "FakeCameraDirectory", Path.Combine( Root, "fake" ) );
			DeviceSelection.CurrentDevice	= "Fake Camera";
			End();
			Unloader.UnloadDirectory	= Out;
			Unloader	unloader	= Unloader.Instance;
			unloader.Initialize();
			unloader.StartUnload();
			Assert.Equal( 2, unloader.FilesFound );
			Assert.True( File.Exists( Path.Combine( Out, "IMG_0002.JPG" ) ) );
		}

		[Fact]
		public void CameraDateIsListedShiftedAndSet()
		{
			Directory.CreateDirectory( Path.Combine( Root, "cam", "MISC" ) );
			// A clock more than a day from now makes every picture a date-shift candidate.
			File.WriteAllText( Path.Combine( Root, "cam", "MISC", "CLOCK.TXT" ), "2001-02-03 04:05:06" );
			Unloader	unloader	= Fresh( "test-cam" );
			unloader.Initialize();
			Assert.Equal( "2001-02-03 04:05:06", unloader.CameraTime );
			string[]	candidates	= unloader.DateShifterCandidateList.Split( new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
			Assert.Equal( 3, candidates.Length );

			// UnloadClass sorts pictures ordinally, so the first candidate is IMG_0001; its new
			// date is expected on its copy.
			unloader.DateShifterCandidateList	= candidates[0].Split( '|' )[0] + "|2010-11-12 13:14:15";
			unloader.FixCameraDate	= true;
			unloader.StartUnload();
			Assert.Equal( new DateTime( 2010, 11, 12, 13, 14, 15 ), File.GetLastWriteTime( Path.Combine( Out, "IMG_0001.JPG" ) ) );
			DateTime	cameraTime	= DateTime.ParseExact( unloader.CameraTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture );
			// FixCameraDate is expected to write the current time to the card's clock, so
			// CameraTime lands within a minute of now.
			Assert.True( Math.Abs( ( cameraTime - DateTime.Now ).TotalMinutes ) < 1 );
		}

		[Fact]
		public void SignalUnloadEventReachesTheUnloadersEvents()
		{
			Unloader		unloader	= Fresh( "test-cam" );
			List<string>	events		= Record( unloader );
			// Signalling UNLOAD_DONE directly, with no engine run, is expected to raise
			// HandleDone.
			UiCallback.SignalUnloadEvent( UiCallback.MessageValues.UNLOAD_DONE );
			Assert.Equal( new[] { "done" }, events );
		}

		[Fact]
		public void StringTableHoldsEveryText()
		{
			foreach( PropertyInfo property in typeof( Res ).GetProperties( BindingFlags.Public | BindingFlags.Static ) )
				Assert.False( string.IsNullOrEmpty( (string) property.GetValue( null ) ), property.Name );
			Assert.Equal( DeviceSelection.defaultDevice, Res.StrFakeCamera );
			Assert.EndsWith( "\\", Res.StrCommonDir );
			// The format texts must carry a {0} placeholder for string.Format.
			Assert.Contains( "{0}", Res.StrInitializing );
			Assert.Contains( "{0}", Res.StrErrorOther );
		}

		[Fact]
		public void OnDemandInstallCreatesTheEngineAndCallbackObjects()
		{
			Assert.NotNull( OnDemandInstall.CreateUnloadObject( "test-cam" ) );
			Assert.NotNull( OnDemandInstall.CreateCallbackObject() );
		}

		[Fact]
		public void LogAppendsAndOptionsKeepTheirValues()
		{
			string	id	= Guid.NewGuid().ToString( "N" );
			Log.Append( "Test", id );
			// Log writes to HP.Utilities.log in the temp folder; the unique ID finds this run's
			// line.
			Assert.Contains( "[Test] " + id, File.ReadAllText( Path.Combine( Path.GetTempPath(), "HP.Utilities.log" ) ) );
			Assert.Equal( "none", DeviceOptions.GetOption( "test-cam", "Never" + id, "none" ) );
			DeviceOptions.SetOption( "test-cam", "Key", id );
			Assert.Equal( id, DeviceOptions.GetOption( "test-cam", "Key", "none" ) );
		}
	}
}
