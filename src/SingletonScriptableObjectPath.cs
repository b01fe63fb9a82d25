/*
 * Class-only attribute holding a path fixed at construction and a separately assignable
 * resourcesPath.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class SingletonScriptableObjectPath : Attribute
{
    /// <summary>
    /// Outside code can read this but not reassign it.
    /// </summary>
    public string path { get; protected set; }

    public string resourcesPath;

    public SingletonScriptableObjectPath(string path)
    {
        this.path = path;
    }
}
