/*
 * Checks DeviceSelection against the two-device table from TestCards: the cached name list and
 * Refresh, Fake Camera placed first when its option is on, the mapping of drive letters, VID/PID
 * and IDs to device IDs, and the lock from Initialize to EndUnload.
 */
using System.IO;

using HP.Utilities;
using Xunit;

namespace HP.CUE.Unload.Tests
{
	public class DeviceSelectionTests : TestCards
	{
		[Fact]
		public void DevicesListsAttachedDevicesAndRefreshReadsAgain()
		{
			Assert.Equal( new[] { "Test Camera", "Card Reader" }, DeviceSelection.Devices );
			Directory.Delete( Path.Combine( Root, "reader" ), true );
			// Devices keeps the list it read; the deleted reader drops out only after Refresh.
			Assert.Equal( 2, DeviceSelection.Devices.Length );
			DeviceSelection.Refresh();
			Assert.Equal( new[] { "Test Camera" }, DeviceSelection.Devices );
		}

		[Fact]
		public void FakeCameraComesFirstAndTheSelectionIsSavedAsContextId()
		{
			DeviceOptions.SetOption( "unload", "FakeCamera", "true" );
			// With the FakeCamera option on, index 2 is the card reader and index 1 the test
			// camera.
			Assert.Equal( new[] { "Fake Camera", "Test Camera", "Card Reader" }, DeviceSelection.Devices );
			DeviceSelection.Selection	= 2;
			Assert.Equal( "test-reader", DeviceSelection.CurrentDevice );

			// saved by another run: reading the list again finds it
			DeviceSelection.CurrentDevice	= "test-cam";
			Assert.Equal( "Test Camera", Fresh( "test-cam" ).Device );
			Assert.Equal( 1, DeviceSelection.Selection );
		}

		[Fact]
		public void DriveLetterVidPidAndContextIdGiveTheDeviceId()
		{
			Assert.Equal( "test-cam", DeviceSelection.DriveLetterToDeviceId( "E" ) );
			Assert.Equal( "test-cam", DeviceSelection.DriveLetterToDeviceId( "e:" ) );
			// G matches no table entry, so the ID is built from the removable-drive prefix and the
			// upper-case letter; an empty argument or a digit gives null.
			Assert.Equal( "#MellaDor#RemovableDrive#G", DeviceSelection.DriveLetterToDeviceId( "G:" ) );
			Assert.Null( DeviceSelection.DriveLetterToDeviceId( "" ) );
			Assert.Null( DeviceSelection.DriveLetterToDeviceId( "1" ) );

			Assert.Equal( "test-cam", DeviceSelection.VidPidToDeviceId( "03F0_1234" ) );
			Assert.Null( DeviceSelection.VidPidToDeviceId( "0000_0000" ) );

			// DeviceTable.Find matches drive F's removable-drive ID to the reader.
			Assert.Equal( "test-reader", DeviceSelection.MapToDeviceId( "#MellaDor#RemovableDrive#F" ) );
			Assert.Null( DeviceSelection.MapToDeviceId( "unknown" ) );
		}

		[Fact]
		public void DeviceIsLockedFromInitializeUntilEndUnload()
		{
			Unloader	unloader	= Fresh( "test-cam" );
			Assert.False( DeviceSelection.IsDeviceLocked( "test-cam" ) );
			unloader.Initialize();
			// After Initialize the card folder's lock file exists, which IsDeviceLocked checks.
			Assert.True( DeviceSelection.IsDeviceLocked( "test-cam" ) );
			unloader.EndUnload();
			Assert.False( DeviceSelection.IsDeviceLocked( "test-cam" ) );
		}
	}
}
