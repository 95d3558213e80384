using MusicStudio.Interop.Classes;
using MusicStudio.Interop.Interfaces;
using Peru;
using System;
using System.Runtime.InteropServices;

namespace MusicStudio.Interop
{
    /// <summary>
    /// Wraps a native player handle kept in instance; every call below goes through
    /// musicstudio_shared.dll.
    /// </summary>
    public class Player : BaseObject
    {
        /// <summary>
        /// Holds the delegate given to native code so the garbage collector cannot collect it while
        /// native code may still call it.
        /// </summary>
        private PlayerCallbackHandler callback;
        private AudioSource audioSource;

        /// <summary>
        /// Creates player with a audio source uri
        /// </summary>
        /// <param name="uri"></param>
        public Player( Peru.Uri uri ) : base( IntPtr.Zero ) { instance = MUSICSTUDIO_CreatePlayerFromURI( uri.ToString() ); }
        /// <summary>
        /// Creates player with a audio source object
        /// </summary>
        /// <param name="audioSource"></param>
        public Player( AudioSource audioSource ) : base( IntPtr.Zero ) { this.audioSource = audioSource; instance = MUSICSTUDIO_CreatePlayerFromAudioSource( audioSource.Instance ); }

        /// <summary>
        /// Stops first so native code unregisters the callback before the handle is released; the
        /// audio source is disposed only after that.
        /// </summary>
        public override void Dispose()
        {
            // The cached State changes only when the callback runs and a Position listener is
            // attached, so it may lag behind native state; a registered callback also forces Stop.
            if ( State != PlayerState.STOPPED || callback != null )
                Stop();

            // The player owns an audio source passed to its constructor and disposes it; callers
            // must not use or dispose it afterwards.
            if( audioSource != null )
                audioSource.Dispose();
            audioSource = null;

            base.Dispose();
        }


        /// <summary>
        /// Delegate function for player callback function
        /// </summary>
        /// <param name="duration">Total duration of audio source. Gets supplied only on first call</param>
        /// <param name="position">Current position of playback</param>
        /// <param name="state">Current state o player. Can be PLAYING, PAUSED or STOPPED</param>
        /// <returns>Return false to stop the player</returns>
        public delegate bool PlayerCallbackHandler( double duration, double position, PlayerState state );


        /// <summary>
        /// Internal handler for player callback to pass foreward to event listeners
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="position"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool playerCallback( double duration, double position, PlayerState state )
        {
            // State is updated only when someone listens to Position; with no listener it stays at
            // its last value.
            if ( Position != null )
            {
                State = state;
                Position( duration, position, state );
            }
            // Always true, so the callback itself never asks native code to stop the player.
            return true;
        }


        /// <summary>
        /// Event can be fired in cycle defined in ini file
        /// </summary>
        public event PlayerCallbackHandler Position;


        /// <summary>
        /// Player status
        /// </summary>
        public enum PlayerState
        {
            PLAYING, PAUSED, STOPPED
        }


        /// <summary>
        /// Starts as STOPPED, matching a newly created native player that has not played yet.
        /// </summary>
        PlayerState state = PlayerState.STOPPED;
        

        /// <summary>
        /// Returns player's current state
        /// </summary>
        public PlayerState State { get { return state; } set { state = value; } }


        /// <summary>
        /// Starts playback
        /// </summary>
        public void Play()
        {
            // Does nothing when native creation returned a null handle.
            if ( this.instance != IntPtr.Zero)
            {
                // A new delegate each call replaces the previous one; the field keeps it alive for
                // as long as native code holds it.
                callback = new PlayerCallbackHandler( playerCallback );
                MUSICSTUDIO_Player_SetCallback( instance, callback );
                MUSICSTUDIO_Player_Play( instance );
            }
        }


        /// <summary>
        /// Pauses playback
        /// </summary>
        public void Pause()
        {
            // Pause and the other controls quietly do nothing on a null handle instead of
            // throwing.
            if ( instance != IntPtr.Zero )
            {
                MUSICSTUDIO_Player_Pause( instance );
            }
        }


