namespace Quail2D
{
   /// <summary>
   /// Provides a container for all instances of cGameObjects you'd like to create and use in a Quail2D Core object.
   /// </summary>
   public class cGameObjects
   {
      /// <summary>
      /// A dictionary that maps Game Object types to their respective collections within the game. Use the RegisterGameObjectCollection function to create instances of key-value pairs, and the Add function of cGameObjectCollection<T> to add collection instances.
      /// </summary>
      protected System.Collections.Generic.Dictionary<System.Type, cGameObjectCollectionBase> fGameObjectCollections;
      /// <summary>
      /// read-only version of the fGameObjectCollections dictionary
      /// </summary>
      public System.Collections.Generic.Dictionary<System.Type, cGameObjectCollectionBase> GameObjectCollections { get { return fGameObjectCollections; } }
      /// <summary>
      /// A dictionary of the game object types that registered collections have listed as collision targets.
      /// </summary>
      protected System.Collections.Generic.Dictionary<System.Type, bool> fCollisionTargetTypes;
      /// <summary>
      /// Gets the dictionary of collision target types.
      /// </summary>
      public System.Collections.Generic.Dictionary<System.Type, bool> CollisionTargetTypes { get { return fCollisionTargetTypes; } }
      /// <summary>
      /// Set to true if your game objects (for example, the player) cause a camera to move during update. This will allow the camera to update so that game objects do not leave the screen (and get culled).
      /// </summary>
      public bool UpdateCamerasAfterCollisions;
      /// <summary>
      /// Default constructor; constructs blank collection arrays and sets various members to default values.
      /// </summary>
      public cGameObjects()
      {
         // Both dictionaries start empty, so Update and the Draw methods do nothing until a
         // collection is registered.
         fGameObjectCollections = new System.Collections.Generic.Dictionary<System.Type, cGameObjectCollectionBase>();
         fCollisionTargetTypes = new System.Collections.Generic.Dictionary<System.Type, bool>();
      }
      /// <summary>
      /// Registers a new game object type with the Core object.
      /// </summary>
      /// <typeparam name="T">The game object class type that will use that particular collection. It must be a struct inheriting the IGameObject<T> interface (the struct can inherit itself).</typeparam>
      /// <param name="ObjectCapacity">The maximum number of instances a game object could have at one moment. All object instances in the pool are allocated in its constructor, so don't overestimate your capacity needs or you might cause your game to use too much memory. If this takes a value of 0, the collection will hold no game objects.</param>
      /// <param name="LayerCapacity">The maximum number of unique layers a game object could have at one moment. You can make the value smaller than the number of layers you intend to create in your game, if you know that only X number of your layers will have game objects at one moment.</param>
      /// <param name="CollideWithObjectTypes">If the collection should collide with other game objects, this array should hold the collection types it should collide with. This can be done at any time, as checks are made at each Update call.</param>
      /// <param name="DrawBeforeTiles">Set to true to draw this collection before the tile map, false to draw it afterwards.</param>
      /// <returns>If the game object type in question can be successfully registered, then a valid game object collection will be returned. If it already exists in the game object dictionary collection, null will be returned.</returns>
      public cGameObjectCollection<T> RegisterGameObjectCollection<T>(int ObjectCapacity, int LayerCapacity, bool CollideWithTileMap, System.Collections.Generic.List<System.Type> CollideWithObjectTypes, bool DrawBeforeTiles)
          where T : struct, IGameObject<T>
      {
         //First check if the class type is already registered.
         if (GameObjectCollections.ContainsKey(typeof(T)) == false)
         {
            //Create the new game object collection.
            cGameObjectCollection<T> NewGameObjectCollection = new cGameObjectCollection<T>(ObjectCapacity, LayerCapacity, CollideWithTileMap, CollideWithObjectTypes, DrawBeforeTiles);

            //add the new game object collection to the dictionary with all the game objects
            GameObjectCollections.Add(typeof(T), NewGameObjectCollection);

            //add the collision target types to the list of types we care about.
            if (CollideWithObjectTypes != null)
            {
               // Only a new registration adds target types. Types are never removed here, even if
               // no remaining collection lists them.
               foreach (System.Type TargetType in CollideWithObjectTypes)
               {
                  //if the collision target type hasn't been filed away yet, file it away.
                  if (CollisionTargetTypes.ContainsKey(TargetType) == false)
                  {
                     // Dictionary.Add throws on a key already present, hence the check above. The
                     // value is always true, so the dictionary serves as a set of types.
                     CollisionTargetTypes.Add(TargetType, true);
                  }
               }
            }
            // The collection is returned so the caller can keep it without a later dictionary
            // lookup.
            return NewGameObjectCollection;
         }
         // A second registration of the same T leaves the existing collection and its settings
         // unchanged, and adds none of the new CollideWithObjectTypes.
         return null;
      }
      /// <summary>
      /// Wrapper function for the RegisterGameObjectCollection function overload that takes in the DrawBeforeTiles boolean.
      /// </summary>
      /// <param name="ObjectCapacity">The maximum number of instances a game object could have at one moment. All object instances in the pool are allocated in its constructor, so don't overestimate your capacity needs or you might cause your game to use too much memory. If this takes a value of 0, the collection will hold no game objects.</param>
      /// <param name="LayerCapacity">The maximum number of unique layers a game object could have at one moment. You can make the value smaller than the number of layers you intend to create in your game, if you know that only X number of your layers will have game objects at one moment.</param>
      /// <param name="CollideWithObjectTypes">If the collection should collide with other game objects, this array should hold the collection types it should collide with. This can be done at any time, as checks are made at each Update call.</param>
      /// <returns>A valid game object collection will be returned. If the collection already exists in the game object dictionary collection, null will be returned.</returns>
      public cGameObjectCollection<T> RegisterGameObjectCollection<T>(int ObjectCapacity, int LayerCapacity, bool CollideWithTileMap, System.Collections.Generic.List<System.Type> CollideWithObjectTypes)
          where T : struct, IGameObject<T>
      {
         // Collections registered through this overload draw after the tile map.
         return RegisterGameObjectCollection<T>(ObjectCapacity, LayerCapacity, CollideWithTileMap, CollideWithObjectTypes, false);
      }
      /// <summary>
      /// Wrapper function for a collection that collides with no other game object types.
      /// </summary>
      public cGameObjectCollection<T> RegisterGameObjectCollection<T>(int ObjectCapacity, int LayerCapacity, bool CollideWithTileMap)
          where T : struct, IGameObject<T>
      {
         // Passing null for the target list adds nothing to CollisionTargetTypes.
         return RegisterGameObjectCollection<T>(ObjectCapacity, LayerCapacity, CollideWithTileMap, null, false);
      }
      /// <summary>
      /// Adds a game object to the pool.
      /// </summary>
      /// <typeparam name="T">The object collection type to look up in the dictionary.</typeparam>
      /// <param name="GameObject">The game object that will be added to the game's visibility.</param>
      /// <param name="Layer">The layer that the game object will first be visible on.</param>
      /// <returns>Returns the index that the new object has been placed in for use in the back end functions of the collection. If the game object does not have its type registered in the dictionary, returns -1.</returns>
      public int AddGameObject<T>(ref T GameObject, cLayer Layer)
          where T : struct, IGameObject<T>
      {
         // The cast relies on each key typeof(T) mapping to a cGameObjectCollection<T>, as
         // RegisterGameObjectCollection stores it. Any other value under that key makes the cast
         // throw.
         if (GameObjectCollections.ContainsKey(typeof(T)) == false)
            return -1;
         else
            return ((cGameObjectCollection<T>)GameObjectCollections[typeof(T)]).Add(ref GameObject, Layer);
      }
      /// <summary>
      /// Gets a copy of the stored structure for user-grabbing.
      /// </summary>
      /// <typeparam name="T">The object collection type to look up in the dictionary.</typeparam>
      /// <param name="GameObjectIndex">The object instance index that the game object is stored at. This is returned by the AddGameObject function.</param>
      /// <param name="GameObject">The game object the user is trying to retrive.</param>
      /// <returns>Returns true if the game object's type is registered. Returns false otherwise.</returns>
      public bool GetGameObject<T>(int GameObjectIndex, out T GameObject)
          where T : struct, IGameObject<T>
      {
         if (GameObjectCollections.ContainsKey(typeof(T)) == false)
         {
            // An out parameter must be assigned on every path, so an unregistered type yields
            // default(T) along with false.
            GameObject = new T();
            return false;
         }
         // T is a struct, so this is a copy. Changes to it reach the collection only through
         // RefreshGameObject. The index is not checked here.
         GameObject = (((cGameObjectCollection<T>)GameObjectCollections[typeof(T)]).GameObjectsList[GameObjectIndex]);
         return true;
      }
      /// <summary>
      /// Writes the given game object back into its collection. The AccessGameObject function can be used instead: void AccessGameObject&lt;T>(int GameObjectIndex, dAccessGameObject&lt;T> AccessFunction)
      /// </summary>
      /// <typeparam name="T"></typeparam>
      /// <param name="GameObjectIndex"></param>
      /// <param name="GameObject"></param>
      public void RefreshGameObject<T>(int GameObjectIndex, ref T GameObject)
          where T : struct, IGameObject<T>
      {
         // An unregistered type is ignored silently, with no way for the caller to tell that
         // nothing was written.
         if (GameObjectCollections.ContainsKey(typeof(T)) == false)
            return;
         ((cGameObjectCollection<T>)GameObjectCollections[typeof(T)]).GameObjectsList[GameObjectIndex] = GameObject;
         return;
      }
      /// <summary>
      /// Reads and/or writes to the requested game object.
      /// </summary>
      /// <typeparam name="T">The game object to access.</typeparam>
      /// <param name="GameObjectIndex">The index of the game object in the collection.</param>
      /// <param name="AccessFunction">The function that will have read and/or write access to the game object. A re-copy operation will not be required on your part.</param>
      public void AccessGameObject<T>(int GameObjectIndex, dAccessGameObject<T> AccessFunction)
          where T : struct, IGameObject<T>
      {
         if (GameObjectCollections.ContainsKey(typeof(T)) == false)
            return;
         // Passing the element by ref lets the delegate edit the stored struct in place. This
         // avoids the copy out and copy back that GetGameObject and RefreshGameObject need.
         AccessFunction(ref ((cGameObjectCollection<T>)GameObjectCollections[typeof(T)]).GameObjectsList[GameObjectIndex]);
         //if write access was desired, the function that accesses the game object has written to the single game object directly.
         return;
      }
      /// <summary>
      /// Removes all the game objects from every layer in the specified level.
      /// </summary>
      /// <param name="Level">The Quail2D level object of which the layers will be queried.</param>
      public void LevelUnloaded(cLevel Level)
      {
         // This visits every layer of the level against every collection, so the cost is layers
         // times collections.
         foreach (cLayer Layer in Level.Layers.Items)
         {
            foreach (cGameObjectCollectionBase Collection in this.GameObjectCollections.Values)
            {
               Collection.RemoveAllOnLayer(Layer);
            }
         }
         return;
      }
      /// <summary>
      /// Updates all game object collections.
      /// </summary>
      public void Update()
      {
         // Every collection finishes Update before any collision preparation, so preparation sees
         // all objects in their updated state.
         foreach (cGameObjectCollectionBase GameObjectCollection in GameObjectCollections.Values)
            GameObjectCollection.Update();

         foreach (cGameObjectCollectionBase GameObjectCollection in GameObjectCollections.Values)
            GameObjectCollection.PrepareForCollisions();

         // Each step moves every collection before any collection checks, so all checks in a step
         // see the same positions. With zero steps, no collision movement or checks happen at all.
         for (int CollisionStep = 0; CollisionStep < Core.NumberOfCollisionSteps; CollisionStep++)
         {
            foreach (cGameObjectCollectionBase GameObjectCollection in GameObjectCollections.Values)
               GameObjectCollection.DoCollisionMovement();
            foreach (cGameObjectCollectionBase GameObjectCollection in GameObjectCollections.Values)
               GameObjectCollection.CheckForCollisions();
         }
         //update all cameras after collisions are calculated.
         if (UpdateCamerasAfterCollisions == true)
            Core.Cameras.Update();
         // Cameras have already moved by this point, so LateUpdate sees their new position.
         foreach (cGameObjectCollectionBase GameObjectCollection in GameObjectCollections.Values)
         {
            GameObjectCollection.LateUpdate();
            // LateUpdate and removals run per collection in turn. A collection's LateUpdate can
            // therefore run after an earlier collection has already processed its removals.
            GameObjectCollection.ProcessRemovalRequests();
         }
         return;
      }
      /// <summary>
      /// Draws all game object collections that have the same layer.
      /// </summary>
      /// <param name="Layer">The layer to query for game objects.</param>
      /// <param name="Bounds">This bounds is that of the camera as well as the render target. Game objects that intersect it will be drawn, objects that don't won't. This is for object culling.</param>
      public void Draw(cLayer Layer, ref Rect2D Bounds)
      {
         cGameObjectCollectionBase GameObjectCollection;
         // Enumerable.Reverse buffers the whole dictionary on each call and yields it backwards.
         // Dictionary order is not specified. With no removals it usually follows registration
         // order, so later registered collections draw first.
         foreach (System.Collections.Generic.KeyValuePair<System.Type, cGameObjectCollectionBase> KeyValuePair in System.Linq.Enumerable.Reverse(GameObjectCollections))
         {
            GameObjectCollection = KeyValuePair.Value;
            // This ignores IsDrawnBeforeTiles. Use it instead of DrawBeforeTiles and
            // DrawAfterTiles, not together with them, or collections draw twice.
            GameObjectCollection.Draw(Layer, ref Bounds);
         }
         return;
      }
      /// <summary>
      /// Draws all game object collections that have the same layer, but only the ones that are supposed to be drawn before background tiles.
      /// </summary>
      /// <param name="Layer">The layer to query for game objects.</param>
      /// <param name="Bounds">This bounds is that of the camera as well as the render target. Game objects that intersect it will be drawn, objects that don't won't. This is for object culling.</param>
      public void DrawBeforeTiles(cLayer Layer, ref Rect2D Bounds)
      {
         cGameObjectCollectionBase GameObjectCollection;
         foreach (System.Collections.Generic.KeyValuePair<System.Type, cGameObjectCollectionBase> KeyValuePair in System.Linq.Enumerable.Reverse(GameObjectCollections))
         {
            GameObjectCollection = KeyValuePair.Value;
            // This test and the one in DrawAfterTiles split the collections, so each is drawn by
            // exactly one of the two methods.
            if (GameObjectCollection.IsDrawnBeforeTiles() == true)
               GameObjectCollection.Draw(Layer, ref Bounds);
         }
         return;
      }
      /// <summary>
      /// Draws all game object collections that have the same layer, but only the ones that are supposed to be drawn after background tiles.
      /// </summary>
      /// <param name="Layer">The layer to query for game objects.</param>
      /// <param name="Bounds">This bounds is that of the camera as well as the render target. Game objects that intersect it will be drawn, objects that don't won't. This is for object culling.</param>
      public void DrawAfterTiles(cLayer Layer, ref Rect2D Bounds)
      {
         cGameObjectCollectionBase GameObjectCollection;
         foreach (System.Collections.Generic.KeyValuePair<System.Type, cGameObjectCollectionBase> KeyValuePair in System.Linq.Enumerable.Reverse(GameObjectCollections))
         {
            GameObjectCollection = KeyValuePair.Value;
            if (GameObjectCollection.IsDrawnBeforeTiles() == false)
               GameObjectCollection.Draw(Layer, ref Bounds);
         }
         return;
      }
   }
}
