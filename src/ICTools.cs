using UnityEngine;

public static class ICTools
{
    /// <summary>
    /// Instantiates the prefab under parent and returns the copy.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab);
        go.transform.SetParent(parent.transform);
        return go;
    }
}
