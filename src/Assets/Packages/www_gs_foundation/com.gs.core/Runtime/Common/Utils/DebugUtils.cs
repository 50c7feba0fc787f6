using UnityEngine;

namespace Core
{
  /// <summary>
  /// Provides useful methods for debugging.
  /// </summary>
  public static class DebugUtils
  {
    /// <summary>
    /// Logs a failure and returns false if the given object is null.
    /// Otherwise, returns true.
    /// </summary>
    /// <param name="checkObject">The object to check.</param>
    /// <param name="category">Category.</param>
    /// <param name="failureMessage">The failure message to log if the object is null.</param>
    /// <returns>True if the object is not null, false otherwise.</returns>
    public static bool CheckNull(System.Object checkObject, string category, string failureMessage)
    {
      // Logster.LogError reports its immediate caller, so the location shown in the log is this
      // method, not the code that called CheckNull.
      if (checkObject == null)
      {
        Logster.LogError(category, "NCF : " + failureMessage);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Given a Unity Game Object, it returns its full path based on its parent game objects
    /// </summary>
    /// <returns>
    /// Path of the form root/obj0/obj1/obj2/obj3
    /// </returns>
    /// <param name="gObj">
    /// The game object whose full path is to be determined
    /// </param>
    public static string GetGameObjectPath(GameObject gObj)
    {
      StringList path = new StringList();

      Transform currentTransform = gObj.transform;
      // Walks from the object up to its root, so names are collected child first and reversed
      // below.
      while(currentTransform != null)
      {
        path.Add(currentTransform.name);
        currentTransform = currentTransform.parent;
      }

      path.Reverse();
      string fullPathAsString = string.Empty;
      foreach(string path_object in path)
      {
        fullPathAsString += path_object + "/";
      }

      // Drops the trailing slash. For "b" parented under "a" the result is "a/b".
      fullPathAsString 	= fullPathAsString.Remove(fullPathAsString.Length - 1, 1);
      return fullPathAsString;
    }
  }
}
