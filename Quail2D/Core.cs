/*
 * Static engine hub. Setup creates the camera, level, tile set and game object collections, loads
 * engine settings from storage and sets up the display, and Load then writes the resolved settings
 * back. Each Update smooths the frame time and advances levels, game objects and cameras in that
 * order. Draw clears the viewports and renders the cameras between two optional user hooks. The
 * rest is shared utility: resource loading, an indented text serializer built on reflection for
 * saving objects to a storage container, XML and "key : value" ini parsing, invariant-culture
 * number parsing and random helpers over one shared generator. All state is static, so Setup must
 * run before any member that touches TheGame, the collections or the generator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Quail2D
{
    public class Core
    {
        /// <summary>
        /// Reads and writes the same static field as DesiredFullScreen, so both names always agree.
        /// </summary>
        public static bool FullScreen { get { return DesiredFullScreen; } set { DesiredFullScreen = value; } }
        /// <summary>
        /// The Desired* fields are filled from Engine.ini by LoadEngineSettings; a key that is
        /// present but fails to parse leaves its field at false or 0, because TryParse writes the
        /// default on failure.
        /// </summary>
        public static bool DesiredFullScreen;
        public static bool DesiredVSync;
        public static int DesiredWindowWidth;
        public static int DesiredWindowHeight;
        public static int DesiredFullscreenWidth;
        public static int DesiredFullscreenHeight;

        /// <summary>
        /// Each read-only accessor below stays null until Setup assigns its backing field.
        /// </summary>
        public static Game TheGame { get { return fTheGame; } }
        private static Game fTheGame;
        public static cCameras Cameras { get { return fCameras; } }
        private static cCameras fCameras;
        public static cLevels Levels { get { return fLevels; } }
        private static cLevels fLevels;
        public static cTileSets TileSets { get { return fTileSets; } }
        private static cTileSets fTileSets;
        public static cGameObjects GameObjects { get { return fGameObjects; } }
        private static cGameObjects fGameObjects;
        public static GameTime UpdateTime { get { return fUpdateTime; } }
        private static GameTime fUpdateTime;
        public static GameTime DrawTime { get { return fDrawTime; } }
        private static GameTime fDrawTime;
        /// <summary>
        /// The 60-frame moving average written by Update; Draw overwrites it with the raw
        /// draw-frame time, so its meaning depends on which phase is reading it.
        /// </summary>
        public static float TimeElapsed { get { return fTimeElapsed; } }
        private static float fTimeElapsed;
        /// <summary>
        /// One generator shared by every Random* helper; the SeedRandomGenerator overloads replace
        /// it.
        /// </summary>
        public static Random RandomNumberGenerator { get { return fRandomNumberGenerator; } }
        private static Random fRandomNumberGenerator;
        
        public static String GameName = "";
        public static int TargetWidth = 640;
        public static int TargetHeight = 480;
        public static int SecondaryRenderTargetBufferSize = 50;
        public static Color BackgroundColor = Color.Black;
        public static int NumberOfCollisionSteps = 4;
        public static Point[] TilesToCheck = new Point[20];
        public const float CollisionResponseBias = 0.1f; // how far a game object is pushed clear of a solid tile it ran into

        /// <summary>
        /// Handed unchanged to both draw hooks as their second argument.
        /// </summary>
        public static Object CustomData; 
        public static dOnDrawBefore OnDrawBefore;
        public static dOnDrawAfter OnDrawAfter;

        /// <summary>
        /// While true, Update returns at once, so game logic stops and no frame times are recorded;
        /// Draw still runs.
        /// </summary>
        public static bool Paused;
        
        // For fps smoothing

        public static Queue<float> LastUpdateFrameTimes = new Queue<float>(65);

        // For saving and loading engine settings

        private static bool LoadingEngineSettings;

        /// <summary>
        /// The four volume delegates let a game reroute master volume; every caller here checks for
        /// null, and SaveEngineSettings writes "0" for a missing getter.
        /// </summary>
        public static dGetMasterSongVolume GetMasterSongVolume = new dGetMasterSongVolume(() => { return MasterVolume.MasterSongVolume; }); // Can be null

        public static dGetMasterSoundEffectVolume GetMasterSoundEffectVolume = new dGetMasterSoundEffectVolume(() => { return MasterVolume.MasterSoundEffectVolume; });

        public static dSetMasterSongVolume SetMasterSongVolume = new dSetMasterSongVolume((Value) => { MasterVolume.MasterSongVolume = Value; }); // Can be null

        public static dSetMasterSoundEffectVolume SetMasterSoundEffectVolume = new dSetMasterSoundEffectVolume((Value) => { MasterVolume.MasterSoundEffectVolume = Value; }); // Can be null

        /// <summary>
        /// Must be called first. LoadEngineSettings runs before Display.Setup so the desired window
        /// and fullscreen values are already read from storage when the display is configured.
        /// </summary>
        public static void Setup(Game G)
        {
            fTheGame = G;

            fCameras = new cCameras();
            fLevels = new cLevels();
            fTileSets = new cTileSets();
            fGameObjects = new cGameObjects();
            fRandomNumberGenerator = new Random();

            LoadEngineSettings();
            Display.Setup();
        }

        public static void Initialize()
        {

        }

        /// <summary>
        /// Saves before Display.Load so the file reflects the display state Setup produced;
        /// SaveEngineSettings does nothing if the device does not exist yet.
        /// </summary>
        public static void Load()
        {
            SaveEngineSettings();
            Display.Load();
        }

        public static void Unload()
        {

        }

        /// <summary>
        /// Order matters: camera update flags are reset first, then levels and game objects move,
        /// and cameras update last so they follow where objects ended up this frame.
        /// </summary>
        public static void Update(GameTime T)
        {
            // Returning here also skips storing the GameTime, so UpdateTime keeps the last active
            // frame.
            if(Paused || !TheGame.IsActive) { return; }

            fUpdateTime = T;

            // Average the frame time over the last 60 frames

            LastUpdateFrameTimes.Enqueue((float)Math.Min(T.ElapsedGameTime.TotalSeconds, 0.1f));
            // Each frame time is clamped to 0.1 s and the queue keeps at most 60. Example: 59
            // frames of 0.016 s plus a 0.5 s stall clamped to 0.1 gives (0.944 + 0.1) / 60 ≈
            // 0.0174 s, not a spike.
            if(LastUpdateFrameTimes.Count > 60)
            {
                LastUpdateFrameTimes.Dequeue();
            }
            
            float TimeTotal = 0;
            foreach (float Time in LastUpdateFrameTimes) { TimeTotal += Time; }
            // Divides by the current count, so during the first 60 frames the average is over
            // however many frames exist; the count is at least 1 here because a value was just
            // queued.
            fTimeElapsed = TimeTotal / LastUpdateFrameTimes.Count;

            Cameras.ResetUpdateStatus();
            Levels.Update();
            GameObjects.Update();
            Cameras.Update();
        }

        /// <summary>
        /// Called inside BeginDrawing/EndDrawing with the default transform, before cameras draw,
        /// so hook output appears beneath all camera content.
        /// </summary>
        public static void DrawBefore(cTransform Transform)
        {
            if(OnDrawBefore != null) { OnDrawBefore(Transform, CustomData); }
        }

        public static void DrawAfter(cTransform Transform)
        {
            if(OnDrawAfter != null) { OnDrawAfter(Transform, CustomData); }
        }

        /// <summary>
        /// Uses the raw, unsmoothed draw time for TimeElapsed, unlike Update.
        /// </summary>
        public static void Draw(GameTime T)
        {
            fDrawTime = T;
            fTimeElapsed = (float)T.ElapsedGameTime.TotalSeconds;

            Display.BeginFrame();

            // If the backbuffer is different from the target viewport, clear the entire backbuffer to black, and also clear the viewport
            // to the background color.
            // If the back buffer is the same as the target viewport, just clear the viewport to the background color.

            if(Display.FullViewport.X != Display.TargetViewport.X ||
                Display.FullViewport.Y != Display.TargetViewport.Y ||
                Display.FullViewport.Width != Display.TargetViewport.Width ||
                Display.FullViewport.Height != Display.TargetViewport.Height)
            {
                // When the target viewport is letterboxed inside the back buffer, the whole buffer
                // is cleared to black first, so the bars outside the game area are black whatever
                // BackgroundColor is.
                Display.Device.Viewport = Display.FullViewport;
                Display.Clear(Color.Black);
            }

            Display.Device.Viewport = Display.TargetViewport;
            Display.Clear(BackgroundColor);

            Display.BeginDrawing();

                cTransform Offset = cTransform.Default;
                Display.BlendMode = SpriteBlendMode.AlphaBlend;
                // The clip rectangle is reset both before and after the cameras draw, so the
                // after-hook is never limited by a clip a camera left behind; Transform is
                // likewise reset to the default offset.
                Display.ClipRect = Display.BackBufferRect;
                Core.DrawBefore(Offset);
                Cameras.Draw(Offset);
                Display.ClipRect = Display.BackBufferRect;
                Display.Transform = Offset;
                Core.DrawAfter(Offset);

            Display.EndDrawing();

            Display.EndFrame();
        }

        /// <summary>
        /// Returns null if the title file cannot be opened, if LoadFromFile returns false, or on
        /// any exception; the stream is disposed either way.
        /// </summary>
        public static T LoadResourceFromFile<T>(String FileName) where T : class, IFileLoadableResource, new()
        {
            T NewResource = null;

            try
            {
                using(Stream FileStream = TitleContainer.OpenStream(FileName))
                {
                    NewResource = new T();
                    if(!NewResource.LoadFromFile(FileStream))
                    {
                        NewResource = null;
                    }
                }
            }
            catch
            {
                return null;
            }

            return NewResource;
        }

        /// <summary>
        /// Strips a leading "Content/" (8 characters) and the extension because the content manager
        /// takes extensionless names relative to its root: "Content/Sprites/hero.png" becomes
        /// "Sprites/hero". Any load failure yields null.
        /// </summary>
        public static T LoadResource<T>(String ResourceName) where T : Texture2D
        {
            T Resource = null;

            try
            {
                Resource = TheGame.Content.Load<T>(Path.ChangeExtension(ResourceName.StartsWith("Content/") ? ResourceName.Substring(8, ResourceName.Length - 8) : ResourceName, null));
            }
            catch { }

            return Resource;
        }

        /// <summary>
        /// Same name mapping and null-on-failure behaviour as LoadResource, for types that also
        /// implement IFileLoadableResource.
        /// </summary>
        public static T LoadCustomResource<T>(String ResourceName) where T : class, IFileLoadableResource, new()
        {
            T Resource = null;

            try
            {
                Resource = TheGame.Content.Load<T>(Path.ChangeExtension(ResourceName.StartsWith("Content/") ? ResourceName.Substring(8, ResourceName.Length - 8) : ResourceName, null));
            }
            catch { }

            return Resource;
        }

        /// <summary>
        /// Indentation is one space per depth level; DeserializeObject counts those leading spaces
        /// to rebuild nesting.
        /// </summary>
        private static void SerializeLine(String Line, StringWriter Writer, int Depth)
        {
            Writer.Write(new String(' ', Depth) + Line + "\n");
        }

        /// <summary>
        /// Writes one "Name (kind): value" line per value, recursing into every instance field
        /// (public and non-public) of classes and structs and every array element, with children
        /// one space deeper. Any type other than class, struct, array, int, float, bool or string,
        /// including enums, throws, and SaveObjectToStorage turns that into false.
        /// </summary>
        private static void SerializeObject(Type Type, object Object, StringWriter Writer, String Name = "Root", int Depth = 0) //throws Exception
        {
            // A null of any reference type, arrays and strings included, is written as "Name
            // (null):" with no children.
            if(Object == null)
            {
                SerializeLine(Name + " (null):", Writer, Depth);
                return;
            }

            // null is a special case ok

            bool IsStruct = Type.IsValueType && !Type.IsPrimitive && !Type.IsEnum; // primitive here means struct is not a basic type, not that it's not an object

            // Strings are reference types but are excluded here so they fall through to the
            // primitive branch and are written inline.
            if((Type.IsClass && !Type.IsArray && Type != typeof(String)) || IsStruct)
            {
                SerializeLine(Name + (IsStruct ? " (struct):" : " (class):"), Writer, Depth);

                FieldInfo[] Fields = Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public); // Will return everything

                foreach (FieldInfo FieldInformation in Fields)
                {
                    SerializeObject(FieldInformation.FieldType, FieldInformation.GetValue(Object), Writer, FieldInformation.Name, Depth + 1);
                }
            }
            else if(Type.IsArray)
            {
                Type ElementType = Type.GetElementType(); // get element type from the object
                int Length = (Object as Array).Length;
                // The length goes into the header, for example "Items (array[12]):", so the reader
                // can allocate the array before reading elements, which are named by index.
                SerializeLine(Name + String.Format(" (array[{0}]):", Length), Writer, Depth);

                for(int i = 0; i < (Object as Array).Length; i++)
                {
                    SerializeObject(ElementType, (Object as Array).GetValue(i), Writer, i.ToString(), Depth + 1);
                }
            }
            else if(Type.IsPrimitive || Type == typeof(String))
            {
                if(Type == typeof(int))
                {
                    SerializeLine(Name + " (int): " + Object.ToString(), Writer, Depth);
                }
                else if(Type == typeof(float))
                {
                    SerializeLine(Name + " (float): " + Object.ToString(), Writer, Depth);
                }
                else if(Type == typeof(bool))
                {
                    SerializeLine(Name + " (bool): " + Object.ToString(), Writer, Depth);
                }
                else if(Type == typeof(String))
                {
                    // Replace \\ with \\\\, then \n with \\n

                    SerializeLine(Name + " (string): " + Object.ToString().Replace(@"\", @"\\").Replace("\n", @"\n"), Writer, Depth);
                }
                else
                {
                    throw new Exception(); // will be caught by the save function anyway
                }
            }
            else
            {
                throw new Exception(); // will be caught by the save function anyway
            }
        }

        /// <summary>
        /// Reads one line and applies it to the object on top of ParentStack, which holds the chain
        /// of containers being filled with the outermost at the bottom. Depth n means the line
        /// belongs to the container at stack position n + 1. Class, struct and array entries push a
        /// new container and keep calling this method until the stack shrinks back, so a single
        /// call on the root consumes the whole nested block.
        /// </summary>
        private static void DeserializeObject(Stack<Object> ParentStack, StringReader Reader)
        {
            String Line;

            // Break out means save and close the object
            // Break nothing means clear to the top of the stack

            if((Line = Reader.ReadLine()) == null || Line == "") // end of object
            {
                while(ParentStack.Count > 1) ParentStack.Pop();
                // End of input or a blank line pops everything except the bottom entry; that drops
                // the count below each open loop's StackCount, so every nested read loop exits in
                // turn.
                return;
            }

            // First count the depth:

            int Depth;

            for(Depth = 0; Depth < Line.Length && Line[Depth] == ' '; Depth++);

            // Depth is the number of leading spaces; "  Score (int): 5" gives depth 2 and the line
            // "Score (int): 5".
            Line = Line.Substring(Depth);
            
            // Use colon separator to separate variable name and variable

            int ColonIndex = Line.IndexOf(':');

            if(ColonIndex < 0) { throw new Exception(); }
            
            // Only the first colon separates key from value, so string values may contain colons;
            // a single space after the colon is dropped because SerializeObject writes ": " before
            // inline values.
            String[] Values = new String[]{ Line.Substring(0, ColonIndex), Line.Substring(ColonIndex + 1).StartsWith(" ") ? Line.Substring(ColonIndex + 2) : Line.Substring(ColonIndex + 1) }; // key and value

            // Split the key

            String[] Data = Values[0].Split(' ');

            // The key must be exactly "Name (kind)"; field names and indices contain no spaces,
            // and kind markers such as "(array[3])" contain none either.
            if(Data.Length != 2) { throw new Exception(); }

            // clear down to the next level

            while(Depth + 1 < ParentStack.Count) ParentStack.Pop();

            object Parent = ParentStack.Peek();
            Type ParentType = Parent.GetType();


            if((ParentType.IsClass && !ParentType.IsArray) || (ParentType.IsValueType && !ParentType.IsPrimitive && !ParentType.IsEnum)) // ParentObject is an object
            {
                // Lookup by the serialized field name; a name with no matching field is skipped.
                FieldInfo Field = ParentType.GetField(Data[0], BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

                // If field is null it must be something that was removed later 

                if(Field == null) { return; }

                if(Data[1] == "(null)" && Field.FieldType.IsClass)
                {
                    Field.SetValue(Parent, null);
                    return;
                }
                else if(Data[1].StartsWith("(array") && Field.FieldType.IsArray)
                {
                    // "(array[12])" has 11 characters; skipping the 7 of "(array[" and the
                    // trailing "])" leaves "12".
                    int Length = int.Parse(Data[1].Substring(7, Data[1].Length - 9));

                    if(Length < 0) { throw new Exception(); }

                    Array NewArray = Array.CreateInstance(Field.FieldType.GetElementType(), Length);

                    ParentStack.Push(NewArray);

                    int StackCount = ParentStack.Count;
                    
                    // Stays here while the new array is on top of the stack; the first line at
                    // this depth or shallower, or the end of input, pops it and ends the loop.
                    while(ParentStack.Count == StackCount)
                    {
                        DeserializeObject(ParentStack, Reader);
                    }

                    // The field is assigned only after all children are read. For a struct this
                    // order matters: the filled boxed copy is what gets stored, so its values
                    // reach the parent.
                    Field.SetValue(Parent, NewArray);

                    return;
                }
                else if((Data[1] == "(class)" && Field.FieldType.IsClass && !Field.FieldType.IsArray && Field.FieldType != typeof(String)) ||
                    (Data[1] == "(struct)" && Field.FieldType.IsValueType && !Field.FieldType.IsPrimitive && !Field.FieldType.IsEnum))
                {
                    // Needs a parameterless constructor for classes; fields the text does not
                    // mention keep whatever that constructor set.
                    Object NewObject = Activator.CreateInstance(Field.FieldType);

                    ParentStack.Push(NewObject);

                    int StackCount = ParentStack.Count;
                    
                    while(ParentStack.Count == StackCount)
                    {
                        DeserializeObject(ParentStack, Reader);
                    }

                    Field.SetValue(Parent, NewObject);

                    return;
                }
                else if(Data[1] == "(int)" && Field.FieldType == typeof(int))
                {
                    // Inline values must match the field's declared type exactly; a kind or type
                    // mismatch reaches the throw below and fails the whole load.
                    Field.SetValue(Parent, int.Parse(Values[1]));

                    return;
                }
                else if(Data[1] == "(float)" && Field.FieldType == typeof(float))
                {
                    Field.SetValue(Parent, float.Parse(Values[1]));

                    return;
                }
                else if(Data[1] == "(bool)" && Field.FieldType == typeof(bool))
                {
                    Field.SetValue(Parent, bool.Parse(Values[1]));

                    return;
                }
                else if(Data[1] == "(string)" && Field.FieldType == typeof(String))
                {
                    // Replace \n with a newline, then \\ with \

                    Field.SetValue(Parent, Values[1].Replace(@"\n", "\n").Replace(@"\\", @"\"));

                    return;
                }
                else
                {
                    throw new Exception();
                }
            }
            else if(ParentType.IsArray)
            {
                Type ElementType = ParentType.GetElementType();

                // Array elements are keyed by their index, range-checked against the length
                // allocated from the header.
                int ElementIndex = int.Parse(Data[0]);
                Array ParentArray = Parent as Array;

                if(ElementIndex < 0 || ElementIndex >= ParentArray.Length)
                {
                    throw new Exception();
                }

                if(Data[1] == "(null)" && ElementType.IsClass)
                {
                    ParentArray.SetValue(null, ElementIndex);

                    return;
                }
                else if(Data[1].StartsWith("(array") && ElementType.IsArray)
                {
                    int Length = int.Parse(Data[1].Substring(7, Data[1].Length - 9));

                    if(Length < 0) { throw new Exception(); }

                    Array NewArray = Array.CreateInstance(ElementType.GetElementType(), Length);

                    ParentStack.Push(NewArray);

                    int StackCount = ParentStack.Count;

                    while(ParentStack.Count == StackCount)
                    {
                        DeserializeObject(ParentStack, Reader);
                    }

                    ParentArray.SetValue(NewArray, ElementIndex);

                    return;
                }
                else if((Data[1] == "(class)" && ElementType.IsClass && ElementType != typeof(String)) ||
                        (Data[1] == "(struct)" && ElementType.IsValueType && !ElementType.IsPrimitive && !ElementType.IsEnum))
                {
                    Object NewObject = Activator.CreateInstance(ElementType);

                    ParentStack.Push(NewObject);

                    int StackCount = ParentStack.Count;
                    
                    while(ParentStack.Count == StackCount)
                    {
                        DeserializeObject(ParentStack, Reader);
                    }

                    ParentArray.SetValue(NewObject, ElementIndex);

                    return;
                }
                else if(Data[1] == "(int)" && ElementType == typeof(int))
                {
                    ParentArray.SetValue(int.Parse(Values[1]), ElementIndex);

                    return;
                }
                else if(Data[1] == "(float)" && ElementType == typeof(float))
                {
                    ParentArray.SetValue(float.Parse(Values[1]), ElementIndex);

                    return;
                }
                else if(Data[1] == "(bool)" && ElementType == typeof(bool))
                {
                    ParentArray.SetValue(bool.Parse(Values[1]), ElementIndex);
                    
                    return;
                }
                else if(Data[1] == "(string)" && ElementType == typeof(String))
                {
                    ParentArray.SetValue(Values[1].Replace(@"\n", "\n").Replace(@"\\", @"\"), ElementIndex);

                    return;
                }
                else
                {
                    throw new Exception();
                }
            }
            else
            {
                // Why is there a field under an object that isn't an array or object?

                throw new Exception();
            }
        }

        /// <summary>
        /// Gives the root object a field literally named "Root", matching SerializeObject's default
        /// name, so the first line is resolved like any other field.
        /// </summary>
        private class ObjectDeserializationWrapper<T> where T : class, new()
        {
            public T Root;
        }
        
        /// <summary>
        /// Writes the serialized text to file Name in the "SavedObjects" container; returns false
        /// if serialization throws or the storage write fails.
        /// </summary>
        public static bool SaveObjectToStorage<T>(String Name, T Object) where T : class, new()
        {
            using(StringWriter Writer = new StringWriter())
            {
                try
                {
                    SerializeObject(typeof(T), Object, Writer); // Root will be added here
                }
                catch
                {
                    return false;
                }

                if(!SaveTextToStorage("SavedObjects", Name, Writer.ToString()))
                {
                    return false;
                }

                return true; 
            }
        }

        /// <summary>
        /// Object is null whenever false is returned: missing file, a root written as null, or any
        /// parse exception.
        /// </summary>
        public static bool LoadObjectFromStorage<T>(String Name, out T Object) where T : class, new()
        {
            Object = null;

            String Text = ReadTextFromStorage("SavedObjects", Name);
            
            if(Text == null) { return false; }

            using(StringReader Reader = new StringReader(Text))
            {
                try
                {
                    ObjectDeserializationWrapper<T> Wrapper = new ObjectDeserializationWrapper<T>();

                    Stack<Object> ParentStack = new Stack<Object>();

                    Wrapper.Root = null; // Should already be null but let's be sure.

                    ParentStack.Push(Wrapper);

                    // One call reads the entire text, because the root's class line loops over all
                    // its descendants before returning.
                    DeserializeObject(ParentStack, Reader);
                    
                    if(Wrapper.Root == null)
                    {
                        return false;
                    }

                    Object = Wrapper.Root;
                }
                catch
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Returns null if reading fails, because GetString then receives null and throws, and that
        /// is caught here.
        /// </summary>
        public static String ReadTextFromStorage(String ContainerName, String FilePath)
        {
            try
            {
                return Encoding.UTF8.GetString(ReadBytesFromStorage(ContainerName, FilePath));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Each call blocks on the storage device selector and then on opening the container; any
        /// failure, including a missing file, returns null. The whole file is read in one Read call
        /// into a buffer of its full length.
        /// </summary>
        public static byte[] ReadBytesFromStorage(String ContainerName, String FilePath)
        {
            try
            {
                IAsyncResult AsyncResult;
                StorageDevice Device;

                AsyncResult = StorageDevice.BeginShowSelector(null, null);
                AsyncResult.AsyncWaitHandle.WaitOne();
                Device = StorageDevice.EndShowSelector(AsyncResult);
                AsyncResult.AsyncWaitHandle.Close();

                AsyncResult = Device.BeginOpenContainer(ContainerName, null, null);
                AsyncResult.AsyncWaitHandle.WaitOne();
                using(StorageContainer Container = Device.EndOpenContainer(AsyncResult))
                {
                    AsyncResult.AsyncWaitHandle.Close();

                    using(Stream FileStream = Container.OpenFile(FilePath, System.IO.FileMode.Open))
                    {
                        byte[] ReceiveBytes = new byte[FileStream.Length];
                        FileStream.Read(ReceiveBytes, 0, ReceiveBytes.Length);

                        return ReceiveBytes;
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Text is stored as UTF-8 with no byte order mark, which ReadTextFromStorage decodes back.
        /// </summary>
        public static bool SaveTextToStorage(String ContainerName, String FilePath, String Text)
        {
            return SaveBytesToStorage(ContainerName, FilePath, Encoding.UTF8.GetBytes(Text));
        }

        public static bool SaveBytesToStorage(String ContainerName, String FilePath, byte[] Data)
        {
            StorageContainer Container = null;

            try
            {
                IAsyncResult AsyncResult;
                StorageDevice Device;

                AsyncResult = StorageDevice.BeginShowSelector(null, null);
                AsyncResult.AsyncWaitHandle.WaitOne();
                Device = StorageDevice.EndShowSelector(AsyncResult);
                AsyncResult.AsyncWaitHandle.Close();

                AsyncResult = Device.BeginOpenContainer(ContainerName, null, null);
                AsyncResult.AsyncWaitHandle.WaitOne();
                Container = Device.EndOpenContainer(AsyncResult);
                AsyncResult.AsyncWaitHandle.Close();

                // An existing file is deleted before CreateFile, so the new data fully replaces
                // it.
                if(Container.FileExists(FilePath))
                {
                    Container.DeleteFile(FilePath);
                }

                using(Stream FileStream = Container.CreateFile(FilePath))
                {
                    FileStream.Write(Data, 0, Data.Length);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The container is disposed on success and on failure.
                if(Container != null) { Container.Dispose(); }
            }
        }

        /// <summary>
        /// Order: hard-coded default volumes first, then any values from Config/Engine.ini override
        /// them. The flag keeps SaveEngineSettings from writing while values are being applied.
        /// </summary>
        private static void LoadEngineSettings()
        {
            LoadingEngineSettings = true; // Have to do this so when settings are set the current settings won't be saved

            if(SetMasterSongVolume != null)
            {
                SetMasterSongVolume(0.2f); // default initial volumes here. Note that they aren't actually used unless no config values can be found.
            }

            if(SetMasterSoundEffectVolume != null)
            {
                SetMasterSoundEffectVolume(0.3f);
            }

            Dictionary<String, String> Values = null;

            String Text = ReadTextFromStorage("Config", "Engine.ini");

            // A missing or unreadable file leaves Values null, so only the defaults above apply.
            if (Text != null) { Values = ParseIniFile(Text); }

            if(Values != null)
            {
                foreach(KeyValuePair<String, String> Pair in Values)
                {
                    // Unknown keys are ignored. Volumes are applied only when they parse, but a
                    // bad bool or int writes false or 0 straight into its field.
                    switch (Pair.Key)
                    {   
                        case "FullScreen":
                            ParseBool(Pair.Value, out DesiredFullScreen);
                            break;
                        case "VSync":
                            ParseBool(Pair.Value, out DesiredVSync);
                            break;
                        case "WindowWidth":
                            ParseInt(Pair.Value, out DesiredWindowWidth);
                            break;
                        case "WindowHeight":
                            ParseInt(Pair.Value, out DesiredWindowHeight);
                            break;
                        case "FullScreenWidth":
                            ParseInt(Pair.Value, out DesiredFullscreenWidth);
                            break;
                        case "FullScreenHeight":
                            ParseInt(Pair.Value, out DesiredFullscreenHeight);
                            break;
                        case "SongVolume":
                            float SongVolume;
                            if(ParseFloat(Pair.Value, out SongVolume) && SetMasterSongVolume != null)
                            {
                                SetMasterSongVolume(SongVolume);
                            }
                            break;
                        case "EffectVolume":
                            float SoundEffectVolume;
                            if(ParseFloat(Pair.Value, out SoundEffectVolume) && SetMasterSoundEffectVolume != null)
                            {
                                SetMasterSoundEffectVolume(SoundEffectVolume);
                            }
                            break;
                    }
                }
            }

            LoadingEngineSettings = false;
        }

        /// <summary>
        /// Writes the current Display values, not the Core.Desired* fields, with invariant
        /// formatting so ParseBool, ParseInt and ParseFloat read them back on any culture. It
        /// returns early while loading or before a device exists.
        /// </summary>
        public static void SaveEngineSettings()
        {
            if(LoadingEngineSettings) { return; }

            if(Display.Device == null) { return; }

            Dictionary<String, String> Values = new Dictionary<String, String>();
            
            Values["FullScreen"] = Display.IsFullScreen.ToString(CultureInfo.InvariantCulture);
            Values["VSync"] = Display.IsVSync.ToString(CultureInfo.InvariantCulture);
            Values["WindowWidth"] = Display.DesiredWindowWidth.ToString(CultureInfo.InvariantCulture);
            Values["WindowHeight"] = Display.DesiredWindowHeight.ToString(CultureInfo.InvariantCulture);
            Values["FullScreenWidth"] = Display.DesiredFullscreenWidth.ToString(CultureInfo.InvariantCulture);
            Values["FullScreenHeight"] = Display.DesiredFullscreenHeight.ToString(CultureInfo.InvariantCulture);
            Values["SongVolume"] = GetMasterSongVolume != null ? GetMasterSongVolume().ToString(CultureInfo.InvariantCulture) : "0";
            Values["EffectVolume"] = GetMasterSoundEffectVolume != null ? GetMasterSoundEffectVolume().ToString(CultureInfo.InvariantCulture) : "0";

            SaveTextToStorage("Config", "Engine.ini", CreateIniFile(Values));
        }

        /// <summary>
        /// Opens a title file and returns null if it cannot be opened or parsed.
        /// </summary>
        public static cXMLElement ParseXMLFile(String FileName, String RootElementName)
        {
            try
            {
                using(Stream Stream = TitleContainer.OpenStream(FileName))
                {
                    return ParseXMLFile(Stream, RootElementName);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Returns null unless the first element is named RootElementName; any XML exception also
        /// yields null, and the reader is always closed.
        /// </summary>
        public static cXMLElement ParseXMLFile(Stream Stream, String RootElementName)
        {
            XmlReader Reader = null;
            cXMLElement RootElement = null;

            try
            {
                Reader = XmlReader.Create(Stream);

                Reader.MoveToContent();

                while(Reader.NodeType != XmlNodeType.Element)
                {
                    if(!Reader.Read()) { return null; }
                }

                if(Reader.Name != RootElementName) { return null; }

                RootElement = ReadNextXmlElement(Reader, null);
            }
            catch
            {
                // whoa there, bucko! Something went wrong while parsing the file.
                return null;
            }
            finally
            {
                if(Reader != null) { Reader.Close(); }
            }

            return RootElement;
        }

        /// <summary>
        /// Expects the reader on a start element. It copies the attributes, then either steps past
        /// an empty element or walks its subtree, adding child elements and gathering text.
        /// </summary>
        private static cXMLElement ParseXMLElement(XmlReader Reader)
        {
            cXMLElement NewElement = new cXMLElement();

            NewElement.Name = Reader.Name;

            if(Reader.HasAttributes)
            {
                while(Reader.MoveToNextAttribute())
                {
                    NewElement.Attributes[Reader.Name] = Reader.Value;
                }

                // Returns the reader from the last attribute to the element node so IsEmptyElement
                // and ReadSubtree act on the element itself.
                Reader.MoveToElement();
            }

            if(Reader.IsEmptyElement) // no content, just go on to the next one
            {
                Reader.ReadStartElement();
                return NewElement;
            }

            // We need to step into the element before we can read it, a simple read now whould read the next element, including children.

            XmlReader SubTree = null;

            try
            {
                // Reading through a subtree reader confines the child loop to this element;
                // closing it leaves the outer reader on this element's end tag, which the caller's
                // next ReadNextXmlElement then skips.
                SubTree = Reader.ReadSubtree();

                SubTree.ReadStartElement(); // This steps us into our element

                cXMLElement Child;

                while((Child = ReadNextXmlElement(SubTree, NewElement)) != null)
                {
                    NewElement.Children.Elements.Add(Child);
                }
            }
            catch(Exception E)
            {
                throw E;
            }
            finally
            {
                if(SubTree != null) { SubTree.Close(); }
            }

            return NewElement;          
        }

        /// <summary>
        /// Advances to the next start element, appending text nodes met on the way to the parent's
        /// Content; returns null when the reader runs out, which ends the caller's child loop.
        /// </summary>
        private static cXMLElement ReadNextXmlElement(XmlReader Reader, cXMLElement Parent)
        {
            while(Reader.NodeType != XmlNodeType.Element)
            {
                if(Parent != null && Reader.NodeType == XmlNodeType.Text)
                {
                    Parent.Content += Reader.Value;
                }

                if(!Reader.Read()) { return null; } // whoa there, bucko!
            }

            return ParseXMLElement(Reader); // tree has been advanced to the next element, just parse it
        }

        public static Dictionary<String, String> ParseIniFile(String Text)
        {
            return ParseIniFile(Text, null);
        }

        /// <summary>
        /// Each line is split at its first colon into a trimmed key and value; lines without a
        /// colon are skipped, and a repeated key keeps its last value. A null Text throws inside
        /// the try and yields null, as does a missing required key.
        /// </summary>
        public static Dictionary<String, String> ParseIniFile(String Text, String[] RequiredKeys)
        {
            Dictionary<String, String> Values = new Dictionary<String, String>();

            try
            {
                using(StringReader Reader = new StringReader(Text))
                {
                    String Line, Key, Value;
                    int Index;

                    while((Line = Reader.ReadLine()) != null)
                    {
                        Index = Line.IndexOf(':');

                        if(Index != -1)
                        {
                            Key = Line.Substring(0, Index).Trim();
                            Value = Line.Substring(Index + 1).Trim();

                            Values[Key] = Value;
                        }
                    }

                    if(RequiredKeys != null)
                    {
                        foreach(String RequiredKey in RequiredKeys)
                        {
                            if(!Values.ContainsKey(RequiredKey))
                            {
                                Values = null;
                                break;
                            }
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return Values;
        }

        /// <summary>
        /// Writes one "Key : Value" line per pair, the layout ParseIniFile reads back.
        /// </summary>
        public static String CreateIniFile(Dictionary<String, String> Values)
        {
            try
            {
                StringBuilder Result = new StringBuilder();

                foreach(KeyValuePair<String, String> Pair in Values)
                {
                    Result.AppendLine(Pair.Key + " : " + Pair.Value);
                }

                return Result.ToString();
            }
            catch
            {
                return null;
            }
        }

        public static bool ParseInt(String StringForm, out int Result)
        {
            return int.TryParse(StringForm, NumberStyles.Integer, CultureInfo.InvariantCulture, out Result);
        }

        public static bool ParseFloat(String StringForm, out float Result)
        {
            // Invariant culture with thousands separators allowed: "1,000.5" parses as 1000.5.
            return float.TryParse(StringForm, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Result);
        }

        public static bool ParseBool(String StringForm, out bool Result)
        {
            return Boolean.TryParse(StringForm, out Result);
        }

        public static void SeedRandomGenerator()
        {
            fRandomNumberGenerator = new Random();
        }

        public static void SeedRandomGenerator(int Seed)
        {
            fRandomNumberGenerator = new Random(Seed);
        }

        /// <summary>
        /// Next(100) gives 0..99, so 25 is true for 25 of the 100 values, a 25% chance; 0 or less
        /// never passes, and 100 or more always does.
        /// </summary>
        public static bool RandomChance(float PercentChance)
        {
            return RandomNumberGenerator.Next(100) < PercentChance;
        }

        /// <summary>
        /// Scales the percentage by the frame time so it acts as a rate per second: 50 at 0.02 s
        /// becomes 1, a 1% chance this frame.
        /// </summary>
        public static bool RandomFrameChance(float PercentChance)
        {
            return RandomChance(PercentChance * TimeElapsed);
        }

        public static float RandomFloat(float Min, float Max)
        {
            // Result lies in [Min, Max), since NextDouble is below 1.
            return Min + (Max - Min) * (float)RandomNumberGenerator.NextDouble();
        }

        public static float RandomFloatRange(float Min, float Range)
        {
            // Same as RandomFloat, with the upper bound given as Min + Range.
            return Min + Range * (float)RandomNumberGenerator.NextDouble();
        }
    }
}
