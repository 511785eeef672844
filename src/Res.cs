/*
 * Serves localized text as static properties, each fetching one fixed key from the embedded
 * resource set named in the constructor through a single ResourceManager held by a lazily created
 * instance. The first property read builds that instance and later reads reuse it. For a key
 * absent from a loaded resource set, ResourceManager.GetString returns null, so a missing entry
 * reaches callers as null.
 */
using System.Resources;

namespace HP.CUE.Unload
{
	public class Res
	{
        public static string StrFakeCamera
        {
            get { return GetString( "FakeCamera" ); }
        }
        /// <summary>
        /// The DLL registration in OnDemandInstall appends a DLL name straight to this value, so it
        /// must end with a path separator.
        /// </summary>
        public static string StrCommonDir
        {
            get { return GetString( "CommonDir" ); }
        }

        public static string StrDefaultDir
        {
            get { return GetString( "DefaultDir" ); }
        }
        /// <summary>
        /// The stored subfolder option is compared by exact text with StrDirNone, StrDirCurrentDate
        /// and StrDirMonthTaken to pick a mode, so changing a translation changes which stored
        /// values match.
        /// </summary>
        public static string StrDirNone
        {
            get { return GetString( "DirNone" ); }
        }
        public static string StrDirSubfolder
        {
            get { return GetString( "DirSubfolder" ); }
        }
        public static string StrDirCurrentDate
        {
            get { return GetString( "DirCurrentDate" ); }
        }
        public static string StrDirMonthTaken
        {
            get { return GetString( "DirMonthTaken" ); }
        }

        public static string StrConnecting
        {
            get { return GetString( "Connecting" ); }
        }
        /// <summary>
        /// Used as a format string with the total percent as its first argument.
        /// </summary>
        public static string StrInitializing
        {
            get { return GetString( "Initializing" ); }
        }
        public static string StrErrorFakeThread
        {
            get { return GetString( "ErrorFakeThread" ); }
        }
        public static string StrErrorFakeDir
        {
            get { return GetString( "ErrorFakeDir" ); }
        }
        public static string StrErrorNoConnect
        {
            get { return GetString( "ErrorNoConnect" ); }
        }
        public static string StrErrorNoMedia
        {
            get { return GetString( "ErrorNoMedia" ); }
        }
        public static string StrErrorCancelled
        {
            get { return GetString( "ErrorCancelled" ); }
        }
        public static string StrErrorStopped
        {
            get { return GetString( "ErrorStopped" ); }
        }
        /// <summary>
        /// Used as a format string that receives the error enum's name, or its number when the code
        /// has no name.
        /// </summary>
        public static string StrErrorOther
        {
            get { return GetString( "ErrorOther" ); }
        }
        public static string StrErrorWrite
        {
            get { return GetString( "ErrorWrite" ); }
        }
        public static string StrErrorTransfer
        {
            get { return GetString( "ErrorTransfer" ); }
        }
        public static string StrErrorFileList
        {
            get { return GetString( "ErrorFileList" ); }
        }
        public static string StrErrorDiskSpace
        {
            get { return GetString( "ErrorDiskSpace" ); }
        }
        public static string StrErrorNoFiles
        {
            get { return GetString( "ErrorNoFiles" ); }
        }
        public static string StrErrorSameDrive
        {
            get { return GetString( "ErrorSameDrive" ); }
        }
        public static string StrErrorVerify
        {
            get { return GetString( "ErrorVerify" ); }
        }

        public static string Str___
        {
            get { return GetString( "___" ); }
        }

        // --- Non-static ----

        private static Res _instance;

        private ResourceManager	_strings	= null;


        // instance constructor
        public Res()
		{
            // The base name must match the embedded resource name, and the lookup uses the
            // assembly that defines this type.
            _strings    = new ResourceManager( "HP.CUE.Unload.strings", this.GetType().Assembly );
		}

		// singleton
		private static Res Instance
		{
			get
			{
				if( _instance == null )
				{
                    _instance   = new Res();
				}
				return _instance;
			}
		}

		private static string GetString( string id )
		{
			// return the singleton's GetResourceString
            return Instance._strings.GetString( id );
		}

        private static string GetGraphics( string id )
        {
            // return the singleton's GetResourceString
            return Instance._strings.GetString( id );
        }
	}
}
