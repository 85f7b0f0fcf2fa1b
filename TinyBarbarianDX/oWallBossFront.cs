/*
 * Shows one sprite built from the game's wallMain texture as a Quail2D game object.
 * Internal_Initialize stores the owning collection and layer, runs Initialize to build the sprite,
 * and sets Teleport so the first collision update has no step movement. Each update advances the
 * sprite and copies its bounds into BoundingBox. Internal_Draw sets Display.LocalLocation to
 * Location before drawing the sprite. Collisions passed to Internal_Collide have no effect, and
 * this struct's own Update never changes Location.
 */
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

            // Runs after main.Update, so BoundingBox reflects the sprite's state for this frame
            // rather than the previous one.
            main.SetBoundingBox(ref BoundingBox);
        }

        void Draw()
        {
            main.Draw();
        }

        // Game object plumbing (fields and IGameObject members), as every game object has it;
        // its collection does not collide with the tile map, so only object collisions are checked.
        private cGameObjectCollection<oWallBossFront> ParentCollection;
        public cLayer Layer;
        private int PrevObjectIndex;
        private Vector2 OldLocation;
        public Vector2 CollisionStepMovement;
        public bool Destroy;
        public bool Teleport;

        public Vector2 Location;
        public BoundingBox2D BoundingBox;
        public BoundingBox2D CollisionBox;

        #region IGameObject

        public int Internal_GetPrevObjectIndex() { return PrevObjectIndex; }
        public void Internal_SetPrevObjectIndex(int PrevObjectIndex) { this.PrevObjectIndex = PrevObjectIndex; }
        public bool Internal_GetDestroy() { return Destroy; }
        public bool Internal_GetTeleport() { return Teleport; }
        public void Internal_GetLocation(out Vector2 Location) { Location = this.Location; }
        public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox) { BoundingBox = this.BoundingBox; }
        public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox) { CollisionBox = this.CollisionBox; }
        public cGameObjectCollectionBase Internal_GetParentCollection() { return ParentCollection; }

        public void Internal_Initialize(cGameObjectCollection<oWallBossFront> ParentCollection, cLayer Layer)
        {
            this.ParentCollection = ParentCollection;
            this.Layer = Layer;
            // Starts at -1 until an index is stored through Internal_SetPrevObjectIndex.
            PrevObjectIndex = -1;
            // With Teleport set, the first Internal_UpdateWithCollisions treats the spawn position
            // as the starting point and computes zero step movement.
            Teleport = true;

            Initialize();

            // OldLocation starts equal to the spawn Location.
            OldLocation = Location;
        }

        public void Internal_Kill() { }
        public void Internal_PrepareForCollision() { Location = OldLocation; }
        public void Internal_DoCollisionStepMovement() { Location = Location + CollisionStepMovement; }

        public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
        {
            if (ParentCollection.CollideWithObjectTypes != null)
            {
                foreach (Type GameObjectType in ParentCollection.CollideWithObjectTypes)
                    Core.GameObjects.GameObjectCollections[GameObjectType].CollisionCheckOnLayer<oWallBossFront>(ref this, ObjectIndex, LayerIndex);
            }
        }

        public void Internal_Update() { Update(); }
        public void Internal_LateUpdate() { }

        public void Internal_UpdateWithCollisions()
        {
            OldLocation = Location;
            Update();
            // After a teleport, OldLocation jumps to the new Location, so no step movement sweeps
            // across the jump.
            if (Teleport == true)
            {
                Teleport = false;
                OldLocation = Location;
            }

            // Splits this frame's move into equal collision steps. For example, a move from (0,0)
            // to (12,6) with 3 steps gives (4,2) per step, and no move gives zero.
            CollisionStepMovement = ((Location != OldLocation) ? ((Location - OldLocation) / Core.NumberOfCollisionSteps) : Vector2.Zero);
        }

        public void Internal_Draw()
        {
            // Draw places the sprite relative to Display.LocalLocation, so that value must be set
            // first.
            Display.LocalLocation = Location;
            Draw();
        }

        /// <summary>
        /// Left empty, so contact with any listed type changes nothing on this object.
        /// </summary>
        public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
        {
        }

        #endregion
    }
}
