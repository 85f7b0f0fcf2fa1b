using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX
{
    // Every GameObject needs to be a structure and has to implement
    // Quail2D.IGameObject<T> where T is the object itself
    // BoundingBox is the bounding box around the sprite
    // CollisionBox is the collision box of the object

    public struct oWallBossFront : IGameObject<oWallBossFront>
    {
        // Basic Game Object Variables
        cSprite main;
        int scale;
        float time;


        void Initialize()
        {
            main = new cSprite();
            main.Init(Game1.instance.wallMain, 0, 0, 1);
            scale = Game1.instance.scale;
        }

        void Update()
        {
            time = Core.TimeElapsed;

            main.Update();

            main.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            main.Draw();
        }
    }
}
