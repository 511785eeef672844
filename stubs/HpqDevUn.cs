// Stand-in for the interop of the COM component HpqDevUn (the list of attached devices): only the
// members that HP.CUE.Unload calls, answered from the device table of DeviceTable.cs.
using System;
using System.IO;
using System.Security;

using StandIns;

namespace HpqDevUn
{
	public class CDeviceListClass
	{
		public string UnloadDevices
		{
			get
			{
				string	xml	= "<devices>";
				foreach( Device device in DeviceTable.Attached() )
				{
					xml	+= "<device><contextId>" + SecurityElement.Escape( device.ContextId ) + "</contextId><friendlyName>"
						+ SecurityElement.Escape( device.FriendlyName ) + "</friendlyName></device>";
				}
				return xml + "</devices>";
			}
		}
	}

	public interface IDeviceUtils
	{
		int IsDeviceLocked( string contextId );
	}

	public class CDeviceUtilsClass : IDeviceUtils
	{
		public void DriveLetterToContextId( string drive, ref string contextId )
		{
			Device	device	= DeviceTable.Attached().Find( d => d.Drive != "" && drive != "" && char.ToUpper( d.Drive[0] ) == char.ToUpper( drive[0] ) );
			contextId	= device == null ? "" : device.ContextId;
		}

		public void CameraVidPidToContextId( string vidPid, ref string contextId )
		{
			Device	device	= DeviceTable.Attached().Find( d => d.VidPid != "" && string.Equals( d.VidPid, vidPid, StringComparison.OrdinalIgnoreCase ) );
			contextId	= device == null ? "" : device.ContextId;
		}

		public void MapContextId( string contextId, ref string deviceId )
		{
			Device	device	= DeviceTable.Find( contextId );
			deviceId	= device == null ? "" : device.ContextId;
		}

		// 1 while an unload engine, in any process, holds the device's lock file.
		public int IsDeviceLocked( string contextId )
		{
			string	folder	= DeviceTable.FolderOf( contextId );
			return folder != null && File.Exists( DeviceTable.LockFile( folder ) ) ? 1 : 0;
		}
	}
}
