namespace Quail2D
{
   /// <summary>
   /// All entity structures you intend to create within the game must derrive from this interface.
   /// </summary>
   /// <typeparam name="T">This is the rudimentary game object type, which should be the struct implementing IGameObject&lt;T> itself.</typeparam>
   public interface IGameObject<T>
      where T : struct, IGameObject<T>
   {
      //gets the next object index of the collection; this function is used through the back-end of the IGameObject interface, not by the user.
      int Internal_GetPrevObjectIndex();
      //sets the next object index of the collection; this function is used through the back-end of the IGameObject interface, not by the user.
      void Internal_SetPrevObjectIndex(int PrevObjectIndex);
      //gets the pointer of the collection (the collection instance that is created in the instance of the Core's game object structure) by which the game object was registered in.
      cGameObjectCollectionBase Internal_GetParentCollection();
      //returns true if the Destroy flag is set, false otherwise; this flag is used to instruct the game object to kill itself upon livespan completition, or done in the call.
      bool Internal_GetDestroy();
      //returns true if the Teleport flag is set, false otherwise; this flag is used to instruct the game object not do any collision checks, and remove it from any collsion check lists it is a member of.
      bool Internal_GetTeleport();
      //gets the 2d location of the game object.
      void Internal_GetLocation(out Microsoft.Xna.Framework.Vector2 Location);
      //gets the boundind box of the game object; this boundinb box should be dependent on the selected frame.
      void Internal_GetBoundingBox(out BoundingBox2D BoundingBox);
      //gets the collision box of the game object; this collision box should be independent of the selected frame.
      void Internal_GetCollisionBox(out BoundingBox2D CollisionBox);
      //Initializes the game structure with its host collection. This is important for backend data structure movement.
      void Internal_Initialize(cGameObjectCollection<T> ParentCollection, cLayer Layer);
      //This function is called upon removal from a collection.
      void Internal_Kill();
      //This function is called before other game objects attempt to do collision checks with this game object.
      void Internal_PrepareForCollision();
      //This function is called after internal_preparefromcollision, and prepares the game object for collision checks. Typically, this function is used for adavancing out of wall collisions.
      void Internal_DoCollisionStepMovement();
      //This functions allows the game entity to check every target structure in the game entity structure for collision.
      void Internal_CheckForCollisions(int ObjectIndex, int LayerIndex);
      //Allows the game entity to update itself when its collection takes no part in collisions.
      void Internal_Update();
      //Allows the game entity to update itself before collision checks when its collection takes part in collisions.
      void Internal_UpdateWithCollisions();
      //Allows the game entity to update itself before the Draw all occurs, but after collision checks.
      void Internal_LateUpdate();
      //Allows the game entity to draw all of its image sources to the current render target.
      void Internal_Draw();
      //This function is called when two game entities collide with one another.
      void Internal_Collide<U>(ref U GameObject, int ObjectIndex)
         where U : struct, IGameObject<U>;
   }
}
