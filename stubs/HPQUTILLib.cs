// Stand-in for the interop of the COM component HPQUTILLib: the connection through which the
// unload engine's messages reach the program.
namespace HPQUTILLib
{
	public delegate void UiEventHandler( int messageId, string parm1, string parm2 );

	public interface UiConnection
	{
		event UiEventHandler UiEvent;
	}

	public class UiConnectionClass : UiConnection
	{
		// The engine sends each message to the connection created last.
		private static UiConnectionClass	_last;

		public event UiEventHandler	UiEvent;

		public UiConnectionClass()
		{
			_last	= this;
		}

		internal static void Send( int messageId, string parm1, string parm2 )
		{
			if( _last != null && _last.UiEvent != null )
				_last.UiEvent( messageId, parm1, parm2 );
		}
	}
}
