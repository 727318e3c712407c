// Stand-in for the Unity engine: only the members the wrapper, the example and the tests call.
// There are no frames here: a GameObject sends its messages at once and a coroutine runs through
// when it is started.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;

using SkiaSharp;

namespace UnityEngine
{
	public class Object
	{
		private bool m_bDestroyed;

		public static implicit operator bool(Object cObject)
		{
			return !ReferenceEquals(cObject, null) && !cObject.m_bDestroyed;
		}

		public static void Destroy(Object cObject)
		{
			if (!cObject)
			{
				return;
			}
			cObject.m_bDestroyed = true;
			GameObject cGameObject = cObject as GameObject;
			if (!ReferenceEquals(cGameObject, null))
			{
				cGameObject.Send("OnDestroy", null);
				cGameObject.DestroyComponents();
			}
		}

		// Without scenes there is nothing to unload, so every object already survives.
		public static void DontDestroyOnLoad(Object cObject)
		{
		}
	}

	public class GameObject : Object
	{
		public string name;
		private List<Component> m_vComponents = new List<Component>();

		public GameObject(string strName)
		{
			name = strName;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T cComponent = new T();
			cComponent.gameObject = this;
			m_vComponents.Add(cComponent);
			cComponent.Invoke("Awake", null);
			return cComponent;
		}

		public void SendMessage(string strMethodName, object cValue)
		{
			Send(strMethodName, new object[] { cValue });
		}

		internal void Send(string strMethodName, object[] vArgs)
		{
			foreach (Component cComponent in m_vComponents.ToArray())
			{
				cComponent.Invoke(strMethodName, vArgs);
			}
		}

		internal void DestroyComponents()
		{
			foreach (Component cComponent in m_vComponents)
			{
				Destroy(cComponent);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		// Unity finds message methods by name, whatever their access.
		internal void Invoke(string strMethodName, object[] vArgs)
		{
			MethodInfo cMethod = GetType().GetMethod(strMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (cMethod != null)
			{
				cMethod.Invoke(this, vArgs);
			}
		}
	}

	public class MonoBehaviour : Component
	{
		public void StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext())
			{
			}
		}

		// A started coroutine has already run through, so none is left to stop.
		public void StopAllCoroutines()
		{
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public enum TextureFormat
	{
		ARGB32,
	}

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int nWidth, int nHeight, TextureFormat eFormat, bool bMipChain)
		{
			width = nWidth;
			height = nHeight;
		}

		/// <summary>
		/// Decodes a PNG or JPEG image and takes its size; false when the bytes do not decode.
		/// </summary>
		public bool LoadImage(byte[] vData)
		{
			using (SKBitmap cBitmap = SKBitmap.Decode(vData))
			{
				if (cBitmap == null)
				{
					return false;
				}
				width = cBitmap.Width;
				height = cBitmap.Height;
				return true;
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork,
	}

	public static class Application
	{
		public static string persistentDataPath { get; set; } = Environment.CurrentDirectory;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	public static class Mathf
	{
		public static int FloorToInt(float f)
		{
			return (int)Math.Floor(f);
		}
	}

	public static class Time
	{
		// The frame time of a 60 frames per second game.
		public static float deltaTime
		{
			get { return 1f / 60f; }
		}
	}

	/// <summary>
	/// Fetches a file: or http: URL when it is created, so it is done by the time it is yielded.
	/// </summary>
	public class WWW
	{
		private static HttpClient m_cHttp = new HttpClient();

		public bool isDone { get; private set; }
		public string error { get; private set; }
		public byte[] bytes { get; private set; }

		public WWW(string strUrl)
		{
			try
			{
				Uri cUri = new Uri(strUrl);
				bytes = cUri.IsFile ? File.ReadAllBytes(cUri.LocalPath) : m_cHttp.GetByteArrayAsync(cUri).GetAwaiter().GetResult();
			}
			catch (Exception cException)
			{
				error = cException.Message;
				bytes = new byte[0];
			}
			isDone = true;
		}

		public Texture2D texture
		{
			get
			{
				Texture2D cTex = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				return cTex.LoadImage(bytes) ? cTex : null;
			}
		}
	}

	/// <summary>
	/// One device's prefs, kept in memory for the life of the process.
	/// </summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> m_vPrefs = new Dictionary<string, object>();

		public static void SetString(string key, string value)
		{
			m_vPrefs[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			object cValue;
			return m_vPrefs.TryGetValue(key, out cValue) && cValue is string ? (string)cValue : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			m_vPrefs[key] = value;
		}

		public static int GetInt(string key, int defaultValue)
		{
			object cValue;
			return m_vPrefs.TryGetValue(key, out cValue) && cValue is int ? (int)cValue : defaultValue;
		}

		public static void DeleteAll()
		{
			m_vPrefs.Clear();
		}
	}
}
