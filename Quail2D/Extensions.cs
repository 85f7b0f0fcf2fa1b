using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

using XNAColor = Microsoft.Xna.Framework.Color;


namespace Quail2D
{
    /// <summary>
    /// Contains the master volume for all the music tracks
    /// </summary>
    public class MasterVolume
    {
        /// <summary>
        /// All five factors start at 1, but nothing is pushed to MediaPlayer or SoundEffect until
        /// one of them changes.
        /// </summary>
        private static float fCombinedVolume = 1.0f,
            fMasterSongVolume = 1.0f, fMasterSoundEffectVolume = 1.0f,
            fSongVolume = 1.0f, fSoundEffectVolume = 1.0f;

        /// <summary>
        /// The master volume for all songs
        /// </summary>
        public static float MasterSongVolume
        {
            get { return fMasterSongVolume; }
            set
            {
                float Val = MathHelper.Clamp(value, 0, 1);
                // Values are clamped to 0..1 first, and an unchanged value skips the update, so
                // the platform volume is not rewritten.
                if (fMasterSongVolume == Val) return;

                fMasterSongVolume = Val;
                UpdateSongVolume();
            }
        }

        /// <summary>
        /// The master volume for all sound effects
        /// </summary>
        public static float MasterSoundEffectVolume
        {
            get { return fMasterSoundEffectVolume; }
            set
            {
                float Val = MathHelper.Clamp(value, 0, 1);
                if (fMasterSoundEffectVolume == Val) return;

                fMasterSoundEffectVolume = Val;
                UpdateSoundEffectVolume();
            }
        }

        /// <summary>
        /// An additional master volume for all music
        /// </summary>
        public static float CombinedVolume
        {
            get { return fCombinedVolume; }
            set
            {
                float Val = MathHelper.Clamp(value, 0, 1);
                if (fCombinedVolume == Val) return;

                fCombinedVolume = Val;
                // The combined factor feeds both the song volume and the sound effect volume.
                UpdateSongVolume();
                UpdateSoundEffectVolume();
            }
        }

        /// <summary>
        /// The volume of the attached song
        /// </summary>
        public static float SongVolume
        {
            get { return fSongVolume; }
            set
            {
                float Val = MathHelper.Clamp(value, 0, 1);
                if (fSongVolume == Val) return;

                fSongVolume = Val;
                UpdateSongVolume();
            }
        }

        /// <summary>
        /// The volume of the attached sound effect
        /// </summary>
        public static float SoundEffectVolume
        {
            get { return fSoundEffectVolume; }
            set
            {
                float Val = MathHelper.Clamp(value, 0, 1);
                if (fSoundEffectVolume == Val) return;

                fSoundEffectVolume = Val;
                UpdateSoundEffectVolume();
            }
        }

        /// <summary>
        /// Recalculates the song volume with all combined volumes
        /// </summary>
        private static void UpdateSongVolume()
        {
            // The effective volume is the product of three factors, each in 0..1. A master of 0.5,
            // combined 0.8 and song 0.5 give 0.2.
            MediaPlayer.Volume = fMasterSongVolume * fCombinedVolume * fSongVolume;
        }

        /// <summary>
        /// Recalculates the sound effect volume with all combined volumes
        /// </summary>
        private static void UpdateSoundEffectVolume()
        {
            SoundEffect.MasterVolume = fMasterSoundEffectVolume * fCombinedVolume * fSoundEffectVolume;
        }
    }



