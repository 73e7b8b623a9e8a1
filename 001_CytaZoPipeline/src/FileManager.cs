/*
 * Static file access that forwards every call to a replaceable IFileManager. The default reads
 * embedded resources only.
 */
namespace CytaZo.Pipeline {
  public static class FileManager {

    /// <summary>
    /// The default implementation throws on RootPath and Save, so those calls need a different
    /// implementation installed through Use first.
    /// </summary>
    private static IFileManager s_fileManager = new FileManagerEmbedded();

    /// <summary>
    /// Affects only calls made after it. Passing null throws at GetType before the field is
    /// changed.
    /// </summary>
    public static void Use(IFileManager customFileManager) {
      Logger.Log($"Using FileManager of type {customFileManager.GetType().Name} ");
      s_fileManager = customFileManager;
    }

    public static string RootPath { get { return s_fileManager.RootPath; } }

    public static string Load(string path) {
      return s_fileManager.Load(path);
    }

    public static void Save(string path, string content) {
      s_fileManager.Save(path, content);
    }
  }
}
