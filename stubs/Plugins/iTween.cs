// Stand-in for the iTween plug-in, not iTween itself: each tween brings its object to the target
// position or scale once its delay and time have passed.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { linear }

    bool scale;
    Vector3 target;
    float at;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) => MoveTo(target, Hash("position", position, "time", time));
    public static void MoveTo(GameObject target, Hashtable args) => Launch(target, args, false, (Vector3)args["position"]);
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, args, true, Scale(target.transform.localScale, args));

    /// <summary>Sets the given scale at once and brings the object back to its own.</summary>
    public static void ScaleFrom(GameObject target, Hashtable args)
    {
        Vector3 own = target.transform.localScale;
        target.transform.localScale = Scale(own, args);
        Launch(target, args, true, own);
    }

    static float Get(Hashtable args, string key, float otherwise) => args.ContainsKey(key) ? Convert.ToSingle(args[key]) : otherwise;
    static Vector3 Scale(Vector3 v, Hashtable args) => new Vector3(Get(args, "x", v.x), Get(args, "y", v.y), Get(args, "z", v.z));

    static void Launch(GameObject go, Hashtable args, bool scale, Vector3 target)
    {
        iTween tween = go.AddComponent<iTween>();
        tween.scale = scale;
        tween.target = target;
        tween.at = Time.time + Get(args, "delay", 0) + Get(args, "time", 1);
    }

    void Update()
    {
        if (Time.time < at)
            return;
        if (scale)
            transform.localScale = target;
        else
            transform.position = target;
        Destroy(this);
    }
}
