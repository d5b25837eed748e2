// Stand-in for the iTween tween library (under the game's class name iTweenCustom): one component per tween on the target, driven by its Update, written from the game's calls.
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A tween of a GameObject's position, rotation, scale or of a plain value. The static methods
/// add one of these components to the target; it reads its starting values after the delay,
/// runs in Update and removes itself when done.
/// </summary>
public class iTweenCustom : MonoBehaviour
{
    public enum EaseType
    {
        linear, easeInQuad, easeInOutQuad, easeOutQuint, easeOutExpo,
        easeInSine, easeOutSine, easeInOutSine, easeOutCirc, easeInOutCirc
    }

    public enum LoopType { none, loop, pingPong }

    // "move", "rotate", "scale", "value" or "shake", and the method ("to" or "by").
    string m_type;
    string m_method;
    Hashtable m_args;

    float m_time;
    float m_delayLeft;
    EaseType m_ease;
    LoopType m_loop;
    bool m_ignoreTimeScale;
    bool m_isLocal;
    bool m_started;
    bool m_stopped;
    bool m_reverse;
    float m_runningTime;

    Vector3 m_start;
    Vector3 m_end;
    Vector3 m_rotApplied;
    float m_from;
    float m_to;
    float m_value;

    /// <summary>Builds the argument table from key, value pairs.</summary>
    public static Hashtable Hash(params object[] args)
    {
        // An odd count throws here, while iTween's Hash logs an error and returns null.
        if (args.Length % 2 != 0)
        {
            throw new ArgumentException("iTweenCustom.Hash needs key, value pairs");
        }
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < args.Length; i += 2)
        {
            table[(string)args[i]] = args[i + 1];
        }
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, "rotate", "by"); }
    public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, args, "scale", "by"); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to"); }
    public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, args, "shake", "position"); }

    /// <summary>Stops every tween on the target.</summary>
    public static void Stop(GameObject target)
    {
        Stop(target, null);
    }

    /// <summary>Stops the tweens of one type ("move", "rotate", "scale", "value", "shake") on the target.</summary>
    public static void Stop(GameObject target, string type)
    {
        if (target == null)
        {
            return;
        }
        string wanted = type == null ? null : type.ToLowerInvariant();
        foreach (iTweenCustom tween in target.GetComponents<iTweenCustom>())
        {
            if (tween == null || tween.m_stopped)
            {
                continue;
            }
            if (wanted == null || wanted == tween.m_type || wanted.StartsWith(tween.m_type, StringComparison.Ordinal))
            {
                tween.Finish();
            }
        }
    }

    static void Launch(GameObject target, Hashtable args, string type, string method)
    {
        if (target == null)
        {
            return;
        }
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        if (args != null)
        {
            foreach (DictionaryEntry entry in args)
            {
                table[entry.Key.ToString()] = entry.Value;
            }
        }
        iTweenCustom tween = target.AddComponent<iTweenCustom>();
        tween.Init(table, type, method);
    }

    void Init(Hashtable args, string type, string method)
    {
        m_args = args;
        m_type = type;
        m_method = method;
        m_time = Has("time") ? Num("time") : 1f;
        m_delayLeft = Has("delay") ? Num("delay") : 0f;
        m_ease = Has("easetype") ? ToEase(args["easetype"]) : EaseType.easeOutExpo;
        m_loop = Has("looptype") ? ToLoop(args["looptype"]) : LoopType.none;
        m_ignoreTimeScale = Has("ignoretimescale") && Convert.ToBoolean(args["ignoretimescale"]);
        m_isLocal = Has("islocal") && Convert.ToBoolean(args["islocal"]);
    }

    void Update()
    {
        if (m_args == null || Gone())
        {
            return;
        }
        float dt = m_ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float advance = dt;
        if (!m_started)
        {
            m_delayLeft -= dt;
            if (m_delayLeft > 0f)
            {
                return;
            }
            advance = Math.Min(dt, -m_delayLeft);
            m_started = true;
            Begin();
        }

        m_runningTime += advance;
        if (m_runningTime < m_time)
        {
            Apply(m_runningTime / m_time);
            SendUpdate();
            return;
        }

        // One cycle is over: land exactly on its end, then call back.
        Apply(1f);
        SendUpdate();
        if (Gone())
        {
            return;
        }
        // Here oncomplete fires at the end of every cycle, including looping ones, while iTween
        // calls it only when a tween with no loop type completes.
        SendCallback("oncomplete", "oncompletetarget", Has("oncompleteparams") ? m_args["oncompleteparams"] : null);
        if (Gone())
        {
            return;
        }
        if (m_loop == LoopType.none || m_time <= 0f)
        {
            Finish();
            return;
        }
        m_runningTime = Math.Max(0f, m_runningTime - m_time);
        if (m_loop == LoopType.pingPong)
        {
            m_reverse = !m_reverse;
        }
        Apply(m_runningTime / m_time);
    }

    /// <summary>Reads the starting values; iTween does this once the delay is over.</summary>
    void Begin()
    {
        Transform t = transform;
        switch (m_type)
        {
            case "move":
                m_start = m_isLocal ? t.localPosition : t.position;
                m_end = Has("position") ? ToVector(m_args["position"], m_isLocal) : Axes(m_start);
                break;
            case "scale":
                m_start = t.localScale;
                if (m_method == "by")
                {
                    m_end = new Vector3(m_start.x * Num("x", 1f), m_start.y * Num("y", 1f), m_start.z * Num("z", 1f));
                }
                else
                {
                    m_end = Has("scale") ? ToScale(m_args["scale"]) : Axes(m_start);
                }
                break;
            case "rotate":
                m_start = new Vector3(Num("x", 0f), Num("y", 0f), Num("z", 0f)) * 360f;
                m_rotApplied = Vector3.zero;
                break;
            case "value":
                m_from = Num("from", 0f);
                m_to = Num("to", 0f);
                m_value = m_from;
                break;
            case "shake":
                m_start = m_isLocal ? t.localPosition : t.position;
                m_end = Has("amount") ? (Vector3)m_args["amount"] : new Vector3(Num("x", 0f), Num("y", 0f), Num("z", 0f));
                break;
        }
    }

    /// <summary>Sets the tweened property for a point p (0..1) of the current cycle.</summary>
    void Apply(float p)
    {
        float t = m_reverse ? 1f - p : p;
        float e = Ease(m_ease, t);
        Transform tr = transform;
        switch (m_type)
        {
            case "move":
                SetPosition(tr, m_start + (m_end - m_start) * e);
                break;
            case "scale":
                tr.localScale = m_start + (m_end - m_start) * e;
                break;
            case "rotate":
                Vector3 total = m_start * e;
                tr.Rotate(total - m_rotApplied, Space.Self);
                m_rotApplied = total;
                break;
            case "value":
                m_value = m_from + (m_to - m_from) * e;
                break;
            case "shake":
                if (p >= 1f)
                {
                    SetPosition(tr, m_start);
                }
                else
                {
                    float fade = 1f - p;
                    Vector3 offset = new Vector3(
                        UnityEngine.Random.Range(-m_end.x, m_end.x),
                        UnityEngine.Random.Range(-m_end.y, m_end.y),
                        UnityEngine.Random.Range(-m_end.z, m_end.z));
                    SetPosition(tr, m_start + offset * fade);
                }
                break;
        }
    }

    void SetPosition(Transform tr, Vector3 v)
    {
        if (m_isLocal)
        {
            tr.localPosition = v;
        }
        else
        {
            tr.position = v;
        }
    }

    void SendUpdate()
    {
        object value = m_type == "value" ? (object)m_value : (Has("onupdateparams") ? m_args["onupdateparams"] : null);
        SendCallback("onupdate", "onupdatetarget", value);
    }

    void SendCallback(string nameKey, string targetKey, object value)
    {
        string method = Has(nameKey) ? m_args[nameKey] as string : null;
        if (string.IsNullOrEmpty(method))
        {
            return;
        }
        GameObject receiver = Has(targetKey) ? m_args[targetKey] as GameObject : gameObject;
        if (receiver == null)
        {
            return;
        }
        receiver.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>True when this tween was stopped or its object destroyed (e.g. by a callback).</summary>
    bool Gone()
    {
        return m_stopped || this == null || gameObject == null;
    }

    void Finish()
    {
        m_stopped = true;
        if (this != null)
        {
            Destroy(this);
        }
    }

    bool Has(string key)
    {
        return m_args.ContainsKey(key) && m_args[key] != null;
    }

    float Num(string key)
    {
        return Convert.ToSingle(m_args[key], CultureInfo.InvariantCulture);
    }

    float Num(string key, float fallback)
    {
        return Has(key) ? Num(key) : fallback;
    }

    /// <summary>The start vector with the given "x"/"y"/"z" keys put in.</summary>
    Vector3 Axes(Vector3 start)
    {
        return new Vector3(Num("x", start.x), Num("y", start.y), Num("z", start.z));
    }

    static Vector3 ToVector(object value, bool local)
    {
        Transform t = value as Transform;
        if (t != null)
        {
            return local ? t.localPosition : t.position;
        }
        return (Vector3)value;
    }

    static Vector3 ToScale(object value)
    {
        Transform t = value as Transform;
        return t != null ? t.localScale : (Vector3)value;
    }

    static EaseType ToEase(object value)
    {
        if (value is EaseType ease)
        {
            return ease;
        }
        // Only the ten eases in this enum parse here; other names iTween accepts, such as spring
        // or easeOutBounce, make Enum.Parse throw.
        return (EaseType)Enum.Parse(typeof(EaseType), value.ToString(), true);
    }

    static LoopType ToLoop(object value)
    {
        if (value is LoopType loop)
        {
            return loop;
        }
        return (LoopType)Enum.Parse(typeof(LoopType), value.ToString(), true);
    }

    /// <summary>The eased fraction for t in 0..1; 0 at the start and 1 at the end.</summary>
    public static float Ease(EaseType type, float t)
    {
        if (t <= 0f)
        {
            return 0f;
        }
        if (t >= 1f)
        {
            return 1f;
        }
        double x = t;
        switch (type)
        {
            case EaseType.easeInQuad: return (float)(x * x);
            case EaseType.easeInOutQuad: return (float)(x < 0.5 ? 2 * x * x : 1 - Math.Pow(-2 * x + 2, 2) / 2);
            case EaseType.easeOutQuint: return (float)(1 - Math.Pow(1 - x, 5));
            case EaseType.easeOutExpo: return (float)(1 - Math.Pow(2, -10 * x));
            case EaseType.easeInSine: return (float)(1 - Math.Cos(x * Math.PI / 2));
            case EaseType.easeOutSine: return (float)Math.Sin(x * Math.PI / 2);
            case EaseType.easeInOutSine: return (float)(-(Math.Cos(Math.PI * x) - 1) / 2);
            case EaseType.easeOutCirc: return (float)Math.Sqrt(1 - (x - 1) * (x - 1));
            case EaseType.easeInOutCirc:
                return (float)(x < 0.5
                    ? (1 - Math.Sqrt(1 - 4 * x * x)) / 2
                    : (Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2);
        }
        return t;
    }
}
