// Stand-in for the interop of the COM component HPQUNLDLib (the unload engine): only the members
// that HP.CUE.Unload calls. A card is a folder (see DeviceTable.cs); MISC/ holds its AUTPRINT.MRK,
// INTENT.XML and CLOCK.TXT, and every other file is a picture, dated by its last-write time.
// Everything runs on the caller's thread, its messages handled before a call returns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using HPQUTILLib;
using StandIns;

namespace HPQUNLDLib
{
	public interface IUnload
	{
		void	MonitorStatus( string device );
		void	Start( string device );
		void	Stop();
		void	Progress( ref int currentFile, ref int totalFiles, ref int percent, ref int totalPercent, ref string fileName );
		void	ProgressEx( ref int currentFile, ref int totalFiles, ref int percent, ref int totalPercent, ref string fileName, ref string cameraName );

		int		LastError					{ get; }
		int		statsFilesFound				{ get; }
		int		statsFilesDeleted			{ get; }
		string	Details						{ get; }
		string	IntentData					{ get; }
		string	DPOFdata					{ get; }
		string	kioskFileList				{ get; }
		string	CameraTime					{ get; }
		string	DateShifterCandidateList	{ get; }
		string	DateChangeList				{ set; }

		int		UseSyncronization			{ set; }
		int		DeleteAfterUnload			{ set; }
		int		UpdateCameraTime			{ set; }
		int		ConsumeIntent				{ set; }
		int		CreateMonthSubFolders		{ set; }
		int		UnloadDateSubFolder			{ set; }
		string	BaseDirectory				{ set; }
		string	SubDirectory				{ set; }
	}

	public class UnloadClass : IUnload
	{
		// WM_USER plus the values of UiCallback.MessageValues
		private const int		UNLOAD_DONE			= 0x400 + 200;
		private const int		UNLOAD_ERROR		= 0x400 + 203;
		private const int		UNLOAD_INIT_DONE	= 0x400 + 204;
		private const int		UNLOAD_PROGRESS		= 0x400 + 207;
		private const int		UNLOAD_STATUS		= 0x400 + 208;
		private const string	TimeFormat			= "yyyy-MM-dd HH:mm:ss";

		private string		_folder;
		private string		_cameraName		= "";
		private string		_lockFile;
		private bool		_stopped;
		private int			_currentFile;
		private int			_totalFiles;
		private int			_percent;
		private int			_totalPercent;
		private string		_fileName		= "";
		private Dictionary<string, DateTime>	_newDates	= new Dictionary<string, DateTime>();

		public int		LastError			{ get; private set; }
		public int		statsFilesFound		{ get; private set; }
		public int		statsFilesDeleted	{ get; private set; }
		public string	Details				{ get; private set; }
		public string	IntentData			{ get; private set; }
		public string	DPOFdata			{ get; private set; }
		public string	kioskFileList		{ get; private set; }

		public int		UseSyncronization		{ get; set; }
		public int		DeleteAfterUnload		{ get; set; }
		public int		UpdateCameraTime		{ get; set; }
		public int		ConsumeIntent			{ get; set; }
		public int		CreateMonthSubFolders	{ get; set; }
		public int		UnloadDateSubFolder		{ get; set; }
		public string	BaseDirectory			{ get; set; }
		public string	SubDirectory			{ get; set; }

		public void MonitorStatus( string device )
		{
			Open( device );
			Send( UNLOAD_STATUS, "3" );
			if( _folder == null || !Directory.Exists( _folder ) )
			{
				Send( UNLOAD_STATUS, "9" );
				return;
			}
			List<string>	pictures	= Pictures();
			if( pictures.Count == 0 )
			{
				Send( UNLOAD_STATUS, "10" );
				return;
			}
			_totalFiles	= pictures.Count;
			Send( UNLOAD_STATUS, "1" );
			IntentData	= Misc( "INTENT.XML" );
			DPOFdata	= Misc( "AUTPRINT.MRK" );
			Details		= string.Join( Environment.NewLine, pictures );
			Send( UNLOAD_INIT_DONE, null );
		}

		public void Start( string device )
		{
			Open( device );
			if( _folder == null || !Directory.Exists( _folder ) )
			{
				Fail( 1 );
				return;
			}
			List<string>	pictures	= Pictures();
			string			baseDir		= Path.GetFullPath( BaseDirectory );
			if( pictures.Count == 0 )
			{
				Fail( 5 );
				return;
			}
			if( ( baseDir + Path.DirectorySeparatorChar ).StartsWith( _folder + Path.DirectorySeparatorChar ) )
			{
				Fail( 8 );
				return;
			}

			statsFilesFound	= pictures.Count;
			_totalFiles		= pictures.Count;
			for( int i = 0; i < pictures.Count; i++ )
			{
				string		picture	= pictures[i];
				DateTime	date;
				if( !_newDates.TryGetValue( picture, out date ) )
					date	= File.GetLastWriteTime( picture );

				string	dir		= baseDir;
				if( CreateMonthSubFolders == 1 )				{ dir = Path.Combine( dir, date.ToString( "yyyy-MM" ) ); }
				else if( UnloadDateSubFolder == 1 )				{ dir = Path.Combine( dir, DateTime.Now.ToString( "yyyy-MM-dd" ) ); }
				else if( !string.IsNullOrEmpty( SubDirectory ) )	{ dir = Path.Combine( dir, SubDirectory ); }
				string	target	= Path.Combine( dir, Path.GetFileName( picture ) );
				try
				{
					if( UseSyncronization != 1 || !File.Exists( target ) || new FileInfo( target ).Length != new FileInfo( picture ).Length )
					{
						Directory.CreateDirectory( dir );
						File.Copy( picture, target, true );
						File.SetLastWriteTime( target, date );
						kioskFileList	+= target + Environment.NewLine;
					}
					Details	+= picture + "|" + target + Environment.NewLine;
					if( DeleteAfterUnload == 1 && ( File.GetAttributes( picture ) & FileAttributes.ReadOnly ) == 0 )
					{
						File.Delete( picture );
						statsFilesDeleted++;
					}
				}
				catch( Exception )
				{
					Fail( 3 );
					return;
				}

				_currentFile	= i + 1;
				_percent		= 100;
				_totalPercent	= _currentFile * 100 / _totalFiles;
				_fileName		= Path.GetFileName( picture );
				Send( UNLOAD_PROGRESS, null );
				if( _stopped )
				{
					Fail( 0 );
					return;
				}
			}

			_newDates.Clear();
			if( ConsumeIntent == 1 )
				File.Delete( MiscFile( "INTENT.XML" ) );
			if( UpdateCameraTime == 1 )
			{
				Directory.CreateDirectory( Path.Combine( _folder, "MISC" ) );
				File.WriteAllText( MiscFile( "CLOCK.TXT" ), DateTime.Now.ToString( TimeFormat, CultureInfo.InvariantCulture ) );
			}
			Send( UNLOAD_DONE, null );
		}

