/*
 * Keeps five volume factors, each clamped to 0..1, and pushes their product to the two audio
 * outputs. Song volume goes to the MediaPlayer in this namespace and sound-effect volume goes to
 * SoundEffect.MasterVolume. Only the two master settings are saved to the engine settings when
 * they change.
 */
using System;
using Quail2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace XNAToMonoGameSupport {
	public class MasterVolume {
		private static float fMasterSongVolume = 1f;
		private static float fMasterSoundEffectVolume = 1f;
		private static float fCombinedVolume = 1f;
		private static float fSongVolume = 1f;
		private static float fSoundEffectVolume = 1f;

		#region volume related functions
		public static float MasterSongVolume {
			get { return fMasterSongVolume; }
			set
			{
				// Clamps to 0..1. For example, 1.3 becomes 1 and -0.2 becomes 0.
				float newvol = Math.Max( Math.Min( value, 1.0f ), 0.0f );
				// Writing the same value again returns early, which skips both the output update
				// and the settings save.
				if( fMasterSongVolume == newvol )
					return;
				fMasterSongVolume = newvol;
				UpdateSongVolume( );
				Core.SaveEngineSettings( );
			}
		}

		public static float MasterSoundEffectVolume {
			get { return fMasterSoundEffectVolume; }
			set {
				float newvol = Math.Max( Math.Min( value, 1.0f ), 0.0f );
				if( fMasterSoundEffectVolume == newvol )
					return;
				fMasterSoundEffectVolume = newvol;
				UpdateSoundEffectVolume( );
				Core.SaveEngineSettings( );
			}
		}

		/// <summary>
		/// This factor scales both songs and effects, and it is not saved.
		/// </summary>
		public static float CombinedVolume {
			get { return fCombinedVolume; }
			set {
				float newvol = Math.Max( Math.Min( value, 1.0f ), 0.0f );
				if( fCombinedVolume == newvol )
					return;
				fCombinedVolume = newvol;
				UpdateSongVolume( );
				UpdateSoundEffectVolume( );
			}
		}

		public static float SongVolume {
			get { return fSongVolume; }
			set {
				float newvol = Math.Max( Math.Min( value, 1.0f ), 0.0f );
				if( fSongVolume == newvol )
					return;
				fSongVolume = newvol;
				UpdateSongVolume( );
			}
		}

		public static float SoundEffectVolume {
			get { return fSoundEffectVolume; }
			set {
				float newvol = Math.Max( Math.Min( value, 1.0f ), 0.0f );
				if( fSoundEffectVolume == newvol )
					return;
				fSoundEffectVolume = newvol;
				UpdateSoundEffectVolume( );
			}
		}

		private static void UpdateSongVolume( ) {
			// The output is the product of the three song factors. For example, 0.5 × 1 × 0.8
			// gives 0.4.
			MediaPlayer.Volume = fMasterSongVolume * fCombinedVolume * fSongVolume;
		}

		private static void UpdateSoundEffectVolume( ) {
			SoundEffect.MasterVolume = fMasterSoundEffectVolume * fCombinedVolume * fSoundEffectVolume;
		}
		#endregion
	}
}
