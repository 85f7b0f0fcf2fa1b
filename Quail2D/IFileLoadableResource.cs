namespace Quail2D
{
   /// <summary>
   /// A resource that can be loaded from a file stream and unloaded again.
   /// </summary>
   public interface IFileLoadableResource
   {
      /// <summary>
      /// Reads the resource from the given stream.
      /// </summary>
      /// <param name="Stream">File as stream</param>
      /// <returns>Success flag</returns>
      bool LoadFromFile(System.IO.Stream Stream);
      /// <summary>
      /// Unloads the resource.
      /// </summary>
      bool Unload();
   }
}
