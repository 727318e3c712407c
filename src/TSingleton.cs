using UnityEngine;

/// <summary>
/// The first live instance of T becomes the singleton. A later instance destroys its GameObject.
/// </summary>
public class TSingleton<T> : MonoBehaviour where T : TSingleton<T>
{
	public static T singleton;

	protected virtual void Awake()
	{
		if(singleton == null)
		{
			singleton = (T)this;
		}
		else if(singleton != this)
		{
			Destroy(gameObject);
		}
	}

	protected virtual void OnDestroy()
	{
		if(singleton == this)
		{
			singleton = null;
		}
	}
}