		public void Stop()
		{
			_stopped	= true;
			if( _lockFile != null )
				File.Delete( _lockFile );
			_lockFile	= null;
		}

		public void Progress( ref int currentFile, ref int totalFiles, ref int percent, ref int totalPercent, ref string fileName )
		{
			currentFile		= _currentFile;
			totalFiles		= _totalFiles;
			percent			= _percent;
			totalPercent	= _totalPercent;
			fileName		= _fileName;
		}

		public void ProgressEx( ref int currentFile, ref int totalFiles, ref int percent, ref int totalPercent, ref string fileName, ref string cameraName )
		{
			Progress( ref currentFile, ref totalFiles, ref percent, ref totalPercent, ref fileName );
			cameraName		= _cameraName;
		}

		// The camera's clock, else this machine's.
		public string CameraTime
		{
			get { return Clock().ToString( TimeFormat, CultureInfo.InvariantCulture ); }
		}

		// Where the camera's clock is more than a day off, each picture with its date.
		public string DateShifterCandidateList
		{
			get
			{
				string	list	= "";
				if( _folder == null || !Directory.Exists( _folder ) || Math.Abs( ( Clock() - DateTime.Now ).TotalDays ) <= 1 )
					return list;
				foreach( string picture in Pictures() )
				{
					list	+= picture + "|" + File.GetLastWriteTime( picture ).ToString( TimeFormat, CultureInfo.InvariantCulture ) + Environment.NewLine;
				}
				return list;
			}
		}

		// New dates for the pictures of the next Start, in the form of DateShifterCandidateList.
		public string DateChangeList
		{
			set
			{
				_newDates.Clear();
				foreach( string line in value.Split( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries ) )
				{
					string[]	parts	= line.Split( '|' );
					_newDates[ Path.GetFullPath( parts[0] ) ]	= DateTime.ParseExact( parts[1].Trim(), TimeFormat, CultureInfo.InvariantCulture );
				}
			}
		}

		// Selects the device, takes its lock and clears what the last call gave.
		private void Open( string device )
		{
			Stop();
			_stopped		= false;
			_folder			= DeviceTable.FolderOf( device );
			Device	listed	= DeviceTable.Find( device );
			_cameraName		= listed != null ? listed.FriendlyName : _folder == null ? "" : Path.GetFileName( _folder.TrimEnd( Path.DirectorySeparatorChar ) );
			if( _folder != null && Directory.Exists( _folder ) )
			{
				_folder		= Path.GetFullPath( _folder ).TrimEnd( Path.DirectorySeparatorChar );
				_lockFile	= DeviceTable.LockFile( _folder );
				File.WriteAllText( _lockFile, device );
			}
			LastError		= 0;
			statsFilesFound	= statsFilesDeleted = 0;
			Details			= IntentData = DPOFdata = kioskFileList = "";
			_currentFile	= _totalFiles = _percent = _totalPercent = 0;
			_fileName		= "";
		}

		private List<string> Pictures()
		{
			List<string>	pictures	= new List<string>();
			string			misc		= Path.Combine( _folder, "MISC" ) + Path.DirectorySeparatorChar;
			foreach( string file in Directory.GetFiles( _folder, "*", SearchOption.AllDirectories ) )
			{
				if( !file.StartsWith( misc ) || Array.IndexOf( new string[] { "AUTPRINT.MRK", "INTENT.XML", "CLOCK.TXT" }, Path.GetFileName( file ) ) < 0 )
					pictures.Add( file );
			}
			pictures.Sort( StringComparer.Ordinal );
			return pictures;
		}

		// A file of the card's own, in its MISC folder.
		private string MiscFile( string name )
		{
			return Path.Combine( _folder, "MISC", name );
		}

		private string Misc( string name )
		{
			return File.Exists( MiscFile( name ) ) ? File.ReadAllText( MiscFile( name ) ) : "";
		}

		private DateTime Clock()
		{
			string	clock	= _folder == null ? "" : Misc( "CLOCK.TXT" );
			return clock == "" ? DateTime.Now : DateTime.ParseExact( clock.Trim(), TimeFormat, CultureInfo.InvariantCulture );
		}

		private void Fail( int error )
		{
			LastError	= error;
			Send( UNLOAD_ERROR, null );
		}

		private static void Send( int messageId, string parm2 )
		{
			UiConnectionClass.Send( messageId, null, parm2 );
		}
	}
}
