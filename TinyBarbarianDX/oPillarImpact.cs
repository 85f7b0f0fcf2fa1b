/*
 * This struct is an invisible game object that keeps itself pinned to its target point and only
 * takes part in collisions as something other objects test against. Internal_Initialize stores the
 * parent collection and layer, marks the object as teleporting and copies target into Location.
 * After that, Internal_UpdateWithCollisions puts Location back on target every frame, and because
 * Update always sets Teleport, the per-step collision movement comes out zero. Its own
 * Internal_Collide and Draw do nothing, and the code here never writes hurtful or id.
 */
using System;
using Microsoft.Xna.Framework;
using Quail2D;

namespace TinyBarbarianDX {
    #region StructDefinition
    // The invisible impact box of a smashed pillar (oSmashPillar makes it, sets its
    // CollisionBox and id, and destroys it again). oDropBlock and oSmashPillar collide
    // with it: a hurtful one breaks drop blocks and sets off the pillars next to it.
    public struct oPillarImpact : IGameObject<oPillarImpact> {
        /// <summary>
        /// Nothing in this struct reads or writes this flag or id, so their values come only from
        /// whatever sets the fields.
        /// </summary>
        public bool hurtful;
        public int id;
        public Vector2 target;

		// Extra cGameObject variables go here.
		private cGameObjectCollection<oPillarImpact> ParentCollection;
		public cLayer Layer;
		int PrevObjectIndex;
		Vector2 OldLocation;
		public Vector2 CollisionStepMovement;
		public bool Destroy;
		public bool Teleport;
		public Vector2 Location;
		public BoundingBox2D BoundingBox;
		public BoundingBox2D CollisionBox;
		#endregion END_STRUCT_DEFINITION

		#region GameObjectFunctions

		void Initialize()
		{
			Location = target;
		}

		void Update()
		{
			Teleport = true;
			Location = target;
		}

		void Draw()
		{
			/* Invisible */
		}
		#endregion END_GAME_OBJECT_FUNCTIONS

		#region IGameObjectFunctions
		public int Internal_GetPrevObjectIndex()
		{
			return PrevObjectIndex;
		}
		public void Internal_SetPrevObjectIndex(int PrevObjectIndex)
		{
			this.PrevObjectIndex = PrevObjectIndex;
		}
		public bool Internal_GetDestroy()
		{
			return Destroy;
		}
		public bool Internal_GetTeleport()
		{
			return Teleport;
		}
		public void Internal_GetLocation(out Vector2 Location)
		{
			Location = this.Location;
		}
		public void Internal_GetBoundingBox(out BoundingBox2D BoundingBox)
		{
			BoundingBox = this.BoundingBox;
		}
		public void Internal_GetCollisionBox(out BoundingBox2D CollisionBox)
		{
			CollisionBox = this.CollisionBox;
		}

		public cGameObjectCollectionBase Internal_GetParentCollection()
		{
			return ParentCollection;
		}

		public void Internal_Initialize(cGameObjectCollection<oPillarImpact> ParentCollection, cLayer Layer)
		{
			this.ParentCollection = ParentCollection;
			this.Layer = Layer;
			// A value of -1 ends the per-layer chain of objects; Live in PlayTests walks
			// PrevObjectIndex back until it drops below zero.
			PrevObjectIndex = -1;
			Teleport = true;

			Initialize();

			// This runs after Initialize, so the first rewind point is the target and not the zero
			// vector that Location held before.
			OldLocation = Location;
		}

		public void Internal_Kill()
		{

		}

		public void Internal_PrepareForCollision()
		{
			// The frame is rewound to its starting point so that the collision steps can add
			// CollisionStepMovement back up to the new location.
			Location = OldLocation;
		}

		public void Internal_DoCollisionStepMovement()
		{
			Location += CollisionStepMovement;
		}

		public void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex)
		{
			// Registered without tile-map collision and without object types (Game1.LoadContent.cs).
			if (ParentCollection.CollideWithObjectTypes != null)
			{
				foreach (var ObjectType in ParentCollection.CollideWithObjectTypes)
				{
					Core.GameObjects.GameObjectCollections[ObjectType].CollisionCheckOnLayer(ref this, ObjectIndex, LayerIndex);
				}
			}
		}

		public void Internal_Update()
		{
			Update();
		}

		public void Internal_LateUpdate()
		{
			/* No Late Update */
		}

		public void Internal_UpdateWithCollisions()
		{
			OldLocation = Location;
			Update();
			if (Teleport)
			{
				// The flag is cleared here, but the next Update sets it again, so every frame
				// counts as a teleport.
				Teleport = false;
				OldLocation = Location;
			}
			// For example, a move from (0,0) to (8,4) with 4 collision steps gives (2,1) per step.
			// A teleport makes OldLocation equal Location, so the step is zero.
			CollisionStepMovement = (Location != OldLocation ? (Location - OldLocation) / Core.NumberOfCollisionSteps : Vector2.Zero);
		}

		public void Internal_Draw()
		{
			Display.LocalLocation = Location;
			Draw();
		}

		public void Internal_Collide<U>(ref U GameObject, int ObjectIndex) where U : struct, IGameObject<U>
		{
			/* No collisions defined */
		}
		#endregion END_IGAMEOBJECT_FUNCTIONS
	}
}
