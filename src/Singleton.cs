/*
 * Finds the single scene object of type T the first time Instance is read, caches it, and clears
 * the cache when the component is destroyed.
 */
using UnityEngine;

internal class Singleton
{
}

// Use for objects which have a single instance in the scene
public class Singleton<T> : MonoBehaviour where T : UnityEngine.Object
{
  public static T Instance
  {
    get
    {
      // Asserts exactly one object exists. IsValid stays false until Instance is first read and
      // becomes false again after OnDestroy.
      if (null == instance)
      {
        UnityEngine.Object[] objects = FindObjectsOfType( typeof( T ) );
        DebugUtils.Assert( 1 == objects.Length, "Singleton of type {0} have {1} instances!", typeof(T), objects.Length );
        instance = objects[0] as T;
        isValid = true;
      }
      return instance;
    }
  }

	public static bool IsValid
	{ get { return isValid; } }

  protected void Awake()
  {
  }

  protected void OnDestroy()
  {
	  Debug.Log( string.Format( "Deleted singleton of type {0}", typeof(T) ) );
	  instance = null;
	  isValid = false;
  }

  private static T instance;
	private static bool isValid = false;
}
