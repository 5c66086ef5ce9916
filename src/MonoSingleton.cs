/*
 * Gives each sealed MonoBehaviour subclass T one shared, lazily found instance. The Instance
 * getter first searches the loaded scene for a T. If none exists, it calls a static method named
 * CreateInstance on T, found by reflection, and throws if that also yields nothing. On first
 * access it can then destroy any other scene copies, and it rejects a T that is not sealed.
 */
using UnityEngine;
using System.Reflection;

//Resharper disable ArangeTypeMemebers
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T> 
{
    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each T has its own lock and
    /// its own cached instance.
    /// </summary>
    private static object initializeLock = new object();
    
    //Access this value at your own risk to avoid double initializing
    private static T instance = default(T);
    public static T Instance
    {
        get
        {
            //Use a Lock Double-check flag to prevent double initialization
            if (instance != null) return instance;
            lock(initializeLock)
            {
                if(instance == null)
                {
                    instance = FindObjectOfType(typeof (T)) as T;

                    if (instance == null)
                    {
                        // The lookup matches public or non-public static methods and invokes the
                        // method with no arguments. A result that is not a T casts to null and
                        // reaches the throw below.
                        var miCreateInstance = typeof (T).GetMethod("CreateInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        if (miCreateInstance != null)
                        {
                            if (miCreateInstance.IsPublic)
                            {
                                Debug.LogError("A Static Public " + typeof (T) + "::CreateInstance method found.  This is an error.  CreateInstance methods should be private.");
                            }
                            instance = (miCreateInstance.Invoke(null, null)) as T;
                        }
                    }
                    
                    if(instance == null)
                    {
                        throw new UnityException("Singleton " + typeof (T) + " Instance not found and creation method not implemented");
                    }

                    // The flag is read from the instance that was found or created, and it
                    // defaults to true.
                    if(instance.enforceSingleton)
                    {
                        instance.EnforceSingleton();
                    }

                    if (!typeof (T).IsSealed)
                    {
                        throw new UnityException(typeof (T) + " inherits from MonoSingleton, but it is not a sealed class.  MonoSingletons must be sealed.");
                    }
                }
            }
            return instance;
        }
    }

    public bool enforceSingleton = true;

    /// <summary>
    /// Destroys the whole game object of every other T in the scene, not just the component. The
    /// instance that calls this is kept.
    /// </summary>
    private void EnforceSingleton()
    {
        var instances = FindObjectsOfType(typeof (T)) as T[];
        int numInstances = instances.Length;

        if (numInstances > 1)
        {
            Debug.LogError(string.Format("Multiple Instance of type {0} detected.  Destroying copies.", typeof (T)));
            for (var i = 0; i < numInstances; i++)
            {
                if (instances[i] == this) continue;
                Destroy(instances[i].gameObject);
            }
        }
    }
}
