/*
 * Stores string options in the current user's registry, one subkey per section. GetOption gives
 * the default where the subkey or value is missing, and otherwise the value's ToString; SetOption
 * creates the subkey as needed.
 */
using Microsoft.Win32;

namespace HP.Utilities
{
	/// <summary>
	/// Keeps string options per section (a device ID, "unload", ...) under HKEY_CURRENT_USER.
	/// </summary>
	public class DeviceOptions
	{
		private const string	_root	= @"Software\HP\DeviceOptions\";

		public static string GetOption( string section, string key, string def )
		{
			using( RegistryKey options = Registry.CurrentUser.OpenSubKey( _root + section ) )
			{
				object	value	= options == null ? null : options.GetValue( key );
				return value == null ? def : value.ToString();
			}
		}

		public static void SetOption( string section, string key, string value )
		{
			using( RegistryKey options = Registry.CurrentUser.CreateSubKey( _root + section ) )
			{
				options.SetValue( key, value );
			}
		}
	}
}
