/*
 * Plays MP3 songs through NAudio behind an XNA-like static MediaPlayer. A Song only carries a file
 * path. Play builds a chain of file reader, WaveChannel32 for volume, LoopingStream for repeat,
 * and a WaveOut device bound to the game window. Stopping is asynchronous: Stop only asks the
 * device to stop, and OnPlaybackStopped later disposes the chain, updates the state, raises
 * MediaStateChanged and starts any song that Play deferred while the stop was pending. One
 * reentrant monitor guards the shared state, so nested calls such as Play calling Stop do not
 * block.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using NAudio.Wave;
using Quail2D;
using TinyBarbarianDX;

namespace XNAToMonoGameSupport {
	public class Song {
		private string _FileName;

		public string FileName {
			get {
				return _FileName;
			}
		}

		public Song( string FileName ) {
			_FileName = FileName;
		}
	}

	/// <summary>
	/// Wraps a wave stream so that reading past the end can restart from the beginning while
	/// IsLooping is set.
	/// </summary>
	public class LoopingStream: WaveStream {
		private WaveStream SourceStream;

		public bool IsLooping;

		/// <summary>
		/// Volume only takes effect when the source is a WaveChannel32. Otherwise the getter
		/// reports 1 and the setter does nothing.
		/// </summary>
		public float Volume {
			get {
				if( SourceStream is WaveChannel32 ) // :)
					return (SourceStream as WaveChannel32).Volume;
				return 1f;
			}
			set {
				if( SourceStream is WaveChannel32 ) // :)
					(SourceStream as WaveChannel32).Volume = value;
			}
		}

		public override WaveFormat WaveFormat {
			get {
				return SourceStream.WaveFormat;
			}
		}

		public override long Length {
			get {
				return SourceStream.Length;
			}
		}

		public override long Position {
			get {
				return SourceStream.Position;
			}
			set {
				SourceStream.Position = value;
			}
		}

		public LoopingStream( WaveStream SourceStream ) {
			this.SourceStream = SourceStream;
		}

		/// <summary>
		/// Reads at most what is left before Length. When looping, it fills the rest of the buffer
		/// from position 0. For example, with Length 1000, Position 900 and Count 200, it reads 100
		/// bytes, rewinds, reads 100 more and returns 200. Without looping it returns 100, and at
		/// the end it returns 0, which ends playback.
		/// </summary>
		public override int Read( byte[] Buffer, int Offset, int Count ) {
			int Remaining = Math.Max( (int)Math.Min( (long)Count, Length - Position ), 0 );
			int Size = (Remaining > 0) ? SourceStream.Read( Buffer, Offset, Remaining ) : 0;
			if( Size < Count ) {
				if( !IsLooping )
					return Size;
				Position = 0;
				SourceStream.Read( Buffer, Offset + Size, Count - Size );
			}
			return Count;
		}

		/// <summary>
		/// Disposes the wrapped stream, and through it the rest of the reader chain.
		/// </summary>
		protected override void Dispose( bool Disposing ) {
			if( Disposing && (SourceStream != null) ) {
				SourceStream.Dispose( );
				SourceStream = null;
			}
			base.Dispose( Disposing );
		}
	}

	public static class MediaPlayer {
		#region monitor locks
		/// <summary>
		/// Monitor locks are reentrant, so Play can call Stop and OnPlaybackStopped can call Play
		/// while already holding this lock.
		/// </summary>
		private static object Lock = new object( );
		#endregion

		#region media player state events
		public static event EventHandler<EventArgs> MediaStateChanged;
		#endregion

		#region media player state final data
		public static bool GameHasControl {
			get {
				return true;
			}
		}
		#endregion

		#region media player state volatile data
		private static bool _IsMuted = false;
		private static bool _IsRepeating = false;
		private static MediaState _State = MediaState.Stopped;
		private static float _Volume = 1f;

		public static MediaState State {
			get {
				bool Locked = false;
				try {
					System.Threading.Monitor.Enter( Lock, ref Locked );
					return _State;
				}
				finally {
					if( Locked ) System.Threading.Monitor.Exit( Lock );
				}
			}
		}

		public static bool IsMuted {
			get {
				return _IsMuted;
			}
			set {
				if( value == _IsMuted )
					return;
				_IsMuted = value;
			}
		}

		public static bool IsRepeating {
			get {
				bool Locked = false;
				try {
					System.Threading.Monitor.Enter( Lock, ref Locked );
					return _IsRepeating;
				}
				finally {
					if( Locked ) System.Threading.Monitor.Exit( Lock );
				}
			}
			set {
				bool Locked = false;
				try {
					System.Threading.Monitor.Enter( Lock, ref Locked );
					try {
						if( value == _IsRepeating )
							return;
						_IsRepeating = value;
						// Repeat changes also apply to a song that is already playing.
						if( SongStream != null )
							SongStream.IsLooping = IsRepeating;
					}
					catch { }
				}
				finally {
					if( Locked ) System.Threading.Monitor.Exit( Lock );
				}
			}
		}

		public static float Volume {
			get {
				bool Locked = false;
				try {
					System.Threading.Monitor.Enter( Lock, ref Locked );
					return _Volume;
				}
				finally {
					if( Locked ) System.Threading.Monitor.Exit( Lock );
				}
			}
			set {
				bool Locked = false;
				try {
					System.Threading.Monitor.Enter( Lock, ref Locked );
					try {
						float NewValue = MathHelper.Clamp( value, 0f, 1f );
						if( NewValue == _Volume )
							return;
						_Volume = NewValue;
						// Reading Volume here re-enters the lock that is already held and picks up
						// the clamped value just stored.
						if( SongStream != null )
							SongStream.Volume = Volume;
					}
					catch { }
				}
				finally {
					if( Locked ) System.Threading.Monitor.Exit( Lock );
				}
			}
		}
		#endregion

		#region internal members
		private static IWavePlayer WaveOutDevice;
		/// <summary>
		/// This field is null whenever nothing is loaded. Cleanup resets it together with the
		/// device.
		/// </summary>
		private static LoopingStream SongStream;
		/// <summary>
		/// This holds a song requested while a stop was still pending. OnPlaybackStopped starts it
		/// once the old device is gone.
		/// </summary>
		private static Song DeferredSongToPlay;
		/// <summary>
		/// Set from the stop request until the stopped callback, so a second Stop does nothing and
		/// Play waits.
		/// </summary>
		private static bool Stopping;
		#endregion

		#region functions
		private static void Cleanup( ) {
			if( SongStream != null ) {
				SongStream.Dispose( );
				SongStream = null;
			}
			if( WaveOutDevice != null ) {
				WaveOutDevice.Dispose( );
				WaveOutDevice = null;
			}
		}

		/// <summary>
		/// Runs after the device has stopped, whether the song ended or Stop was called. Play
		/// clears DeferredSongToPlay on entry, so the call below plays the deferred song only once.
		/// </summary>
		private static void OnPlaybackStopped( object Sender, StoppedEventArgs Args ) {
			bool Locked = false;
			try {
				System.Threading.Monitor.Enter( Lock, ref Locked );
				if( (WaveOutDevice != null) && (WaveOutDevice.PlaybackState != PlaybackState.Stopped) )
					WaveOutDevice.Stop( );
				_State = MediaState.Stopped;
				Stopping = false;
				Cleanup( );
				if( MediaStateChanged != null )
					MediaStateChanged( null, EventArgs.Empty );
				if( DeferredSongToPlay != null )
					Play( DeferredSongToPlay );
			}
			finally {
				if( Locked ) System.Threading.Monitor.Exit( Lock );
			}
		}

		public static void Play( Song SongToPlay ) {
			// A newer Play call always replaces any earlier deferred song. A null song only
			// cancels that earlier request.
			DeferredSongToPlay = null;
			if( SongToPlay == null )
				return;
			bool Locked = false;
			try {
				System.Threading.Monitor.Enter( Lock, ref Locked );
				// If something is playing, Stop only starts an asynchronous stop. The song is then
				// deferred until OnPlaybackStopped has torn down the old chain.
				Stop( );
				if( Stopping ) {
					DeferredSongToPlay = SongToPlay;
					return;
				}
				try {
					WaveOutDevice = new WaveOut( Program.Game.Window.Handle );
					Mp3FileReader SongFile = new Mp3FileReader( SongToPlay.FileName );
					WaveChannel32 Wave = new WaveChannel32( SongFile );
					SongStream = new LoopingStream( Wave );
					// Volume and repeat are copied onto the new stream before Init, so playback
					// starts with the current settings.
					SongStream.Volume = Volume;
					SongStream.IsLooping = IsRepeating;
					WaveOutDevice.Init( SongStream );
					WaveOutDevice.PlaybackStopped += OnPlaybackStopped;
					WaveOutDevice.Play( );
					_State = MediaState.Playing;
				}
				catch {
					// If any step fails, for example an unreadable file, the partly built objects
					// are released and the state stays as it was.
					Cleanup( );
				}
			}
			finally {
				if( Locked ) System.Threading.Monitor.Exit( Lock );
			}
		}

		public static void Stop( ) {
			bool Locked = false;
			try {
				System.Threading.Monitor.Enter( Lock, ref Locked );
				try {
					if( (_State == MediaState.Stopped) || Stopping )
						return;
					// Nothing is released here. _State turns Stopped only when the device's
					// stopped event arrives.
					Stopping = true;
					if( WaveOutDevice != null )
						WaveOutDevice.Stop( );
				}
				catch { }
			}
			finally {
				if( Locked ) System.Threading.Monitor.Exit( Lock );
			}
		}

		/// <summary>
		/// Pausing keeps the device and stream alive. Resume continues from the same position.
		/// </summary>
		public static void Pause( ) {
			bool Locked = false;
			try {
				System.Threading.Monitor.Enter( Lock, ref Locked );
				try {
					if( _State != MediaState.Playing )
						return;
					_State = MediaState.Paused;
					if( WaveOutDevice != null )
						WaveOutDevice.Pause( );
				}
				catch { }
			}
			finally {
				if( Locked ) System.Threading.Monitor.Exit( Lock );
			}
		}

		/// <summary>
		/// Only a paused player resumes. A Stopped state needs Play.
		/// </summary>
		public static void Resume( ) {
			bool Locked = false;
			try {
				System.Threading.Monitor.Enter( Lock, ref Locked );
				try {
					if( _State != MediaState.Paused )
						return;
					_State = MediaState.Playing;
					if( WaveOutDevice != null )
						WaveOutDevice.Play( );
				}
				catch { }
			}
			finally {
				if( Locked ) System.Threading.Monitor.Exit( Lock );
			}
		}
		#endregion
	}
}