    /// <summary>
    /// A little wrapper class to help keep track of resource names and resources
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class EncapsulateResourceDictionary<T> where T : class, IFileLoadableResource, new()
    {
        /// <summary>
        /// Gets a resource stored in the list by numeric index (This is only useful for enumeration purposes)
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public T this[int Index] { get { return GetItem(Index); } }

        /// <summary>
        /// Gets a resource stored in the list by its name
        /// </summary>
        public T this[string ResourceName] { get { return GetItem(ResourceName); } }

        /// <summary>
        /// The number of resources in the dictionary
        /// </summary>
        public int NumberOfItems { get { return ItemDictionary.Count; } }



        /// <summary>
        /// The dictionary that keeps track of the items
        /// </summary>
        protected Dictionary<string, T> ItemDictionary = new Dictionary<string, T>();



        /// <summary>
        /// Gets an item by number
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public T GetItem(int Index)
        {
            // The index follows the dictionary's enumeration order, which its contract does not
            // fix and which can shift after removals. Each call walks the entries, so it costs
            // O(n).
            if (Index < 0 || Index >= ItemDictionary.Count) return null;
            return ItemDictionary.ElementAt(Index).Value;
        }

        /// <summary>
        /// Gets a resource from the list with the given name
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public virtual T GetItem(string ResourceName)
        {
            // A null name throws from ContainsKey.
            if (!ItemDictionary.ContainsKey(ResourceName)) return null;
            return ItemDictionary[ResourceName];
        }

        /// <summary>
        /// Gets the name of a specific resource
        /// </summary>
        /// <param name="ItemToLookup"></param>
        /// <returns></returns>
        public string GetResourceName(T ItemToLookup)
        {
            foreach (KeyValuePair<string, T> KVP in ItemDictionary)
            {
                // T is a reference type, so this compares identity. The first matching name is
                // returned, or null if the resource is not stored.
                if (KVP.Value == ItemToLookup)
                {
                    return KVP.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets up an empty resource under this filename, and returns it
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public virtual T New(string ResourceName)
        {
            // Returns null when the name is taken. Otherwise it stores and returns a
            // default-constructed resource that has not loaded anything.
            T Res = GetItem(ResourceName);
            if (Res != null) return null; // Return null if there's already such an item

            Res = new T();
            ItemDictionary[ResourceName] = Res;

            return Res;
        }

        /// <summary>
        /// Loads a resource, plays it safe by not loading if it's already there
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <returns></returns>
        public virtual T Load(string ResourceName)
        {
            // The resource name doubles as the file to load.
            return Load(ResourceName, ResourceName);
        }

        /// <summary>
        /// Loads a resource with this given name, but loads it from the specified file
        /// </summary>
        /// <param name="ResourceName"></param>
        /// <param name="Resource"></param>
        /// <returns></returns>
        public T Load(string ResourceName, string Resource)
        {
            // An existing entry under ResourceName is returned even if Resource names a different
            // file. Failed loads are not stored, so the next call tries the file again.
            T Res = GetItem(ResourceName);
            if (Res == null)
            {
                Res = Core.LoadResourceFromFile<T>(Resource);
                if (Res != null) ItemDictionary[ResourceName] = Res;
            }
            return Res;
        }

        /// <summary>
        /// Fully unloads a resource by name
        /// </summary>
        /// <param name="ResourceName"></param>
        public virtual void Unload(string ResourceName)
        {
            if (!ItemDictionary.ContainsKey(ResourceName)) return;

            T Res = ItemDictionary[ResourceName];
            // The entry stays registered if the resource reports that it could not unload.
            if (Res.Unload())
            {
                ItemDictionary.Remove(ResourceName);
            }
        }
    }



    /// <summary>
    /// Manages the loading/unloading of all level resources
    /// </summary>
    public class cLevels : EncapsulateResourceDictionary<cLevel>
    {
        /// <summary>
        /// Loads a level config and its level map
        /// </summary>
        /// <param name="LevelName"></param>
        /// <returns></returns>
        public override cLevel Load(string LevelName)
        {
            // A level named X reads Resources/Levels/X.xml. Its DataFile attribute names a file
            // under Resources/Levels/DataFiles/, with .dat appended.
            cXMLElement LevelXML = Core.ParseXMLFile("Resources/Levels/" + LevelName + ".xml", "Level");
            if (LevelXML == null) return null;

            string DataFileFilename = LevelXML.GetAttribute("DataFile");
            if (DataFileFilename == null) return null;

            // If LevelName is already stored, the cached level is returned and the XML layer
            // settings below are applied to it again. A null return after this point leaves the
            // level data stored under LevelName.
            cLevel LevelData = Load(LevelName, "Resources/Levels/DataFiles/" + DataFileFilename + ".dat");
            if (LevelData == null) return null;

            // Cool! Now, load in all the layer configuration information
            cXMLElement LayersXML = LevelXML.Children["Layers"];
            if (LayersXML == null) return null;

            // Layers are matched to XML children by position, so the counts must be equal.
            if (LayersXML.Children.Elements.Count != LevelData.Layers.NumberOfItems) return null; // Mismatch in info

            for (int i = 0; i < LayersXML.Children.Elements.Count; i++)
            {
                cLayer Layer = LevelData.Layers[i];
                cXMLElement LayerXML = LayersXML.Children.Elements[i];

                // A child with another name is skipped but still takes its position, leaving that
                // layer unconfigured.
                if (LayerXML.Name != "Layer") continue;

                Point? LayerSize = LayerXML.GetAttributeAsPoint("Size");
                bool? AllowObjects = LayerXML.GetAttributeAsBool("AllowObjects");
                bool? RepeatX = LayerXML.GetAttributeAsBool("RepeatX");
                bool? RepeatY = LayerXML.GetAttributeAsBool("RepeatY");
                Vector2? LayerPos = LayerXML.GetAttributeAsVector2("Position");
                Vector2? ScrollRate = LayerXML.GetAttributeAsVector2("ScrollRate");
                string TileSet = LayerXML.GetAttribute("TileSet");

                if (LayerSize != null) Layer.Size = LayerSize.Value;
                // AllowObjects="false" does not turn objects off; only true has an effect.
                if (AllowObjects != null && AllowObjects.Value) Layer.AllowObjectsOnLayer();
                if (RepeatX != null) Layer.RepeatX = RepeatX.Value;
                if (RepeatY != null) Layer.RepeatY = RepeatY.Value;
                if (LayerPos != null) Layer.LayerPosition = LayerPos.Value;
                if (ScrollRate != null) Layer.LayerScrollRate = ScrollRate.Value;

                if (TileSet != null)
                {
                    cTileSet TS = Core.TileSets.Load(TileSet);
                    if (TS == null) return null;
                    Layer.TileMap.TileSet = TS;
                    // A tile set overrides any Size attribute with the map's pixel size; for
                    // example, 40x30 tiles of 16x16 give 640x480.
                    Layer.Size = new Point(Layer.TileMap.Width * TS.TileWidth, Layer.TileMap.Height * TS.TileHeight);
                }
            }

            return LevelData;
        }
        
        /// <summary>
        /// Goes through and updates every currently-loaded level
        /// </summary>
        public void Update()
        {
            foreach (cLevel Level in ItemDictionary.Values)
            {
                Level.Update();
            }
        }
    }



    /// <summary>
    /// A generic type that other Quail objects may inherit from
    /// </summary>
    public class SimpleItem
    {
        /// <summary>
        /// The index that this object resides in its parent's object container
        /// </summary>
        public int ItemIndex;

        /// <summary>
        /// Any custom data that should be attached to this object (and its events)
        /// </summary>
        public object CustomData;

        /// <summary>
        /// A delegate event which gets called before the object is drawn
        /// </summary>
        public dOnDrawBefore OnDrawBefore;

        /// <summary>
        /// A delegate event which gets called after the object is drawn
        /// </summary>
        public dOnDrawAfter OnDrawAfter;

        /// <summary>
        /// A delegate event which gets called when the object is updated
        /// </summary>
        public dOnUpdate OnUpdate;



        /// <summary>
        /// Attaches a parent to this object
        /// </summary>
        /// <param name="Parent"></param>
        public virtual void Attach(object Parent)
        {
        }

        /// <summary>
        /// Called when the object is updated
        /// </summary>
        public virtual void Update()
        {
            if (OnUpdate != null) OnUpdate(this);
        }

        /// <summary>
        /// Called when the object is being drawn
        /// </summary>
        /// <param name="Transform">The current transform to draw in</param>
        public virtual void Draw(cTransform Transform)
        {
        }

        /// <summary>
        /// Called whenever an object's drawing code explicitly tells it to render
        /// (for internal use)
        /// </summary>
        /// <param name="Transform"></param>
        protected void DrawBefore(cTransform Transform)
        {
            // When CustomData is set, it is passed instead of the item itself.
            if (OnDrawBefore != null) OnDrawBefore(Transform, CustomData != null ? CustomData : this);
        }

        /// <summary>
        /// Called whenever an object's drawing code explicitly tells it to render after itself
        /// (for internal use)
        /// </summary>
        /// <param name="Transform"></param>
        protected void DrawAfter(cTransform Transform)
        {
            if (OnDrawAfter != null) OnDrawAfter(Transform, CustomData != null ? CustomData : this);
        }
    }



    /// <summary>
    /// A "Level" - A container of the layer and other level-specific information
    /// </summary>
    public class cLevel : SimpleItem, IFileLoadableResource
    {
        /// <summary>
        /// A container of all the tile-layers for this level
        /// </summary>
        public cLayers Layers = new cLayers();



        /// <summary>
        /// Constructor
        /// </summary>
        public cLevel()
        {
            Layers.Level = this;
        }

        /// <summary>
        /// Creates a new object layer and returns it
        /// </summary>
        /// <param name="LayerSizeX"></param>
        /// <param name="LayerSizeY"></param>
        /// <returns></returns>
        public cLayer CreateNewObjectLayer(int LayerSizeX, int LayerSizeY, bool RepeatX, bool RepeatY)
        {
            cLayer NewLayer = new cLayer();
            NewLayer.Size = new Point(LayerSizeX, LayerSizeY);
            // A layer made here has no TileMap, so only objects draw on it.
            NewLayer.AllowObjectsOnLayer();
            NewLayer.RepeatX = RepeatX;
            NewLayer.RepeatY = RepeatY;
            Layers.Add(NewLayer);
            return NewLayer;
        }

        /// <summary>
        /// Loads or reloads a map
        /// </summary>
        /// <param name="Stream"></param>
        /// <returns></returns>
        public bool LoadFromFile(System.IO.Stream Stream)
        {
            try
            {
                // Disposing the reader also closes the stream that was passed in.
                using (System.IO.BinaryReader MapReader = new System.IO.BinaryReader(Stream))
                {
                    // Load in the header
                    int NumLayers = MapReader.ReadByte();
                    // Read only to step past the second header byte.
                    int Flags = MapReader.ReadByte(); // Not used at this point

                    // Read in the header for each layer
                    for (int i = 0; i < NumLayers; i++)
                    {
                        // The unsigned values are cast without checking, so one above int.MaxValue
                        // becomes negative. The array allocation below then throws, and the catch
                        // turns that into a false return.
                        int Width = (int)MapReader.ReadUInt32(); // Width in tiles
                        int Height = (int)MapReader.ReadUInt32(); // Height in tiles
                        // Skips the per-layer flags so the next layer header starts at the right
                        // offset.
                        MapReader.ReadUInt32(); // Flags for each layer (not used now)

                        cLayer Layer = new cLayer(); // Add the basic empty layer set up here
                        Layer.TileMap = new cTileMap();
                        Layer.TileMap.Layer = Layer;
                        Layer.TileMap.Map = new cTileMapTile[Width, Height];
                        Layers.Add(Layer);
                    }

                    // Read in all the updated layers
                    for (int i = 0; i < NumLayers; i++)
                    {
                        // The second pass relies on Layers[i] being the layer built for header i.
                        // All headers therefore come before any tile data, in the same layer
                        // order.
                        cTileMap TileMap = Layers[i].TileMap; // Get the size of this tile set from the given layer data


                        // Tiles are stored row by row with x varying fastest, while Map is indexed
                        // [x, y], so Height is the outer loop and Width the inner one.
                        for (int j = 0; j < TileMap.Height; j++)
                        {
                            for (int k = 0; k < TileMap.Width; k++)
                            {
                                ushort Data = MapReader.ReadUInt16();
                                // Each cell is 16 bits: the low 12 bits are the tile id, bit 14 is
                                // horizontal flip and bit 15 vertical flip, and bits 12 and 13 are
                                // read but dropped. For example 0x8005 gives tile 5 flipped
                                // vertically.
                                TileMap.Map[k, j].TileID = (ushort)(Data & 0x0FFF); // Store one lost bit for the blank space
                                TileMap.Map[k, j].HorzFlip =  ((Data >> 14) & 0x01) != 0;
                                TileMap.Map[k, j].VertFlip =  ((Data >> 15) & 0x01) != 0;
                                // 4095 is the all-ones 12-bit id, which the file uses for an empty
                                // cell. It is widened to BLANK_TILE, which every lookup checks
                                // before indexing TileList.
                                if (TileMap.Map[k, j].TileID == 4095) TileMap.Map[k, j].TileID = cTileMap.BLANK_TILE;
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool Unload()
        {
            // Objects are cleared before the tile sets are released.
            Core.GameObjects.LevelUnloaded(this); // Clear all objects in this layer

            foreach (cLayer Layer in Layers.Items)
            {
                // Unload all tileset resources
                if (Layer.TileMap != null && Layer.TileMap.TileSet != null)
                    Core.TileSets.Unload(Core.TileSets.GetResourceName(Layer.TileMap.TileSet));
            }

            // Always reports success, so the dictionary always removes the level.
            return true;
        }

        /// <summary>
        /// Update the level; and everything in every layer
        /// </summary>
        public override void Update()
        {
            base.Update();
            Layers.Update();
        }

        /// <summary>
        /// Draws all of the layers with the given camera
        /// </summary>
        /// <param name="Camera"></param>
        public void Draw(cCamera Camera)
        {
            // DrawBefore and DrawAfter use whatever Display.Transform holds at that moment. After
            // Layers.Draw, that is the transform of the last layer drawn, if any.
            DrawBefore(Display.Transform);
            Layers.Draw(Camera);
            DrawAfter(Display.Transform);
        }
    }



    /// <summary>
    /// A little handy-dandy container!
    /// </summary>
    public class EncapsulateSimpleList<T> where T : SimpleItem
    {
        /// <summary>
        /// The container for all the items (This has been prepared for other container types)
        /// </summary>
        protected List<T> ItemList = new List<T>();

        /// <summary>
        /// Gets an item by location in the collection
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public T this[int Index] { get { return GetItem(Index); } }

        /// <summary>
        /// Gets the number of items
        /// </summary>
        public int NumberOfItems { get { return GetNumberOfItems(); } }

        /// <summary>
        /// Gets the list
        /// </summary>
        public List<T> Items { get { return ItemList; } }


        /// <summary>
        /// Gets an item from the list by its location
        /// </summary>
        /// <param name="Index"></param>
        /// <returns></returns>
        public T GetItem(int Index)
        {
            // Out-of-range indexes return null instead of throwing.
            try { return ItemList[Index]; }
            catch { return default(T); }
        }

        /// <summary>
        /// Gets the total number of listed items
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfItems()
        {
            return ItemList.Count;
        }

        /// <summary>
        /// Inserts an item before the following index
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="InsertBeforeIndex"></param>
        public void InsertBefore(T Item, int InsertBeforeIndex)
        {
            // Keeps every item's ItemIndex equal to its position. An invalid index makes Insert
            // throw before anything changes, and the exception is swallowed, so the call does
            // nothing.
            try
            {
                // An index equal to Count is allowed and appends, which is how Add works.
                ItemList.Insert(InsertBeforeIndex, Item); // Insert it into the list
                Item.ItemIndex = InsertBeforeIndex; // Set the index to the inserted location
                Item.Attach(this);

                // Now update the rest of the indicies
                for (int i = InsertBeforeIndex + 1; i < ItemList.Count; i++)
                {
                    ItemList[i].ItemIndex++;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inserts an item after the following index
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="InsertAfterIndex"></param>
        public void InsertAfter(T Item, int InsertAfterIndex)
        {
            // An InsertAfterIndex of -1 inserts at the front.
            InsertBefore(Item, InsertAfterIndex + 1);
        }

        /// <summary>
        /// Inserts an item at the end of the list
        /// </summary>
        /// <param name="Item"></param>
        public void Add(T Item)
        {
            InsertBefore(Item, NumberOfItems);
        }
        
        /// <summary>
        /// Removes an item from the list
        /// </summary>
        /// <param name="Index"></param>
        public void Remove(int Index)
        {
            // The removed item keeps its old ItemIndex; only the items after it are renumbered. An
            // out-of-range index does nothing.
            try
            {
                ItemList.RemoveAt(Index);

                // Now update the rest of the indicies
                for (int i = Index; i < ItemList.Count; i++)
                {
                    ItemList[i].ItemIndex--;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves an item in the list to a new location
        /// </summary>
        /// <param name="OldIndex"></param>
        /// <param name="NewIndex"></param>
        public void MoveItem(int OldIndex, int NewIndex)
        {
            try
            {
                // The item is inserted before the old copy is removed. Moving B from 1 to 3 in
                // [A,B,C,D,E]: inserting at 4 gives [A,B,C,D,B,E], and removing at 1 gives
                // [A,C,D,B,E]. When moving toward the front, the insert shifts the old copy along,
                // so it is removed at OldIndex + 1.
                ItemList.Insert((OldIndex < NewIndex ? NewIndex + 1 : NewIndex), ItemList[OldIndex]);
                ItemList.RemoveAt(OldIndex < NewIndex ? OldIndex : OldIndex + 1);

                ItemList[NewIndex].ItemIndex = NewIndex;

                // Only the items between the two positions are renumbered. They move up by one
                // when the item moves toward the front, and down by one when it moves toward the
                // back.
                if (OldIndex > NewIndex)
                {
                    for (int i = NewIndex + 1; i <= OldIndex; i++)
                        ItemList[i].ItemIndex++;
                }
                else
                {
                    for (int i = OldIndex; i < NewIndex; i++)
                        ItemList[i].ItemIndex--;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Updates every item in the list
        /// </summary>
        public virtual void Update()
        {
            foreach (T Item in ItemList)
            {
                Item.Update();
            }
        }

        /// <summary>
        /// Draws every item in the list
        /// </summary>
        public virtual void Draw(cTransform Transform)
        {
            foreach (T Item in ItemList)
            {
                Item.Draw(Transform);
            }
        }
    }

    
    
    /// <summary>
    /// A container to hold many cLayer objects
    /// </summary>
    public class cLayers : EncapsulateSimpleList<cLayer>
    {
        /// <summary>
        /// The level this layer is attached to
        /// </summary>
        public cLevel Level;



        /// <summary>
        /// Go through and draw all of the layers, with respect to the given
        /// camera size
        /// </summary>
        /// <param name="Camera"></param>
        public void Draw(cCamera Camera)
        {
            // Layers are drawn from the last index down, so layer 0 is drawn last and ends up on
            // top. Hidden layers are skipped but keep their ItemIndex.
            for (int i = ItemList.Count - 1; i >= 0; i--)
            {
                if (ItemList[i].Visible)
                    ItemList[i].Draw(Camera);
            }
        }
    }



    /// <summary>
    /// A "layer" - A way of keeping track of all the objects and sprites that are rendered independently with respect to paralax scrolling
    /// </summary>
    public class cLayer : SimpleItem
    {
        /// <summary>
        /// The layer collection that contains this layer
        /// </summary>
        public cLayers LayerCollection;



        // Data for the layer are stored here
        public Vector2 LayerPosition = Vector2.Zero, LayerScrollRate = Vector2.One;
        public Point Size; // The size of the layer, in pixels
        public bool Visible = true, RepeatX = true, RepeatY = true;
        public cTileMap TileMap;


        private bool AllowObjects;
        public bool DrawObjectsBeforeTileMap = false;



        /// <summary>
        /// Enables the allowance of objects to be drawn on this layer
        /// </summary>
        public void AllowObjectsOnLayer()
        {
            // Enabling is one-way; nothing here turns AllowObjects back off.
            if (AllowObjects)
                return;

            AllowObjects = true;
        }

        /// <summary>
        /// Gets whether ot not objects can be created on this layer
        /// </summary>
        /// <returns></returns>
        public bool ObjectsAllowed()
        {
            return AllowObjects;
        }



        public override void Attach(object Parent)
        {
            // Any parent that is not a cLayers leaves LayerCollection null.
            LayerCollection = Parent as cLayers;
        }

        /// <summary>
        /// Updates this layer
        /// </summary>
        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Called when the level is drawn
        /// </summary>
        /// <param name="Camera"></param>
        public void Draw(cCamera Camera)
        {
            // Camera.LayerTransform and LayerSpaceBounds are indexed by ItemIndex, so ItemIndex
            // must match this layer's position in the camera's arrays.
            Display.Transform = Camera.LayerTransform[ItemIndex];
            DrawBefore(Display.Transform);

            // With DrawObjectsBeforeTileMap set, all objects go through GameObjects.Draw before
            // the tiles. Otherwise objects are split into one pass before the tiles and one after.
            // LocalLocation is reset to null after each object pass.
            if (AllowObjects)
            {
                if (DrawObjectsBeforeTileMap)
                {
                    Core.GameObjects.Draw(this, ref Camera.LayerSpaceBounds[ItemIndex]);
                    Display.LocalLocation = null;
                }
                else
                {
                    Core.GameObjects.DrawBeforeTiles(this, ref Camera.LayerSpaceBounds[ItemIndex]);
                    Display.LocalLocation = null;
                }
            }

            if (TileMap != null) TileMap.Draw(ref Camera.LayerSpaceBounds[ItemIndex]);

            if (AllowObjects && !DrawObjectsBeforeTileMap)
            {
                Core.GameObjects.DrawAfterTiles(this, ref Camera.LayerSpaceBounds[ItemIndex]);
                Display.LocalLocation = null;
            }

            DrawAfter(Display.Transform);
        }



        /// <summary>
        /// Finds out what tile vertical index the given layer location lies on
        /// </summary>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public int WhatTileRow(int LayerLocationY)
        {
            // Needs a TileMap with a TileSet. The clamps keep the result in 0..Height-1; with
            // TileHeight 16, Y 40 gives row 2 and Y 10000 gives the last row.
            int Row = LayerLocationY / TileMap.TileSet.TileHeight;
            if (Row < 0) return 0;
            if (Row >= TileMap.Height) return TileMap.Height - 1;
            return Row;
        }
        
        /// <summary>
        /// Finds out what tile vertical index the given layer location lies on
        /// </summary>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public int WhatTileRow(float LayerLocationY)
        {
            // The float is truncated toward zero before dividing, so -0.5 maps to row 0.
            return WhatTileRow((int)LayerLocationY);
        }

        /// <summary>
        /// Finds out what tile index the given layer location lies on
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <returns></returns>
        public int WhatTileColumn(int LayerLocationX)
        {
            int Col = LayerLocationX / TileMap.TileSet.TileWidth;
            if (Col < 0) return 0;
            if (Col >= TileMap.Width) return TileMap.Width - 1;
            return Col;
        }

        /// <summary>
        /// Finds out what tile index the given layer location lies on
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <returns></returns>
        public int WhatTileColumn(float LayerLocationX)
        {
            return WhatTileColumn((int)LayerLocationX);
        }

        /// <summary>
        /// Gets the tile on this layer that given layer location occurs on
        /// </summary>
        /// <param name="LayerLocation"></param>
        /// <returns></returns>
        public cTileMapTile GetTile(int LayerLocationX, int LayerLocationY)
        {
            // Both coordinates are clamped, so points off the map return the nearest edge tile.
            return TileMap.Map[WhatTileColumn(LayerLocationX), WhatTileRow(LayerLocationY)];
        }

        /// <summary>
        /// Gets the tile on this layer that given layer location occurs on
        /// </summary>
        /// <param name="LayerLocation"></param>
        /// <returns></returns>
        public cTileMapTile GetTile(float LayerLocationX, float LayerLocationY)
        {
            return TileMap.Map[WhatTileColumn(LayerLocationX), WhatTileRow(LayerLocationY)];
        }


        /// <summary>
        /// Quickly determines whether a tile that the given layer location exists on is solid or not
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public bool IsTileSolid(int LayerLocationX, int LayerLocationY, bool FromAbove = false)
        {
            int i = LayerLocationX / TileMap.TileSet.TileWidth;
            int j = LayerLocationY / TileMap.TileSet.TileHeight;
            // Unlike the row and column checks below, anything outside the map counts as solid
            // here. Division truncates toward zero, so X from -1 to -(TileWidth-1) still lands in
            // column 0 and is not treated as outside.
            if (i < 0 || i >= TileMap.Width || j < 0 || j >= TileMap.Height) return true;

            if (TileMap.Map[i, j].TileID != cTileMap.BLANK_TILE)
            {
                eTileSolidity s = TileMap.TileSet.TileList[TileMap.Map[i, j].TileID].Solidity;
                // A OneWayTop tile counts only when FromAbove is set and Y is within the tile's
                // top two pixels. With TileHeight 16 and j = 3, that means Y is 48 or 49.
                if (s == eTileSolidity.Solid || (FromAbove && s == eTileSolidity.OneWayTop && LayerLocationY <= (j * TileMap.TileSet.TileHeight + 1)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether any of the tiles inside the two horizontal points are solid
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public bool IsTileRowSolid(float LayerLocationY, float LayerLocationX1, float LayerLocationX2, bool FromAbove = false)
        {
            int j = (int)LayerLocationY / TileMap.TileSet.TileHeight;
            int i1 = (int)LayerLocationX1 / TileMap.TileSet.TileWidth;
            int i2 = (int)LayerLocationX2 / TileMap.TileSet.TileWidth;
            // Out-of-range rows count as non-solid here, the opposite of IsTileSolid. After
            // clamping, a span entirely left or right of the map leaves i1 > i2, and the loop does
            // not run.
            if (j < 0 || j >= TileMap.Height) return false; // assume it's non-solid if the row is out of bounds
            if (i1 < 0) i1 = 0; // assume it's non-solid if partially within bounds
            if (i2 >= TileMap.Width) i2 = TileMap.Width - 1;

            for (int i = i1; i <= i2; i++)
            {
                if (TileMap.Map[i, j].TileID != cTileMap.BLANK_TILE)
                {
                    eTileSolidity s = TileMap.TileSet.TileList[TileMap.Map[i, j].TileID].Solidity;
                    if (s == eTileSolidity.Solid || (FromAbove && s == eTileSolidity.OneWayTop && LayerLocationY <= (j * TileMap.TileSet.TileHeight + 1)))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether any of the tiles are solid above or below
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public bool IsTileRowSolidAtAll(float LayerLocationY, float LayerLocationX1, float LayerLocationX2)
        {
            int j = (int)LayerLocationY / TileMap.TileSet.TileHeight;
            int i1 = (int)LayerLocationX1 / TileMap.TileSet.TileWidth;
            int i2 = (int)LayerLocationX2 / TileMap.TileSet.TileWidth;
            if (j < 0 || j >= TileMap.Height) return false; // assume it's non-solid if the row is out of bounds
            if (i1 < 0) i1 = 0; // assume it's non-solid if partially within bounds
            if (i2 >= TileMap.Width) i2 = TileMap.Width - 1;

            for (int i = i1; i <= i2; i++)
            {
                if (TileMap.Map[i, j].TileID != cTileMap.BLANK_TILE)
                {
                    eTileSolidity s = TileMap.TileSet.TileList[TileMap.Map[i, j].TileID].Solidity;
                    // Any solidity other than None counts, including OneWayTop, whatever the
                    // position or direction.
                    if (s != eTileSolidity.None) return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Figures out if any tiles given boundaries overap and are solid
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public bool IsTileColumnSolid(float LayerLocationX, float LayerLocationY1, float LayerLocationY2)
        {
            int i = (int)LayerLocationX / TileMap.TileSet.TileWidth;
            int j1 = (int)LayerLocationY1 / TileMap.TileSet.TileHeight;
            int j2 = (int)LayerLocationY2 / TileMap.TileSet.TileHeight;
            if (i < 0 || i >= TileMap.Width) return false; // assume it's non-solid if the row is out of bounds
            if (j1 < 0) j1 = 0; // assume it's non-solid if partially within bounds
            if (j2 >= TileMap.Height) j2 = TileMap.Height - 1;

            for (int j = j1; j <= j2; j++)
            {
                if (TileMap.Map[i, j].TileID != cTileMap.BLANK_TILE)
                {
                    eTileSolidity s = TileMap.TileSet.TileList[TileMap.Map[i, j].TileID].Solidity;
                    // Only fully Solid tiles count; OneWayTop is ignored in vertical spans.
                    if (s == eTileSolidity.Solid) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Figures out if any tiles here lay inside the specified boundaries and are solid
        /// </summary>
        /// <param name="LayerLocationX"></param>
        /// <param name="LayerLocationY"></param>
        /// <returns></returns>
        public bool AreOverlappedTilesSolid(float LayerLocationX1, float LayerLocationY1, float LayerLocationX2, float LayerLocationY2, bool FromAbove = false)
        {
            int i1 = (int)LayerLocationX1 / TileMap.TileSet.TileWidth;
            int i2 = (int)LayerLocationX2 / TileMap.TileSet.TileWidth;
            int j1 = (int)LayerLocationY1 / TileMap.TileSet.TileHeight;
            int j2 = (int)LayerLocationY2 / TileMap.TileSet.TileHeight;
            // Both axes are clamped and nothing returns early. A box wholly outside the map leaves
            // an empty range, so the method returns false.
            if (i1 < 0) i1 = 0;
            if (i2 >= TileMap.Width) i2 = TileMap.Width - 1;
            if (j1 < 0) j1 = 0; // assume it's non-solid if partially within bounds
            if (j2 >= TileMap.Height) j2 = TileMap.Height - 1;

            for (int j = j1; j <= j2; j++)
            {
                for (int i = i1; i <= i2; i++)
                {
                    if (TileMap.Map[i, j].TileID != cTileMap.BLANK_TILE)
                    {
                        eTileSolidity s = TileMap.TileSet.TileList[TileMap.Map[i, j].TileID].Solidity;
                        // The OneWayTop test here compares the box top with the tile top, with no
                        // one-pixel allowance, unlike IsTileSolid and IsTileRowSolid.
                        if (s == eTileSolidity.Solid || (FromAbove && s == eTileSolidity.OneWayTop && LayerLocationY1 <= (j * TileMap.TileSet.TileHeight)))
                            return true;
                    }
                }
            }

            return false;
        }
    }
    
    
    
    /// <summary>
    /// A container that holds the current layer information
    /// </summary>
    public class cTileMap
    {
        /// <summary>
        /// A special designation in the Map array to represent a blank tile
        /// </summary>
        public const ushort BLANK_TILE = 65535;



        /// <summary>
        /// The layer this tilemap is attached to
        /// </summary>
        public cLayer Layer;

        /// <summary>
        /// The tileset this level uses.
        /// </summary>
        public cTileSet TileSet;

        /// <summary>
        /// The width (in tiles) of this layer
        /// </summary>
        public int Width { get { return Map.GetLength(0); } }

        /// <summary>
        /// The height (in tiles) of this layer
        /// </summary>
        public int Height { get { return Map.GetLength(1); } }



        /// <summary>
        /// If set, the shader this tilemap renders itself with
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Effect CustomEffect;
        public object CustomData; // A custom data to attach to this map

        /// <summary>
        /// The map to render from
        /// </summary>
        public cTileMapTile[,] Map;

        /// <summary>
        /// A delegate event which gets called before the object is drawn
        /// </summary>
        public dOnDrawBefore OnDrawBefore;

        /// <summary>
        /// A delegate event which gets called after the object is drawn
        /// </summary>
        public dOnDrawAfter OnDrawAfter;

        /// <summary>
        /// Whether or not the screen should be rendered back to the original render
        /// target, once this tilemap is done drawing
        /// </summary>
        public bool RenderToBackBuffer = true;



        /// <summary>
        /// Gets the tile on this map at the specified tile location
        /// </summary>
        /// <param name="TileX"></param>
        /// <param name="TileY"></param>
        /// <returns></returns>
        public cTileMapTile GetTile(int TileX, int TileY)
        {
            // Out-of-range coordinates return a blank tile instead of throwing, unlike
            // cLayer.GetTile, which clamps to the nearest edge tile.
            if (TileX < 0 || TileX >= Width || TileY < 0 || TileY >= Height)
                return new cTileMapTile(BLANK_TILE);
            return Map[TileX, TileY];
        }
        





        /// <summary>
        /// Draws the tile map
        /// </summary>
        /// <param name="ViewBounds">The area you want to draw - for the TileMap to determine which sections to render</param>
        public void Draw(ref Rect2D ViewBounds)
        {
            Rect2D Bounds = ViewBounds;
            // Saved before the offscreen path shifts Display.Transform.
            cTransform PrevTransform = Display.Transform;

            // Unlike SimpleItem, this always passes the default transform and passes CustomData as
            // is, which may be null.
            if (OnDrawBefore != null) OnDrawBefore(cTransform.Default, CustomData); // If there's some kind of render override

            if (CustomEffect != null)
            {
                // We need to render all this into an offscreen rendertarget, so prepare alll that here
                Display.EndDrawing();
                Display.SwapRenderTargets();
                Display.Device.Clear(Color.Transparent);

                // The view is widened by the secondary buffer margin on every side, scaled by the
                // target scale. With a margin of 8 and scale 2, X and Y move back by 16 and W and
                // H grow by 32.
                Bounds = new Rect2D(Bounds.X - Display.SecondaryRenderTargetBufferSize * Display.TargetScaleX, Bounds.Y - Display.SecondaryRenderTargetBufferSize * Display.TargetScaleY,
                    Bounds.W + (Display.SecondaryRenderTargetBufferSize * 2 * Display.TargetScaleX), Bounds.H + (Display.SecondaryRenderTargetBufferSize * 2 * Display.TargetScaleY));
                
                Display.BeginDrawing();

                // Offsets the transform by the same scaled margin that was added to Bounds.
                // PrevTransform puts it back at the end of this path.
                Display.Transform = Display.Transform.Move(-Display.SecondaryRenderTargetBufferSize * Display.TargetScaleX, -Display.SecondaryRenderTargetBufferSize * Display.TargetScaleY);
            }


            int i, j, i2, j2, TileI, TileJ;
            cTransform Transform = cTransform.Default;
            cTile Tile;
            bool TempHorzFlip, TempVertFlip;

            // Integer division truncates toward zero, so one is subtracted for negative
            // coordinates to round down instead. With TileWidth 16, X = -5 gives -1 rather than 0.
            // At an exact negative multiple such as -16 it gives -2, which only adds one extra
            // column.
            i = (int)Bounds.X / TileSet.TileWidth - (Bounds.X < 0 ? 1 : 0);
            j = (int)Bounds.Y / TileSet.TileHeight - (Bounds.Y < 0 ? 1 : 0);
            i2 = (int)(Bounds.X + Bounds.W) / TileSet.TileWidth - ((Bounds.X + Bounds.W) < 0 ? 1 : 0);
            j2 = (int)(Bounds.Y + Bounds.H) / TileSet.TileHeight - ((Bounds.Y + Bounds.H) < 0 ? 1 : 0);
            // Without clamping, i and j may be negative or past the map, and the wrap below
            // repeats the map. Layers that allow objects are always clamped, so they never repeat
            // here.
            if (Layer.ObjectsAllowed() || !Layer.RepeatX) // If objects are on this layer, always enforce the out-of-bounds so the bounds checking logic doesn't have to cover this
            {
                if (i < 0) i = 0;
                if (i2 >= Width) i2 = Width - 1;
            }
            if (Layer.ObjectsAllowed() || !Layer.RepeatY)
            {
                if (j < 0) j = 0;
                if (j2 >= Height) j2 = Height - 1;
            }


            // y1 and x1 are the pixel origins of the current tile, advanced by one tile size per
            // step rather than recomputed.
            int y = j, y1 = j * TileSet.TileHeight;
            while (y <= j2)
            {
                int x = i, x1 = i * TileSet.TileWidth;
                while (x <= i2)
                {
                    // C# % keeps the dividend's sign, so negative columns are wrapped by hand.
                    // With Width 10, x = -1 gives 9, x = -10 gives 0, and x = -11 gives 9 again.
                    TileI = (x < 0 ? ((x + 1) % Width) - 1 + Width : (x % Width));
                    TileJ = (y < 0 ? ((y + 1) % Height) - 1 + Height : (y % Height));

                    if (Map[TileI, TileJ].TileID != BLANK_TILE)
                    {
                        Tile = TileSet.TileList[Map[TileI, TileJ].TileID];
                        TempHorzFlip = Map[TileI, TileJ].HorzFlip;
                        TempVertFlip = Map[TileI, TileJ].VertFlip;
                        Transform.Origin = new Vector2(x1, y1);

                        Display.DrawQuad(Transform, TempHorzFlip, TempVertFlip, TileSet.Atlas, new Rectangle(Tile.X, Tile.Y, TileSet.TileWidth, TileSet.TileHeight), null);
                    }

                    x++;
                    x1 += TileSet.TileWidth;
                }
                y++;
                y1 += TileSet.TileHeight;
            }



            if (CustomEffect != null)
            {
                // Finish rendering and reset it to the original target
                Display.EndDrawing();
                Display.SwapRenderTargets();



                // Set only if the effect declares this parameter. Each component is a ratio to the
                // layer's pixel size; for example, Bounds.X 320 on a layer 640 wide gives 0.5.
                // Layer.Size must therefore be nonzero here.
                if (CustomEffect.Parameters["LayerUVOffset"] != null)
                    CustomEffect.Parameters["LayerUVOffset"].SetValue(
                        new Vector4(Bounds.X / Layer.Size.X, Bounds.Y / Layer.Size.Y, 
                            Bounds.W / Layer.Size.X, Bounds.H / Layer.Size.Y));

                Display.BeginDrawing();
                // The transform is restored before merging, so the merge and everything after it
                // draw in the original transform.
                Display.Transform = PrevTransform;
                // With RenderToBackBuffer false, the offscreen result is not merged here.
                if (RenderToBackBuffer) Display.MergeSecondRenderTarget(CustomEffect);
            }

            if (OnDrawAfter != null) OnDrawAfter(cTransform.Default, CustomData);
        }
    }

    /// <summary>
    /// An entry in a tilemap
    /// </summary>
    public struct cTileMapTile
    {
        public cTileMapTile(ushort TileID)
        {
            this.TileID = TileID;
            HorzFlip = false;
            VertFlip = false;
        }
        public static cTileMapTile Blank = new cTileMapTile(cTileMap.BLANK_TILE);
        public ushort TileID;
        public bool HorzFlip, VertFlip;
    }
}
