using HP.Utilities;

namespace HP.CUE.Unload
{
	/// <summary>
	/// Turns numeric unload messages into events, which Unloader subscribes to.
	/// </summary>
	public class UiCallback
	{
		/// <summary>
		/// This is the Windows base value for private window messages.
		/// </summary>
		private const int					WM_USER	= 0x0400;
		private static  HPQUTILLib.UiConnection	_callbackControl;
		private static  UiCallback			_instance;

		// event
		public delegate	void				EventOccurred();
		public	event	EventOccurred		HandleConnecting;
		public	event	EventOccurred		HandleNotConnected;
		public	event	EventOccurred		HandleNoMedia;
		public	event	EventOccurred		HandleInitializing;
		public	event	EventOccurred		HandleInitDone;
		public	event	EventOccurred		HandleProgress;
		public	event	EventOccurred		HandleDone;
		public	event	EventOccurred		HandleError;
		public	event	EventOccurred		HandleBusy;

		// callback constants
		public enum MessageValues
		{
			UNLOAD_DONE				= 200,
			UNLOAD_ERROR			= 203,
			UNLOAD_INIT_DONE		= 204,
			// 205 unused
			// 206 unused
			UNLOAD_PROGRESS			= 207,
			UNLOAD_STATUS			= 208,
		};

		// callback constants
		public enum EUnloaderror
		{
			CE_NoError				= 0,    // no error
			CE_ErrorConnect			= 1,    // unable to connect to the device
			CE_ErrorWrite			= 2,    // unable to open/write the files on the device
			CE_ErrorTransfer		= 3,    // error transferring files
			CE_ErrorFileList		= 4,    // error getting a new file list
			CE_ErrorNoFiles			= 5,    // file list length is 0
			CE_ErrorDiskSpace		= 6,    // we will not have enough disk space for images
			CE_ErrorCancelled		= 7,    // user selected the cancel button
			/// <summary>
			/// Unloader.OnError maps codes 8 and 9 to the same-drive and verify messages.
			/// </summary>
			CE_SameDrive			= 8,
			CE_ErrorVerify			= 9,
		};

		// The newest instance gets the messages of a new callback connection.
		public UiCallback()
		{
			_instance			= this;
			_callbackControl	= OnDemandInstall.CreateCallbackObject();
			_callbackControl.UiEvent	+= new HPQUTILLib.UiEventHandler( OnUnloadEvent );
		}

		// tell the caller that unload has been initialized
		// only used for interactive unload
		public static void SignalInitialized()
		{
			Log.Append( "UiCallback", "SignalInitialized()" );
		}

		// Used by FakeCamera
		public static void SignalUnloadEvent( MessageValues messageId )
		{
			Log.Append( "UiCallback", "SignalUnloadEvent(" + messageId + ")" );
			// Messages arrive offset by WM_USER; for example, progress 207 becomes 1024 + 207 =
			// 1231. Adding the offset here lets IsMessage subtract it the same way for every
			// source.
			OnUnloadEvent( (int) messageId + WM_USER, null, null );
		}

		// Transform messages from callbacks into method calls, aka events.
		private static void OnUnloadEvent( int messageId, string parm1, string parm2 )
		{
			Log.Append( "UiCallback", "OnUnloadEvent (start)" );
			string	message;
            if      ( IsMessage( messageId, MessageValues.UNLOAD_ERROR ) )		{ message = "UNLOAD_ERROR";		_instance.HandleError.Invoke(); }
            else if ( IsMessage( messageId, MessageValues.UNLOAD_PROGRESS ) )	{ message = "UNLOAD_PROGRESS";	_instance.HandleProgress.Invoke(); }
            else if ( IsMessage( messageId, MessageValues.UNLOAD_INIT_DONE ) )	{ message = "UNLOAD_INIT_DONE";	_instance.HandleInitDone.Invoke(); }
            else if ( IsMessage( messageId, MessageValues.UNLOAD_DONE ) )     	{ message = "UNLOAD_DONE";		_instance.HandleDone.Invoke(); }
            else if( IsMessage( messageId, MessageValues.UNLOAD_STATUS ) )
            {
                message = "UNLOAD_STATUS";

                // parm2 carries the state code as decimal text. Codes other than 1, 3, 9, 10 and
                // 13 raise nothing, and so does the null parm2 sent by SignalUnloadEvent.
                if( parm2 == "1" )			{ _instance.HandleInitializing.Invoke(); }

				if( parm2 == "3" )			{ _instance.HandleConnecting.Invoke(); }
				if( parm2 == "9" )			{ _instance.HandleNotConnected.Invoke(); }
				if( parm2 == "13" )			{ _instance.HandleBusy.Invoke(); }
				if( parm2 == "10" )			{ _instance.HandleNoMedia.Invoke(); }
			}
			else							{ message = "Message: " + messageId + ", " + parm1 + ", " + parm2; }
			Log.Append( "UiCallback", string.Format("OnUnloadEvent ({0})", message) );
		}

		private static  bool	IsMessage( int messageId, MessageValues value )
		{
			return	messageId - WM_USER == (int) value;
		}
	}
}