        /// <summary>
        /// Stops playback
        /// </summary>
        public void Stop()
        {
            if ( instance != IntPtr.Zero )
            {
                // Unregistering after stopping means no callback arrives with a stale position
                // once Stop returns; Play registers again.
                MUSICSTUDIO_Player_Stop( instance );
                MUSICSTUDIO_Player_SetCallback( instance, null );
            }
        }


        /// <summary>
        /// Seeks to specified position
        /// </summary>
        /// <param name="fSeconds"></param>
        public void Seek( double fSeconds )
        {
            // fSeconds goes to native code unchecked; values outside the track length are for the
            // native side to handle.
            if ( instance != IntPtr.Zero )
            {
                MUSICSTUDIO_Player_Seek( instance, fSeconds );
            }
        }


        /// <summary>
        /// Seeks to specified position in percent
        /// </summary>
        /// <param name="fPercentage"></param>
        public void SeekToPercentage( double fPercentage )
        {
            // Percentage is forwarded unchecked, so its scale is defined by the native function.
            if ( instance != IntPtr.Zero )
            {
                MUSICSTUDIO_Player_SeekToPercentage( instance, fPercentage );
            }
        }


        /// <summary>
        /// Gets and sets player's volume. Range is 0.0 to 1.0
        /// </summary>
        public double Volume { get { return MUSICSTUDIO_Player_GetVolume( instance ); } set { MUSICSTUDIO_Player_SetVolume( instance, value ); } }


        /// <summary>
        /// Forces the player to process the given trackcommand. 
        /// </summary>
        /// <param name="trackCommand">ITrackCommand object to process</param>
        public int ProcessCommand( ITrackCommand trackCommand ) { return MUSICSTUDIO_Player_processCommand( instance, trackCommand.Instance ); }


        /// <summary>
        /// Creates player object from the given uri.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern IntPtr MUSICSTUDIO_CreatePlayerFromURI( [MarshalAs( UnmanagedType.LPWStr )] string uri );


        /// <summary>
        /// Creates player object from the given audio source.
        /// </summary>
        /// <param name="pAudioSource"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern IntPtr MUSICSTUDIO_CreatePlayerFromAudioSource( IntPtr pAudioSource );


        /// <summary>
        /// Starts playback
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_Play( IntPtr player );


        /// <summary>
        /// Pauses playback
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_Pause( IntPtr player );


        /// <summary>
        /// Stops playback
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_Stop( IntPtr player );


        /// <summary>
        /// Seeks to specified position
        /// </summary>
        /// <param name="player"></param>
        /// <param name="fSeconds"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_Seek( IntPtr player, double fSeconds );


        /// <summary>
        /// Seeks to specified position in percent
        /// </summary>
        /// <param name="player"></param>
        /// <param name="fPercentage"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_SeekToPercentage( IntPtr player, double fPercentage );


        /// <summary>
        /// Gets current player's volume
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern double MUSICSTUDIO_Player_GetVolume( IntPtr player );


        /// <summary>
        /// Sets player's volume. Range is 0.0 to 1.0
        /// </summary>
        /// <param name="player"></param>
        /// <param name="fVolume"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_SetVolume( IntPtr player, double fVolume );


        /// <summary>
        /// Registers callback to receive position updates
        /// </summary>
        /// <param name="player"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_SetCallback( IntPtr player, PlayerCallbackHandler callback );


        /// <summary>
        /// Forces the player to process the given ITrackCommand
        /// </summary>
        /// <param name="pPlayer"></param>
        /// <param name="pCommand"></param>
        /// <returns></returns>
        [DllImport( "musicstudio_shared.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall )]
        private static extern int MUSICSTUDIO_Player_processCommand( IntPtr pPlayer, IntPtr pCommand );
    }
}
