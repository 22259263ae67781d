using UnityEngine;
/// <summary>
/// Inheriting from this type creates a monobehaviour that is considered a singleton.
/// </summary>
public abstract class SingletonMonobehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;
    public static T Instance
    {
        get
        {
            // Unity's null check also treats a destroyed instance as null, so the getter searches
            // again. If no object exists, it returns null and searches again on the next access.
            if (instance == null)
            {
                instance = GameObject.FindObjectOfType<T>();
            }
            return instance;
        }
    }

}
