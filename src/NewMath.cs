/*
 * Loads a calculation assembly at run time and calls it through reflection. NewMathSetting must
 * run first: it loads the first DLL returned whose name contains NewMath, creates one instance of
 * the named type, and caches the members used later in static fields shared by every component.
 * SetMathConfig passes settings in whichever JSON type the loaded method accepts. PositionXY runs
 * one calculation and reads back two result fields. Until loading succeeds, both calls do nothing,
 * and PositionXY returns null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Json;
using System.Reflection;
using UnityEngine;

public class NewMath : MonoBehaviour
{
    public static NewMath Instance;
    static Type newMath_type;
    static object newMath_ins;

    static MethodInfo miSetSetting;
    static MethodInfo miNewFiguresStart;
    static FieldInfo fiPoint;
    static FieldInfo fiOffset;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public virtual void NewMathSetting(string path)
    {
        // Loading happens once per process, so later calls return at once even when they pass
        // another path.
        if (newMath_type != null) return;

        string[] dllFiles = Directory.GetFiles(path, "*NewMath*.dll");
        if (dllFiles.Length == 0)
        {
            Debug.LogError($"[NewMath] NewMath DLL not found: {path}");
            return;
        }

        // The true flag makes GetType throw if the type is missing, and that exception is not
        // caught here.
        newMath_type = Assembly.Load(File.ReadAllBytes(dllFiles[0])).GetType("FentadorMath.NewMath", true);
        newMath_ins = Activator.CreateInstance(newMath_type);

        // Cache reflection infos
        miSetSetting = newMath_type.GetMethod("SetSetting", new Type[] { typeof(JObject) });
        // The Newtonsoft JObject overload is preferred, with an overload taking System.Net.Json's
        // JsonObject as the fallback.
        if (miSetSetting == null)
        {
            miSetSetting = newMath_type.GetMethod("SetSetting", new Type[] { typeof(JsonObject) });
        }
        miNewFiguresStart = newMath_type.GetMethod("NewFiguresStart");
        fiPoint = newMath_type.GetField("convert_point");
        fiOffset = newMath_type.GetField("convert_offset");
    }

    public virtual void SetMathConfig(JObject jObject)
    {
        if (newMath_type == null || jObject == null || miSetSetting == null) return;

        try
        {
            if (miSetSetting.GetParameters()[0].ParameterType == typeof(JObject))
            {
                miSetSetting.Invoke(newMath_ins, new object[] { jObject });
            }
            else if (miSetSetting.GetParameters()[0].ParameterType == typeof(JsonObject))
            {
                JsonTextParser parser = new JsonTextParser();
                JsonObject jsonObject = parser.Parse(jObject.ToString());
                miSetSetting.Invoke(newMath_ins, new object[] { jsonObject });
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"[NewMath] SetMathConfig invoke failed: {ex}");
        }
    }

    public virtual double[] PositionXY(int a, int b, int c, int d, double temp, int inch, int subType)
    {
        if (newMath_type == null)
            return null;

        try
        {
            // If NewFiguresStart was not found, the call is skipped and the fields are still read.
            miNewFiguresStart?.Invoke(newMath_ins, new object[] { a, b, c, d, temp, inch, subType });

            object point = fiPoint.GetValue(newMath_ins);
            object offset = fiOffset.GetValue(newMath_ins);

            // Unboxing needs each x and y field to hold exactly a double; anything else throws,
            // and the method returns null.
            double pointX = (double)point.GetType().GetField("x").GetValue(point);
            double pointY = (double)point.GetType().GetField("y").GetValue(point);
            double offsetX = (double)offset.GetType().GetField("x").GetValue(offset);
            double offsetY = (double)offset.GetType().GetField("y").GetValue(offset);

            // Example: point (10.5, 4) and offset (0.5, 1) give [10, 3].
            return new double[]
            {
            pointX - offsetX,
            pointY - offsetY
            };
        }
        catch (Exception)
        {
            return null;
        }
    }

}
