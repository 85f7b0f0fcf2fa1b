using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace XNAToMonoGameSupport
{
    // This class is used to readjust the player, enemy, and projectile GamePad index assigment
    // after controllers are disconnected. It assigns each GamePad an ID so the player, enemy,
    // and projectile know what gamePad they should be grabbing their input from. Since this 
    // remains the same even after a controller is disconnected, the remaining assigned IDs won't change
    internal class GamePadItem
    {
        /// <summary>
        /// Lookups go by this ID rather than the slot index.
        /// </summary>
        public UInt64 ID;              // The GamePad's ID
        /// <summary>
        /// GamePadState is a struct, so this holds a snapshot that must be reassigned each poll to
        /// see new input.
        /// </summary>
        public GamePadState State;     // The State of the GamePadItem
    }
}
