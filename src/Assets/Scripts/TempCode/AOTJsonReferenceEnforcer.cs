/*
 * Creates, fills and reads back a few System.Net.Json values once in Awake so that an IL2CPP build
 * keeps these types, their constructors, Add and the indexers; the results are discarded. The as
 * casts give null on a type mismatch instead of throwing, so Awake cannot fail on them.
 */
using UnityEngine;
using System.Net.Json;
using UnityEngine.Networking;

public class AOTJsonReferenceEnforcer : MonoBehaviour
{
    void Awake()
    {
        ForceAOTStub();
    }

    void ForceAOTStub()
    {
        // IL2CPP 빌드에서 AOT 추적용으로 참조 유지.
        var strVal = new JsonStringValue("key", "value");
        var boolVal = new JsonBooleanValue("key", true);
        var arr = new JsonArrayCollection("array");
        arr.Add(new JsonStringValue("item", "data"));
        var child = arr[0] as JsonStringValue;

        var obj = new JsonObjectCollection("root");
        obj.Add(strVal);
        obj.Add(boolVal);
        var val = obj["key"] as JsonStringValue;
        var bval = obj["key"] as JsonBooleanValue;
    }
}
