/*
 * Starts the game after wiring Core's volume getter and setter delegates to MasterVolume. Any
 * unhandled exception becomes a FatalError.txt dump plus an error dialog.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Microsoft.Xna.Framework;

using XNAToMonoGameSupport;
using Quail2D;
using MasterVolume = XNAToMonoGameSupport.MasterVolume;

namespace TinyBarbarianDX
{
    public static class Program
    {
        private static Game1 _Game;

        /// <summary>
        /// The main game object.
        /// </summary>
        public static Game1 Game
        {
            get { return _Game; }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // These are assigned before Game1 is constructed, so Core can read and write
                // volumes through MasterVolume from the start.
                Core.GetMasterSongVolume = new dGetMasterSongVolume(delegate() { return MasterVolume.MasterSongVolume; });
                Core.GetMasterSoundEffectVolume = new dGetMasterSoundEffectVolume(delegate() { return MasterVolume.MasterSoundEffectVolume; });

                Core.SetMasterSongVolume = new dSetMasterSongVolume(
                    delegate (float Value) { MasterVolume.MasterSongVolume = Value; });

                Core.SetMasterSoundEffectVolume = new dSetMasterSoundEffectVolume(
                    delegate (float Value) { MasterVolume.MasterSoundEffectVolume = Value; });

                // The using block disposes the game whether Run returns or throws.
                using (_Game = new Game1())
                {
                    _Game.Run();
                }
            }
            catch (Exception e)
            {
                // The relative file name puts the dump in the current working directory. The file
                // gets the full exception text with the stack trace, while the dialog shows only
                // the message.
                using (StreamWriter Writer = File.CreateText("FatalError.txt"))
                {
                    Writer.Write(e.ToString());
                }

                MessageBox.Show(e.Message, "Unhandled Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
