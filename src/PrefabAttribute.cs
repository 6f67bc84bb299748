using System;

/// <summary>
/// Names the Resources path of the prefab that Singleton&lt;T&gt; instantiates when it creates T.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class PrefabAttribute : Attribute
{
    public string Path { get; private set; }

    public PrefabAttribute(string path)
    {
        Path = path;
    }
}
