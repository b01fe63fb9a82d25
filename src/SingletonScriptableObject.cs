using System;
using System.Reflection;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public abstract class SingletonScriptableObject<T> : ScriptableObject where T : SingletonScriptableObject<T>
{
    public const string resourcesPath = "Assets/Resources/";
    public const string singletonScriptableObjectPath = "ScriptableSingletonData/";

    protected static T _instance;

    public static string path
    {
        get
        {
            Type type = typeof(T);
            SingletonScriptableObjectPath singletonPath = Attribute.GetCustomAttribute(type, typeof(SingletonScriptableObjectPath)) as SingletonScriptableObjectPath;

            if (singletonPath != null)
            {
                return singletonPath.path;
            }

            return singletonScriptableObjectPath + type.ToString();
        }
    }

    public static string savePath
    {
        get
        {
            Type type = typeof(T);
            SingletonScriptableObjectPath singletonPath = Attribute.GetCustomAttribute(type, typeof(SingletonScriptableObjectPath)) as SingletonScriptableObjectPath;

            if (singletonPath != null)
            {
                if (!string.IsNullOrEmpty(singletonPath.resourcesPath))
                {
                    return singletonPath.resourcesPath + singletonPath.path + ".asset";
                }

                return resourcesPath  + singletonPath.path + ".asset";
            }

            return resourcesPath + singletonScriptableObjectPath + type.ToString() + ".asset";
        }
    }

    public static T instance
    {
        get
        {
            if (_instance == null)
            {
                LoadAsset();
            }

            return _instance;
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public static void Create()
    {
        LoadAsset();
    }

    protected static void LoadAsset()
    {
        _instance = Resources.Load<T>(path);

        if (_instance == null)
        {
            Debug.LogError("No asset found at path " + path + ", please create asset in editor");
            return;
        }

        _instance.OnLoaded();
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    protected static void CreateAsset()
    {
        
    }

    protected abstract void OnLoaded();
}
