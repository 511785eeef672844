using System.Collections;
using System.Xml;

using HpqDevUn;

using HP.Utilities;

namespace HP.CUE.Unload
{
	/// <summary>
	/// Static access to the device list, the selected index and the saved device context ID.
	/// </summary>
	public class DeviceSelection
	{
		public const    string defaultDevice = "Fake Camera";

		private static  string[]		devList;
        private static  XmlDocument     doc;


        public static void Refresh()
        {
            // This only runs when called directly, or once when the first list is built, so
            // devices attached later show up only after an explicit Refresh.
            doc = new XmlDocument();
            HpqDevUn.CDeviceListClass list = new CDeviceListClass();
            doc.LoadXml( list.UnloadDevices );
        }

        public static string[] Devices
		{
			get { return GetDeviceList(); }
		}

		public static  int    Selection
		{
            get { return selection; }
            set
            {
                selection   = value;
                // devList is filled only by reading Devices, so read Devices before setting this.
                // The context ID is what gets persisted, not the friendly name.
                CurrentDevice = devList[ selection ];
            }
		}

        public static string CurrentDevice
        {
            get
            {
                return DeviceOptions.GetOption( "unload", "UnloadDevice", defaultDevice );
            }
            set
            {
                DeviceOptions.SetOption( "unload", "UnloadDevice", value );
            }
        }

        /// <summary>
        /// returns the context ID of the device specified by the given drive letter
        /// </summary>
        /// 
        /// <remarks>
        /// returns null if no device is found
        /// </remarks>
        public static string DriveLetterToDeviceId( string drive )
        {
            // make sure the drive is a single letter 
            if( drive.Length == 1 || (drive.Length > 1 && drive[1] == ':') )
            {
                // convert lowercase to uppercase
                if( drive[0] >= 'a' && drive[0] <= 'z' )
                {
                    // Only a lowercase letter is rewritten here, so "e:" becomes "E".
                    drive = ((char)(drive[0] - 'a' + 'A')).ToString();
                }

                // make sure drive letter is valid
                if( drive[0] >= 'A' && drive[0] <= 'Z' )
                {
                    CDeviceUtilsClass deviceUtils = new CDeviceUtilsClass();
                    string deviceId = null;
                    deviceUtils.DriveLetterToContextId( drive, ref deviceId );

                    // if no device found, fall back to a generic removable drive
                    if( deviceId == "" )
                        return "#MellaDor#RemovableDrive#" + drive[0];
                    else
                        return deviceId;
                }
            }

            // Empty input, or input that does not start with a letter, ends here.
            return null;
        }

        /// <summary>
        /// returns the context ID of the camera specified by the given vendor and product id
        /// </summary>
        /// 
        /// <remarks>
        /// returns null if no device is found
        /// </remarks>
        public static string VidPidToDeviceId( string vidPid )
        {
            CDeviceUtilsClass deviceUtils = new CDeviceUtilsClass();
            string deviceId = null;
            deviceUtils.CameraVidPidToContextId( vidPid, ref deviceId );

            // The COM call reports "not found" as an empty string, and this maps it to null.
            if( deviceId == "" )
                return null;
            else
                return deviceId;
        }

			public static string MapToDeviceId	( string contextId )
		{
			CDeviceUtilsClass	deviceUtils	= new CDeviceUtilsClass();
			string				deviceId = null;
            deviceUtils.MapContextId( contextId, ref deviceId );

            if( deviceId == "" )
                return null;
            else
                return deviceId;
		}


		private static int    selection = 0;

		private static string[] GetDeviceList()
		{
            // Make sure we have a resource database.
            if( doc == null )
            {
                Refresh();
            }

			// The context IDs and the friendly names returned below are built by the same GetList,
			// in the same order. An index into Devices therefore also indexes devList.
			devList		= GetList( doc, "devices/device/contextId" );

            string	saved   = CurrentDevice;

			// If the saved ID is absent, selection keeps its old value. With duplicate IDs, the
			// last match wins.
			for( int i = 0; i < devList.Length; i++ )
			{
				if( devList[i] == saved )
				{
					selection   = i;
				}
			}
			return GetList( doc, "devices/device/friendlyName" );
		}

        private static string[] GetList( XmlDocument doc, string xpath )
        {
            ArrayList			names	= new ArrayList();

			// Only the exact text "true" adds the fake entry. It goes in front of both lists, so
			// their indexes stay aligned.
			if (DeviceOptions.GetOption( "unload", "FakeCamera", "false" ) == "true")
				names.Add(defaultDevice);

            foreach( XmlNode node in doc.SelectNodes( xpath ) )
            {
                names.Add( node.InnerText );
            }
            return (string[])names.ToArray( typeof( string ) );
        }

        /// <summary>
        /// Returns true if any iqs application holds a lock on the given device.
        /// </summary>
        /// 
        /// <remarks>
        /// Need not have an instance to the Unload class first.
        /// </remarks>
        public static bool IsDeviceLocked(string contextID)
        {
            IDeviceUtils deviceUtils = new CDeviceUtilsClass();
            // Any nonzero result counts as locked.
            return deviceUtils.IsDeviceLocked( contextID ) != 0;
        }
	}
}
