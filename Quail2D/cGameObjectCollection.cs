using Microsoft.Xna.Framework;

namespace Quail2D
{
   /// <summary>
   /// All derived game objects must have an inheritance to this base class.
   /// </summary>
   public abstract class cGameObjectCollectionBase
   {
      /// <summary>
      /// Returns on option that states whether the draw function should call the objects it has in this collection before or after drawing tiles for a given layer.
      /// </summary>
      public abstract bool IsDrawnBeforeTiles();
      /// <summary>
      /// Removes all instances of game objects of a particular layer from the given game object collection. Useful for removing game objects from a level that's being unloaded.
      /// </summary>
      /// <param name="Layer">The layer that will have all of its game objects removed from this collection.</param>
      public abstract void RemoveAllOnLayer(cLayer Layer);
      /// <summary>
      /// Goes through all the game objects, checking to see if they have requested to be destroyed.
      /// </summary>
      public abstract void ProcessRemovalRequests();
      /// <summary>
      /// Updates all game objects.
      /// </summary>
      public abstract void Update();
      /// <summary>
      /// The update function at a later point in time where play can still be affected. This is an oportune time to finish or cancel any movement that would cause a bad collision state with the map tiles.
      /// </summary>
      public abstract void LateUpdate();
      /// <summary>
      /// Inherited draw call; will be called by cGameOjbects
      /// </summary>
      /// <param name="Layer">Will be given the layer in which one or more game objects with that layer will be drawn on.</param>
      /// <param name="Bounds">Bounds of the camera, for object culling.</param>
      public abstract void Draw(cLayer Layer, ref Rect2D Bounds);
      /// <summary>
      /// Cues every game object to prepare for any movement detection with possible collisions.
      /// </summary>
      public abstract void PrepareForCollisions();
      /// <summary>
      /// Cues every game object to prepare the collision movement step calculation.
      /// </summary>
      public abstract void DoCollisionMovement();
      /// <summary>
      /// Wraps how the collection checks for collisions with its own instances, as well as if there are any game object types it wants to check against.
      /// </summary>
      public abstract void CheckForCollisions();
      /// <summary>
      /// This function does collision check of the game object given, to every other game object instance of its individual structure.
      /// </summary>
      /// <typeparam name="U">The type whose layer is being checked for collisions.</typeparam>
      /// <param name="GameObject">The game object that is having collision checks against the others in its individual collection. It will generally have a type identical that of the target collection.</param>
      /// <param name="ObjectIndex">Is the index that the GameObject is stored in. Used to determine wheter the game object is trying to check against itself.</param>
      /// <param name="LayerIndex">The index in which the game object has been listed in its respective collection.</param>
      public abstract void CollisionCheckOnLayer<U>(ref U GameObject, int ObjectIndex, int LayerIndex)
         where U : struct, IGameObject<U>;
   };
   /// <summary>
   /// This is the template that will be used to store objects in a specific order, or array. It is up to you to fill in where and when game objects are generated, as well as where they go. In the factory constructor function of the game object, you must supply the cGameObjectCollection address at which the game object will reside. Set the initial capacity and the number of layers you wish your game object struct type to have.
   /// </summary>
   /// <typeparam name="T">The structure by which this whole collection of bullets will use. Ideally this type should be a struct and have the IGameObjects interface.</typeparam>
   public class cGameObjectCollection<T> : cGameObjectCollectionBase
      where T : struct, IGameObject<T>
   {
      // T is a struct that provides common members for making array searchs a bit on the slicker side. 
      // You will derrive your own game object types from IGameObject<T>

      /// <summary>
      /// An array where the game objects of a shared type are stored.
      /// </summary>
      protected T[] fGameObjectsList;
      /// <summary>
      /// Returns a read-only list of all the objects in the collection.
      /// </summary>
      public T[] GameObjectsList { get { return fGameObjectsList; } }
      /// <summary>
      /// An array is parrallel with the layers in the cLayerArray class. Each index for the layer should correspond the first object that has that particular layer. It is important to note that the first object with a particular layer is also the front or top-most object when doing draw calls. Default index values will be -1, to indicate no in-use objects with a particular layer at all.
      /// </summary>
      protected System.Collections.Generic.KeyValuePair<cLayer, int>[] fLastObjectOnLayer;
      /// <summary>
      /// Returns a read-only variable of the LastObjectOnLayer array.
      /// </summary>
      public System.Collections.Generic.KeyValuePair<cLayer, int>[] LastObjectOnLayer { get { return fLastObjectOnLayer; } }
      /// <summary>
      /// Specifies the first object index location that's empty and could be used in the next insert call. Returns -1 if there are no open indicies remaining.
      /// </summary>
      protected int fEmptyObjectIndex;
      /// <summary>
      /// Returns a read-only variable of the EmptyObjectIndex variable.
      /// </summary>
      public int EmptyObjectIndex { get { return fEmptyObjectIndex; } }
      /// <summary>
      /// Determins the number of game objects that are alive at a given moment in the array.
      /// </summary>
      protected int fNumberOfObjects;
      /// <summary>
      /// Returns a read-only variable of the NumberOfObjects variable.
      /// </summary>
      public int NumberOfObjects { get { return fNumberOfObjects; } }
      /// <summary>
      /// Allows the user to set whether a collection of game objects will be checked against the collision tile map for possible wall collisions.
      /// </summary>
      protected bool fCollideWithTileMap;
      /// <summary>
      /// Returns a read-only variable of the CollideWithTileMap variable.
      /// </summary>
      public bool CollideWithTileMap { get { return fCollideWithTileMap; } }
      /// <summary>
      /// An array of types that game objects of this collection will collide against should the contents be set.
      /// </summary>
      protected System.Collections.Generic.List<System.Type> fCollideWithObjectTypes;
      /// <summary>
      /// Returns a read-only variable of the CollideWithObjectTypes variable.
      /// </summary>
      public System.Collections.Generic.List<System.Type> CollideWithObjectTypes { get { return fCollideWithObjectTypes; } }
      /// <summary>
      /// An index that signals what game object (of this collection specifically) is being updated at a given moment. This is useful for determining if a game object can safely delete itself during collisions.
      /// </summary>
      protected int fUpdateIndex;
      /// <summary>
      /// Returns a read-only variable of the UpdateIndex variable.
      /// </summary>
      public int UpdateIndex { get { return fUpdateIndex; } }
      /// <summary>
      /// Whether this collection is drawn before the tiles of a layer rather than after them.
      /// </summary>
      protected bool fIsDrawnBeforeTiles;

      /// <summary>
      /// Allocates storage for all pseudo-linked lists. Initializes the pseudo-linked lists. Initializes to the class.
      /// </summary>
      /// <param name="ObjectCapacity">Object capacity; counts the total objects that can be in this collection. When this capacity is reached, no more objects can be placed in this collection until one or more elements are freed.</param>
      /// <param name="LayerCapacity">Total number of layers supported by this collection.</param>
      public cGameObjectCollection(int ObjectCapacity, int LayerCapacity, bool CollideWithTileMap, System.Collections.Generic.List<System.Type> CollideWithObjectTypes)
      {
         //check for errors; 0 as an object cap is okay. This is a special collection that should not perform 
         //   collision checks with the tile map or other entities, and should not be updated
         if (ObjectCapacity == 0)
         {
            this.fGameObjectsList = new T[0];
            this.fLastObjectOnLayer = new System.Collections.Generic.KeyValuePair<cLayer, int>[0];
            this.fEmptyObjectIndex = -1;
            // This return ends only this constructor, so the overload taking IsDrawnBeforeTiles
            // still sets its flag. With empty arrays, every walk over layers does nothing and Add
            // always returns -1.
            return;
         }
         //allocate all necessary memory.
         this.fGameObjectsList = new T[ObjectCapacity];
         // LayerCapacity caps how many different layers can hold objects at once. Once every slot
         // is taken, Add returns -1 for a new layer.
         this.fLastObjectOnLayer = new System.Collections.Generic.KeyValuePair<cLayer, int>[LayerCapacity];

         //initialize known index starts.
         //for each object,set to the next index, which is each item listed after it.
         for (int i = 0; i < ObjectCapacity - 1; i++)
         {
            // Every slot starts on the free list, chained 0, 1, and so on up to ObjectCapacity -
            // 1, then -1. The same link field later chains the objects of each layer. Calls go to
            // the array element itself, so the struct stored in the array changes rather than a
            // copy.
            this.GameObjectsList[i].Internal_SetPrevObjectIndex(i + 1);
         }
         // -1 ends the chain. With a capacity of 1, the loop above does nothing and this is the
         // only link set.
         this.GameObjectsList[ObjectCapacity - 1].Internal_SetPrevObjectIndex(-1);

         //for each last object layer found,set to non-use indexes.
         for (int index = 0; index < LayerCapacity; index++)
         {
            // A null key marks a free layer slot, and -1 an empty chain.
            this.LastObjectOnLayer[index] = new System.Collections.Generic.KeyValuePair<cLayer, int>(null, -1);
         }
         this.fCollideWithTileMap = CollideWithTileMap;
         // The list is stored as given, not copied. Null, not an empty list, is what lets the
         // collection skip collision work.
         this.fCollideWithObjectTypes = CollideWithObjectTypes;
      }
      /// <summary>
      /// Allocates storage for all pseudo-linked lists. Initializes the pseudo-linked lists. Initializes to the class.
      /// </summary>
      /// <param name="ObjectCapacity">Object capacity; counts the total objects that can be in this collection. When this capacity is reached, no more objects can be placed in this collection until one or more elements are freed.</param>
      /// <param name="LayerCapacity">Total number of layers supported by this collection.</param>
      public cGameObjectCollection(int ObjectCapacity, int LayerCapacity, bool CollideWithTileMap, System.Collections.Generic.List<System.Type> CollideWithObjectTypes, bool IsDrawnBeforeTiles)
         : this(ObjectCapacity, LayerCapacity, CollideWithTileMap, CollideWithObjectTypes)
      {
         this.fIsDrawnBeforeTiles = IsDrawnBeforeTiles;
      }

      //////////////////////////////////////////////////////////////////
      //Member Functions to Add, Remove, and edit layers and objects. //
      //////////////////////////////////////////////////////////////////
      /// <summary>
      /// Determines the layer index of the provided layer. This index is the index that will be used in the LastObjectOnLayer array of cGameObjects. If the layer is already listed, that index will be returned. If the layer is not yet registered, it will locate an open index for the layer and return that. If either no index is empty or if the layer can not be registered for any other reason, then -1 is returned.
      /// </summary>
      /// <param name="Layer">The layer that should be located.</param>
      /// <returns>Either a valid index or -1 on failure.</returns>
      protected int RegisterLayer(cLayer Layer)
      {
         int EmptyIndex = -1;
         //first check if the layer exists already.
         for (int LayerIndex = 0; LayerIndex < this.LastObjectOnLayer.Length; LayerIndex++)
         {
            if (this.LastObjectOnLayer[LayerIndex].Key == Layer)
               return LayerIndex;
            // This keeps overwriting, so the highest free slot is the one claimed.
            if (this.LastObjectOnLayer[LayerIndex].Key == null)
               EmptyIndex = LayerIndex;
         }

         //otherwise,insert into the given layer array.
         if (EmptyIndex != -1)
         {
            // The new layer starts with no objects, and Add links the first one in.
            this.LastObjectOnLayer[EmptyIndex] = new System.Collections.Generic.KeyValuePair<cLayer, int>(Layer, -1);
         }
         return EmptyIndex;
      }
      /// <summary>
      /// Determines the layer index of the provided layer. This index is the index that will be used in the LastObjectOnLayer array of cGameObjects. If the layer is already listed, that index will be returned. -1 is returned if the layer is not registered.
      /// </summary>
      /// <param name="Layer">The layer that should be located.</param>
      /// <returns>Either a valid index or -1 on failure.</returns>
      protected int GetLayerIndex(cLayer Layer)
      {
         //first check if the layer exists already.
         for (int LayerIndex = 0; LayerIndex < this.LastObjectOnLayer.Length; LayerIndex++)
         {
            if (this.LastObjectOnLayer[LayerIndex].Key == Layer)
               return LayerIndex;
         }
         return -1;
      }
      /// <summary>
      /// Adds a new game object to the collection.
      /// </summary>
      /// <param name="NewGameObject">The new game object being added to the collection.</param>
      /// <param name="Layer">The layer associated with this game object; all game objects are inserted into unique layers.</param>
      /// <returns>The index in which the new game object has been inserted into. If less than 0, your collection is at capacity and has no open indexes for object insertion.</returns>
      public int Add(ref T NewGameObject, cLayer Layer)
      {
         //check for errors first.
         if (this.EmptyObjectIndex == -1) //cannot insert, no space.
            return -1;

         //determine if the layer already exists, or insert it if not.
         int LayerInsertionIndex = this.RegisterLayer(Layer);
         if (LayerInsertionIndex == -1) //if the layer could not be registered, that means there's a conflict.
            return -1;


         NewGameObject.Internal_Initialize(this, Layer);
         // The free list's next link is read now, because storing the new object below overwrites
         // this slot, link included.
         int NewEmptyIndex = this.GameObjectsList[this.EmptyObjectIndex].Internal_GetPrevObjectIndex();

         // The new object goes to the head of its layer chain, so walks reach the newest object
         // first. For example, adding into slot 6 on a layer chained 4, 1 gives 6, 4, 1.
         int NewObjectIndex = this.EmptyObjectIndex;
         // The link is set on NewGameObject before it is copied into the slot. Setting it
         // afterwards would change only the caller's variable, not the stored struct.
         NewGameObject.Internal_SetPrevObjectIndex(this.LastObjectOnLayer[LayerInsertionIndex].Value);
         this.GameObjectsList[NewObjectIndex] = NewGameObject;
         //update the layer index, this is the new first item in this layer.
         this.LastObjectOnLayer[LayerInsertionIndex] = new System.Collections.Generic.KeyValuePair<cLayer, int>(Layer, NewObjectIndex);

         //finally update the empty index for the next new insert job.
         this.fEmptyObjectIndex = NewEmptyIndex;
         this.fNumberOfObjects++;
         return NewObjectIndex;
      }
      /// <summary>
      /// Removes an object from the collection; actually this function just files away the unneeded object for future insert calls. This function is also guarenteed not to return anything if the object has already been deleted.
      /// </summary>
      /// <param name="LayerIndex">The index of the layer in which the game object is being removed from.</param>
      /// <param name="Index">The game's object index. This is returned upon entering it in the cGameObjectCollection.Add function.</param>
      /// <param name="NextIndex">The next game object in the list, in other words, the game object that comes before the one being removed.</param>
      /// <returns>The location of the Next Index variable, so the user can perform object update calls. This will actually store the previous object index instead; FOR REMOVAL CALLS, THEREFORE, THIS SHOULD BE CALLED BACKWARDS, from the last index to the first.</returns>
      protected int Remove(int LayerIndex, int Index, int NextIndex)
      {
         //call the destruction function on the target game object.
         this.GameObjectsList[Index].Internal_Kill();
         //update the location of the function if needed.
         int PrevIndex = this.GameObjectsList[Index].Internal_GetPrevObjectIndex();
         // NextIndex is the object whose link points at Index, or -1 when Index heads the chain.
         // Either way, Index is unlinked by pointing past it. For example, in chain 6, 4, 1,
         // removing 4 with NextIndex 6 leaves 6, 1.
         if (NextIndex != -1)
            this.GameObjectsList[NextIndex].Internal_SetPrevObjectIndex(PrevIndex);
         else
            this.LastObjectOnLayer[LayerIndex] = new System.Collections.Generic.KeyValuePair<cLayer, int>((PrevIndex != -1) ? this.LastObjectOnLayer[LayerIndex].Key : null, PrevIndex);
         //insert into the empty object list; the empty index shall now be this one.
         this.GameObjectsList[Index].Internal_SetPrevObjectIndex(this.EmptyObjectIndex);
         // The freed slot goes to the head of the free list, so the next Add reuses it first.
         this.fEmptyObjectIndex = Index;
         this.fNumberOfObjects--;
         // This returns the object after the removed one. NextIndex is still its predecessor, so
         // callers keep their PrevIndex unchanged after a removal.
         return PrevIndex;
      }

      //////////////////////////////     
      //Inherited member functions.  //
      //////////////////////////////
      public override bool IsDrawnBeforeTiles()
      {
         return this.fIsDrawnBeforeTiles;
      }
      public override void RemoveAllOnLayer(cLayer Layer)
      {
         //first check if the layer even exists.
         int LayerArrayIndex = this.GetLayerIndex(Layer);

         //the layer is owned by another collection or doesn't exist in this one, it can't remove anything.
         if (LayerArrayIndex == -1)
            return;

         //back iterate through the list, removing each object in order indicated by the linked list.
         int PrevIndex = -1;
         // PrevIndex stays -1, so each Remove takes the current head and returns the next head.
         // Chain 5, 2, 7 is removed as 5, then 2, then 7, and after that the layer slot is free.
         int GameObjectIndex = this.LastObjectOnLayer[LayerArrayIndex].Value;
         while (GameObjectIndex >= 0)
         {
            GameObjectIndex = this.Remove(LayerArrayIndex, GameObjectIndex, PrevIndex);
         }
      }
      public override void ProcessRemovalRequests()
      {
         //go through all the layers.
         int PrevIndex;
         int LayerCount = this.LastObjectOnLayer.Length;
         int GameObjectIndex;
         for (int LayerArrayIndex = 0; LayerArrayIndex < LayerCount; LayerArrayIndex++)
         {
            //back iterate through the list, removing each object in order indicated by the linked list.
            PrevIndex = -1;
            // Free layer slots hold -1, so their walk does not run.
            GameObjectIndex = this.LastObjectOnLayer[LayerArrayIndex].Value;
            while (GameObjectIndex >= 0)
            {
               //if the object has been requested to be destroyed, do it now.
               if (this.GameObjectsList[GameObjectIndex].Internal_GetDestroy() == true)
                  GameObjectIndex = this.Remove(LayerArrayIndex, GameObjectIndex, PrevIndex);
               //else, move to the next index.
               else
               {
                  // PrevIndex moves only past kept objects, since after a removal the same
                  // predecessor now links to the next object.
                  PrevIndex = GameObjectIndex;
                  GameObjectIndex = this.GameObjectsList[GameObjectIndex].Internal_GetPrevObjectIndex();
               }
            }
         }
      }
      /// <summary>
      /// A collection updates with collisions if it hits the tile map, has a target list (even an
      /// empty one), or is listed in Core.GameObjects.CollisionTargetTypes. PrepareForCollisions,
      /// DoCollisionMovement and CheckForCollisions use the same test and do nothing otherwise, so
      /// these tests must stay alike.
      /// </summary>
      public override void Update()
      {
         //attempt to call the basic Update function when nothing is to be checked for collisions.
         if (this.CollideWithTileMap == false
            && this.CollideWithObjectTypes == null
            && Core.GameObjects.CollisionTargetTypes.ContainsKey(typeof(T)) == false)
         {
            //Loop through all layers and call the Update function for all assigned objects.
            for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
            {
               this.fUpdateIndex = this.LastObjectOnLayer[LayerArrayIndex].Value;
               while (this.fUpdateIndex >= 0)
               {
                  this.GameObjectsList[this.fUpdateIndex].Internal_Update();
                  // The link is read after the update, so an object added at the head of this
                  // layer during the walk is not visited in this pass.
                  this.fUpdateIndex = this.GameObjectsList[this.fUpdateIndex].Internal_GetPrevObjectIndex();
               }
            }
         }
         //else, do a collision-orientated Update call.
         else
         {
            //Loop through all layers and call the Update function for all assigned objects.
            for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
            {
               this.fUpdateIndex = this.LastObjectOnLayer[LayerArrayIndex].Value;
               while (this.fUpdateIndex >= 0)
               {
                  this.GameObjectsList[this.fUpdateIndex].Internal_UpdateWithCollisions();
                  this.fUpdateIndex = this.GameObjectsList[this.fUpdateIndex].Internal_GetPrevObjectIndex();
               }
            }
         }
         return;
      }
      public override void LateUpdate()
      {
         //Loop through all layers and call the Late Update function for all assigned objects.
         for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
         {
            //back iterate through the list, updating all assigned game objects.
            this.fUpdateIndex = this.LastObjectOnLayer[LayerArrayIndex].Value;
            while (this.fUpdateIndex >= 0)
            {
               this.GameObjectsList[this.fUpdateIndex].Internal_LateUpdate();
               this.fUpdateIndex = this.GameObjectsList[this.fUpdateIndex].Internal_GetPrevObjectIndex();
            }
         }
         return;
      }
      public override void Draw(cLayer Layer, ref Rect2D Bounds)
      {
         //find the index of the layer in the layer array.
         Vector2 Location;
         BoundingBox2D BoundingBox;
         for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
         {
            // Only the first slot with this key is drawn, then the method returns. Objects are
            // drawn in chain order, newest first.
            if (this.LastObjectOnLayer[LayerArrayIndex].Key == Layer)
            {
               //back iterate through the list, drawing all assigned game objects.
               for (int GameObjectIndex = this.LastObjectOnLayer[LayerArrayIndex].Value; GameObjectIndex >= 0; GameObjectIndex = this.GameObjectsList[GameObjectIndex].Internal_GetPrevObjectIndex())
               {
                  this.GameObjectsList[GameObjectIndex].Internal_GetLocation(out Location);
                  //update the bounding box accordingly with updated location.
                  this.GameObjectsList[GameObjectIndex].Internal_GetBoundingBox(out BoundingBox);
                  BoundingBox.Add(ref Location);
                  // Objects whose box, placed at their location, misses Bounds are not drawn.
                  if (BoundingBox.WithinBounds(ref Bounds))
                     this.GameObjectsList[GameObjectIndex].Internal_Draw();
               }
               return;
            }
         }
      }
      public override void PrepareForCollisions()
      {
         if (this.CollideWithTileMap == false
            && this.CollideWithObjectTypes == null
            && Core.GameObjects.CollisionTargetTypes.ContainsKey(typeof(T)) == false)
         {
            return;
         }
         //Loop through all layers and call the collision preparation function for all assigned objects.
         for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
         {
            for (int GameObjectIndex = this.LastObjectOnLayer[LayerArrayIndex].Value; GameObjectIndex >= 0; GameObjectIndex = this.GameObjectsList[GameObjectIndex].Internal_GetPrevObjectIndex())
            {
               this.GameObjectsList[GameObjectIndex].Internal_PrepareForCollision();
            }
         }
         return;
      }
      public override void DoCollisionMovement()
      {
         if (this.CollideWithTileMap == false
            && this.CollideWithObjectTypes == null
            && Core.GameObjects.CollisionTargetTypes.ContainsKey(typeof(T)) == false)
         {
            return;
         }
         //Loop through all layers and call the collision unit movement function for all assigned objects.
         for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
         {
            for (int GameObjectIndex = this.LastObjectOnLayer[LayerArrayIndex].Value; GameObjectIndex >= 0; GameObjectIndex = this.GameObjectsList[GameObjectIndex].Internal_GetPrevObjectIndex())
            {
               this.GameObjectsList[GameObjectIndex].Internal_DoCollisionStepMovement();
            }
         }
         return;
      }
      public override void CheckForCollisions()
      {
         //skip the collision checks when nothing is to be checked for collisions.
         if (this.CollideWithTileMap == false
            && this.CollideWithObjectTypes == null
            && Core.GameObjects.CollisionTargetTypes.ContainsKey(typeof(T)) == false)
         {
            return;
         }
         //Loop through all layers and call the Collision Check function for all assigned objects.
         for (int LayerArrayIndex = 0; LayerArrayIndex < this.LastObjectOnLayer.Length; LayerArrayIndex++)
         {
            this.fUpdateIndex = this.LastObjectOnLayer[LayerArrayIndex].Value;
            while (this.fUpdateIndex >= 0)
            {
               this.GameObjectsList[this.fUpdateIndex].Internal_CheckForCollisions(this.fUpdateIndex, LayerArrayIndex);
               this.fUpdateIndex = this.GameObjectsList[this.fUpdateIndex].Internal_GetPrevObjectIndex();
            }
         }
      }
      public override void CollisionCheckOnLayer<U>(ref U GameObject, int ObjectIndex, int LayerIndex)
      {
         Vector2 Location;
         GameObject.Internal_GetLocation(out Location);
         Vector2 CollisionLocation;
         BoundingBox2D MovingCollisionBox;
         GameObject.Internal_GetCollisionBox(out MovingCollisionBox);
         // The moving box is placed once, before the loop. If a collision moves GameObject, the
         // remaining tests still use this box.
         MovingCollisionBox.Add(ref Location);
         BoundingBox2D CurrentCollisionBox;
         cGameObjectCollectionBase TargetCollection = GameObject.Internal_GetParentCollection();
         // LayerIndex is read from this collection's layer array, and an index past its length
         // throws.
         for (int GameObjectIndex = this.LastObjectOnLayer[LayerIndex].Value; GameObjectIndex >= 0; GameObjectIndex = this.GameObjectsList[GameObjectIndex].Internal_GetPrevObjectIndex())
         {
            // An object is skipped only when it is the same slot of the same collection. Equal
            // indices in different collections are still tested.
            if (this != TargetCollection || ObjectIndex != GameObjectIndex)
            {
               this.GameObjectsList[GameObjectIndex].Internal_GetLocation(out CollisionLocation);
               this.GameObjectsList[GameObjectIndex].Internal_GetCollisionBox(out CurrentCollisionBox);
               CurrentCollisionBox.Add(ref CollisionLocation);
               if (CurrentCollisionBox.WithinBounds(ref MovingCollisionBox))
               {
                  GameObject.Internal_Collide<T>(ref this.GameObjectsList[GameObjectIndex], GameObjectIndex);
                  // Both sides are told: GameObject through the ref and the stored object through
                  // its array element, so changes from either call stay in place.
                  this.GameObjectsList[GameObjectIndex].Internal_Collide<U>(ref GameObject, ObjectIndex);
               }
            }
         }
      }
   }
}
