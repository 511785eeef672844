// Stand-in: the device table and lock files behind the COM stand-ins of this folder. The real
// components talk to the attached cameras and card drives; these read the XML file that the
// environment variable UNLOAD_DEVICES names, and each device's card is a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace StandIns
{
	internal class Device
	{
		public string	ContextId;
		public string	FriendlyName;
		public string	Folder;
		public string	Drive;
		public string	VidPid;
	}

	internal static class DeviceTable
	{
		public const string	RemovableDrive	= "#MellaDor#RemovableDrive#";

		// The listed devices whose folder exists, in table order.
		public static List<Device> Attached()
		{
			List<Device>	devices	= new List<Device>();
			string			table	= Environment.GetEnvironmentVariable( "UNLOAD_DEVICES" );
			if( string.IsNullOrEmpty( table ) || !File.Exists( table ) )
				return devices;

			XmlDocument		doc		= new XmlDocument();
			doc.Load( table );
			string			dir		= Path.GetDirectoryName( Path.GetFullPath( table ) );
			foreach( XmlNode node in doc.SelectNodes( "devices/device" ) )
			{
				Device	device	= new Device();
				device.ContextId	= Text( node, "contextId" );
				device.FriendlyName	= Text( node, "friendlyName" );
				device.Folder		= Path.GetFullPath( Path.Combine( dir, Text( node, "folder" ) ) );
				device.Drive		= Text( node, "drive" );
				device.VidPid		= Text( node, "vidPid" );
				if( Directory.Exists( device.Folder ) )
					devices.Add( device );
			}
			return devices;
		}

		// The attached device that an ID names: its own context ID, or its drive's removable-drive ID.
		public static Device Find( string id )
		{
			return Attached().Find( d => d.ContextId == id || ( d.Drive != "" && RemovableDrive + d.Drive.ToUpper() == id ) );
		}

		// The folder of a device ID: a removable-drive ID with a path carries it ('%' for the path
		// separator, '.' for ':'); any other ID is that of a listed device. Null where none fits.
		public static string FolderOf( string id )
		{
			int		pathStart	= id.StartsWith( RemovableDrive ) ? id.IndexOf( '#', RemovableDrive.Length ) + 1 : 0;
			if( pathStart > 0 )
				return id.Substring( pathStart ).Replace( '%', Path.DirectorySeparatorChar ).Replace( '.', ':' );

			Device	device		= Find( id );
			return device == null ? null : device.Folder;
		}

		// The file that marks a device's folder as held by an unload engine.
		public static string LockFile( string folder )
		{
			string	name	= Regex.Replace( Path.GetFullPath( folder ).TrimEnd( Path.DirectorySeparatorChar ), "[^A-Za-z0-9]", "_" );
			return Path.Combine( Path.GetTempPath(), "unload" + name + ".lock" );
		}

		private static string Text( XmlNode node, string name )
		{
			XmlNode	child	= node.SelectSingleNode( name );
			return child == null ? "" : child.InnerText;
		}
	}
}
