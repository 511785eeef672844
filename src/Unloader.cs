/*
 * Runs one unload session over a COM unload object. The single instance resolves the device ID
 * from saved options, hooks its private handlers to UiCallback events and creates the COM object.
 * Initialize passes the device to MonitorStatus, and once OnInitDone has marked the session
 * initialized, StartUnload writes the per-device options and starts the transfer. The handlers
 * turn callback messages into progress fields, cached result data, error text and this class's own
 * events, and EndUnload stops and releases the COM object.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using HP.Utilities;

namespace HP.CUE.Unload
{
	public class Unloader
	{
		public  static			Unloader				_instance;

        /// <summary>
        /// Set to true only by OnInitDone and back to false by OnInitializing or the public setter;
        /// StartUnload does nothing while it is false.
        /// </summary>
        private                 bool                    _initializationDone = false;
		/// <summary>
		/// Static, so EndUnload clears it for the whole process; Error, the statistics and the date
		/// and kiosk accessors all dereference it.
		/// </summary>
		private static	HPQUNLDLib.IUnload				_unloader;
		private			UiCallback				_callback;
		private			string					_details;
		private			string					_dpof;
		private			string					_intent;
		private	        bool			        _fixCameraDate;
		/// <summary>
		/// Set by StopUnload and cleared by StartUnload; while set, OnProgress drops progress
		/// messages and FilesWriteProtected reports 0.
		/// </summary>
		private	        bool			        _stopped;
        private         bool                    _isBedrock;

        private int _currentFile;
		private int _totalFiles;
		private int _percent;
		private int _totalPercent;

		private string _fileName;
		private string _cameraName;
		private string _error;
        private string _device;

        // event
		public delegate	void					EventInitializing( string message, bool alert );
		public delegate	void					EventOccurred();
		public	event	EventInitializing		HandleStatus;
		public	event	EventOccurred			HandleInitDone;
		public	event	EventOccurred			HandleProgress;
		public  event   EventOccurred			HandleDone;
		public	event	EventOccurred			HandleError;

		public static Unloader Instance
		{
			get
			{
				if ( _instance == null )
				{
					_instance = new Unloader();
				}
				return _instance;
			}
		}

        /// <summary>
        /// Reads the selected device again, so a selection changed after construction is the one
        /// monitored.
        /// </summary>
        public void Initialize()
        {
            Log.Append( "Unloader", "InitializeUnload -- Begin" );
            SetDevice();
            _unloader.MonitorStatus( _device );
            Log.Append( "Unloader", "InitializeUnload -- End" );
        }
        
		public void StartUnload()
		{
			Log.Append( "Unloader", "StartUnload -- Begin" );
			if( IsInitialized )
			{
				Log.Append( "Unloader", "StartUnload" );
				_stopped	= false;
				// Options are written just before Start, so changes made since the last run take
				// effect.
				SetUnloadOptions();
				_unloader.Start( _device );
			}
			Log.Append( "Unloader", "StartUnload -- End" );
		}

		public void StopUnload()
		{
			Log.Append( "Unloader", "StopUnload -- Begin" );
			// Set before Stop so progress messages arriving while the object stops are ignored.
			_stopped = true;

			if( _unloader != null )
			{
				_unloader.Stop();
			}
			Log.Append( "Unloader", "StopUnload -- End" );
		}

		public void EndUnload()
        {
            Log.Append( "Unloader", "EndUnload -- Begin" );
            if( _unloader != null )
            {
                _unloader.Stop();           // this removes progress display
                // Release applies only to a real COM wrapper; clearing the field afterwards makes
                // later StopUnload and EndUnload calls skip the object.
                if( Marshal.IsComObject( _unloader ) )
                    Marshal.ReleaseComObject( _unloader );
                _unloader = null;
            }
            Log.Append( "Unloader", "EndUnload -- End" );
        }


        // Public properties

		public bool IsBedrock
		{
            get { return _isBedrock; }
		}

		public bool IsInitialized
		{
			get { return _initializationDone; }
			set { _initializationDone = value; }
		}

		public string Device
		{
			// Returns the friendly name: reading Devices rebuilds the ID and name lists in step,
			// with the fake entry first in both when enabled, and points Selection at the saved
			// ID; with it off, a saved ID equal to the second context ID gives Selection 1.
			get { return DeviceSelection.Devices[ DeviceSelection.Selection ]; }
		}

		public int CurrentFile
		{
			get { return _currentFile; }
		}

		public int TotalFiles
		{
			get { return _totalFiles; }
		}

		public int Percent
		{
			get { return _percent; }
		}

		public int TotalPercent
		{
			get { return _totalPercent; }
		}

		public string FileName
		{
			get { return _fileName; }
		}

		public string CameraName
		{
			// Valid only after ProgressEx has filled _cameraName, since ToUpper needs a non-null
			// string.
			get { return _cameraName.ToUpper(); }
		}

		public string ErrorString
		{
			get { return _error; }
		}

		public int Error
		{
			get { return _unloader.LastError; }
		}
		
		public int FilesFound
		{
			get { return _unloader.statsFilesFound; }
		}

		public int FilesDeleted
		{
			get { return _unloader.statsFilesDeleted; }
		}

        //NOTE: the output of this property is only valid if the delete after unload option is not set
		public int FilesWriteProtected
		{
			// For example, 10 found and 7 deleted gives 3.
			get { return  ( _stopped ? 0 : _unloader.statsFilesFound - FilesDeleted ); }
		}

		public string Details
		{
			get { return _details; }
		}

        public string Intent
		{
			get { return _intent; }
		}

		public string Dpof
		{
			get 
			{ 
				Log.Append( "Unloader",	"Dpof = " + _dpof ); 
				return _dpof; 
			}
		}

        //----------------------------------------------------------------
        //  DateShifter Accessors
        //----------------------------------------------------------------

		public bool FixCameraDate
		{
			// Write-only; SetUnloadOptions turns it into UpdateCameraTime 1 or 0 at the next
			// StartUnload.
			set { _fixCameraDate = value; }
		}

        public string DateShifterCandidateList
        {
            // The getter reads DateShifterCandidateList while the setter writes DateChangeList,
            // two separate properties of the COM object.
            get { return _unloader.DateShifterCandidateList; }
            set { _unloader.DateChangeList = value; }
        }

        public string KioskFileList
        {
            get { return _unloader.kioskFileList; }
        }

        public string CameraTime
        {
            get { return _unloader.CameraTime; }
        }


        //----------------------------------------------------------------
        //  File location registry accessors
        //----------------------------------------------------------------

        public static string UnloadDirectory
        {
            get
            {
                // Falls back to the user's My Pictures folder when no directory is saved for the
                // device.
                string  picturesDir	= Environment.GetFolderPath( Environment.SpecialFolder.MyPictures );
                // Keyed by Instance._device, so reading or writing this static property creates
                // the singleton if it does not exist yet.
                return DeviceOptions.GetOption( Instance._device, "UnloadDir0", picturesDir );
            }
            set { DeviceOptions.SetOption( Instance._device, "UnloadDir0",   value ); }
        }

        public static string UnloadSubdirectory
        {
            get
            {
                // SetUnloadOptions reads the same option with the same default and maps it to a
                // subfolder mode.
                return DeviceOptions.GetOption( Instance._device, "UnloadSubdirectory", Res.StrDirNone );
            }
        }


        //----------------------------------------------------------------
        //  internal
        //----------------------------------------------------------------

		private void OnError()
		{
            // Any code outside the named values takes the default branch.
            UiCallback.EUnloaderror    reason = (UiCallback.EUnloaderror) Error;
            switch( reason )
			{
			case UiCallback.EUnloaderror.CE_ErrorConnect:       _error	= Res.StrErrorNoConnect;    break;
			case UiCallback.EUnloaderror.CE_ErrorWrite:         _error	= Res.StrErrorWrite;        break;
			case UiCallback.EUnloaderror.CE_ErrorTransfer:      _error	= Res.StrErrorTransfer;     break;
			case UiCallback.EUnloaderror.CE_ErrorFileList:      _error	= Res.StrErrorFileList;     break;
			case UiCallback.EUnloaderror.CE_ErrorNoFiles:       _error	= Res.StrErrorNoFiles;      break;
			case UiCallback.EUnloaderror.CE_ErrorDiskSpace:     _error	= Res.StrErrorDiskSpace;    break;
			// A cancel only sets the text: it returns before the log line and HandleError.
			case UiCallback.EUnloaderror.CE_ErrorCancelled:     _error	= Res.StrErrorCancelled;
                return;

			// An error message whose code is 0 is reported as stopped.
			case UiCallback.EUnloaderror.CE_NoError:			_error	= Res.StrErrorStopped; break;
			case UiCallback.EUnloaderror.CE_SameDrive:			_error	= Res.StrErrorSameDrive; break;
			case UiCallback.EUnloaderror.CE_ErrorVerify:		_error	= Res.StrErrorVerify; break;

			// Enum.ToString on a value with no member gives its number, so code 12 puts "12" into
			// the format.
			default:	                                        _error  = string.Format( Res.StrErrorOther, reason.ToString() );    break;
			}

			Log.Append( "Unloader",			string.Format("OnError ({0})", _error) );
			// Each raise checks for null because an event with no subscribers is null.
			if( HandleError != null )
			{
				HandleError();
			}
		}

		private void OnConnecting()
		{
			Log.Append( "Unloader",			"OnConnecting" );
			if( HandleStatus != null )
			{
				HandleStatus( Res.StrConnecting, true);
			}
		}

		private void OnNotConnected()
		{
			Log.Append( "Unloader",			"OnNotConnected" );
			if( HandleStatus != null )
			{
				HandleStatus( Res.StrErrorNoConnect, true );
			}
		}

		private void OnNoMedia()
		{
			Log.Append( "Unloader",			"OnNoMedia" );
			if( HandleStatus != null )
			{
				HandleStatus( Res.StrErrorNoMedia, true );
			}
		}

		private void OnInitializing()
		{
			Log.Append( "Unloader",			"OnInitializing" );
			// Clearing the flag lets the next InitDone through; OnInitDone throws if the flag is
			// already set.
			IsInitialized = false;
			// Refreshes TotalPercent for the status text; unlike the connect and media messages,
			// this status is sent with alert false.
			ProgressEx();
			if( HandleStatus != null )
			{
				HandleStatus( string.Format( Res.StrInitializing, TotalPercent ), false );
			}
		}

		private void OnProgress()
		{
			Log.Append( "Unloader",			"OnProgress" );
			if( !_stopped )
			{
				ProgressEx();
				if( HandleProgress != null )
				{
					HandleProgress();
				}
				Application.DoEvents();
			}
		}
    
    
		private void OnDone()
		{
			Log.Append( "Unloader",			"OnDone" );
			_details		= _unloader.Details;
            string		    kioskFiles	    = _unloader.kioskFileList;

			if( HandleDone != null )
			{
				HandleDone();
			}
		}

		private void OnInitDone()
		{
			Log.Append( "Unloader",			"OnInitDone" );
			// A second InitDone without an Initializing message in between throws.
			if( IsInitialized )
			{
				Log.Append( "Unloader",		 "Unloader.OnInitDone:  There should be only one InitDone" );
				throw new Exception ( "Unloader.OnInitDone:  There should be only one InitDone" );
			}
			IsInitialized = true;
			// Intent, DPOF and details are copied once here; their properties return these copies.
			_intent		= _unloader.IntentData;
			_dpof		= _unloader.DPOFdata;
			_details	= _unloader.Details;

			if( HandleInitDone != null )
			{
				HandleInitDone();
			}
		}
		
		private Unloader()
		{
            if (_instance != null)
            {
                throw new Exception("Can only have one Unloader instance");
            }

			// The device ID comes first, then the callback connection and its handlers, so the
			// handlers are attached before the unload object exists.
			SetDevice();
            SubscribeToCallbacks();
			_unloader		= OnDemandInstall.CreateUnloadObject(_device);
		}
		
		// determine whether device is a valid device or a fake device
		private void SetDevice()
		{
			_device = DeviceSelection.CurrentDevice;

			// The fake camera becomes a removable-drive ID with backslashes as '%' and colons as
			// '.'. For example, c:\photos\test\fakecamera gives
			// "#MellaDor#RemovableDrive#C#c.%photos%test%fakecamera".
			if( _device == Res.StrFakeCamera )
			{
				// The directory option is read under the fake camera's name before _device is
				// replaced by the removable-drive ID.
				string		dir	= DeviceOptions.GetOption( _device, "FakeCameraDirectory", @"c:\photos\test\fakecamera" );
                dir = dir.Replace(@"\", "%");
                dir = dir.Replace(@":", ".");
				_device     = "#MellaDor#RemovableDrive#C" + "#" + dir;
            }

            // Tested after the fake camera replacement, so a fake camera is never this device.
            _isBedrock  = _device == "#MellaDor#Bedrock#";
		}

        /// <summary>
        /// Subscribe to the callbacks controlled by UiCallback
        /// </summary>
        private void SubscribeToCallbacks()
        {
            // The UiCallback constructor also creates the COM callback connection through
            // OnDemandInstall, which may register the DLLs first.
            _callback   = new UiCallback();
            _callback.HandleConnecting		+= new UiCallback.EventOccurred( OnConnecting );
            _callback.HandleNotConnected	+= new UiCallback.EventOccurred( OnNotConnected );
            _callback.HandleNoMedia			+= new UiCallback.EventOccurred( OnNoMedia );
            _callback.HandleInitDone		+= new UiCallback.EventOccurred( OnInitDone );
            _callback.HandleInitializing	+= new UiCallback.EventOccurred( OnInitializing );
            _callback.HandleProgress		+= new UiCallback.EventOccurred( OnProgress);
            _callback.HandleDone			+= new UiCallback.EventOccurred( OnDone );
            _callback.HandleError			+= new UiCallback.EventOccurred( OnError );
        }

		private void Progress()
		{
            _unloader.Progress(ref _currentFile,
				ref _totalFiles,
				ref _percent,
				ref _totalPercent,
				ref _fileName);
            Log.Append("Unloader", "Progress = " + _currentFile + ", " + _totalFiles + ", " + _percent + ", " + _totalPercent + ", " + _fileName);
		}

		private void ProgressEx()
		{
            // Same as Progress but also fills _cameraName, which CameraName needs.
            _unloader.ProgressEx(ref _currentFile,
				ref _totalFiles,
				ref _percent,
				ref _totalPercent,
				ref _fileName,
				ref _cameraName);
            Log.Append("Unloader", "Progress = " + _currentFile + ", " + _totalFiles + ", " + _percent + ", " + _totalPercent + ", " + _fileName);
		}
		
		private void SetUnloadOptions()
		{
			// GetUnloadOption gives 1 or 0: syncing defaults on, deleting off, and Interactive on
			// for ConsumeIntent.
			_unloader.UseSyncronization	    = GetUnloadOption( "SyncImages",	"true" );
			_unloader.DeleteAfterUnload	    = GetUnloadOption( "Delete",		"false" );
			_unloader.UpdateCameraTime		= _fixCameraDate ? 1 : 0;

            _unloader.BaseDirectory         = UnloadDirectory;

            _unloader.ConsumeIntent         = GetUnloadOption( "Interactive",	"true" );

            string          subDirectory    = DeviceOptions.GetOption( _device, "UnloadSubdirectory", Res.StrDirNone );
            // Only one subfolder mode is set, so the modes of an earlier run are cleared first.
            // Any text other than the three modes becomes the subfolder name.
            _unloader.CreateMonthSubFolders = 0;
            _unloader.UnloadDateSubFolder   = 0;
            _unloader.SubDirectory          = "";
            // For example, a stored value equal to StrDirCurrentDate sets only UnloadDateSubFolder
            // to 1, and a stored "Trips" becomes the SubDirectory.
            if	    ( subDirectory == Res.StrDirMonthTaken )    { _unloader.CreateMonthSubFolders = 1; }
			else if ( subDirectory == Res.StrDirCurrentDate )   { _unloader.UnloadDateSubFolder = 1; }
			else if ( subDirectory == Res.StrDirNone )          { _unloader.SubDirectory = ""; }
			else                                                { _unloader.SubDirectory = subDirectory; }
		}

		private int GetUnloadOption( string tag, string def )
		{
			// Only the exact lowercase text true counts, so a stored True gives 0.
			return (DeviceOptions.GetOption( _device, tag, def ) == "true") ? 1 : 0;
		}

	}
}
