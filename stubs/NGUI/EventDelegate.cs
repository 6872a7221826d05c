// Stand-in for NGUI's EventDelegate: a callback, or a target MonoBehaviour and method name found by reflection (kept in serialized fields, so copies point at the copies).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [Serializable]
    public class Parameter
    {
        public Object obj;
        public string field;
        [NonSerialized] object mValue;

        public Parameter() { }
        public Parameter(object val) { if (val is Object o) obj = o; else mValue = val; }

        // The value passed to the method: the given value, else the named field or property of obj, else obj itself.
        public object value
        {
            get
            {
                if (mValue != null) return mValue;
                string member = this.field;
                if (!obj || string.IsNullOrEmpty(member)) return obj ? obj : null;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                Object target = obj;
                if (obj is GameObject go) // a view names the object: the member is its component's, as NGUI's inspector picks it
                    foreach (Component c in go.GetComponents<Component>())
                        if (c.GetType().GetField(member, flags) != null || c.GetType().GetProperty(member, flags) != null) { target = c; break; }
                FieldInfo f = target.GetType().GetField(member, flags);
                if (f != null) return f.GetValue(target);
                PropertyInfo p = target.GetType().GetProperty(member, flags);
                return p != null ? p.GetValue(target) : null;
            }
            set { mValue = value; }
        }
    }

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [SerializeField] Parameter[] mParameters;
    [NonSerialized] Callback mCallback;
    [NonSerialized] MethodInfo mMethod;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

    // One entry per parameter of the target method, to be filled by the caller.
    public Parameter[] parameters
    {
        get
        {
            MethodInfo m = Method();
            int count = m == null ? 0 : m.GetParameters().Length;
            if (mParameters == null || mParameters.Length != count)
            {
                Parameter[] old = mParameters;
                mParameters = new Parameter[count];
                for (int i = 0; i < count; i++) mParameters[i] = old != null && i < old.Length ? old[i] : new Parameter();
            }
            return mParameters;
        }
    }

    void Set(Callback call)
    {
        mCallback = call;
        mMethod = null;
        mParameters = null;
        // A named method of a component is kept by name too, so that Instantiate's copy calls the copy's method.
        if (call != null && call.Target is MonoBehaviour mb && !call.Method.Name.Contains("<"))
        {
            mTarget = mb;
            mMethodName = call.Method.Name;
        }
        else { mTarget = null; mMethodName = null; }
    }

    void Set(MonoBehaviour target, string methodName)
    {
        mCallback = null;
        mMethod = null;
        mParameters = null;
        mTarget = target;
        mMethodName = methodName;
    }

    MethodInfo Method()
    {
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return null;
        if (mMethod != null && mMethod.DeclaringType.IsInstanceOfType(mTarget)) return mMethod;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (Type t = mTarget.GetType(); t != null && mMethod == null; t = t.BaseType)
            foreach (MethodInfo m in t.GetMethods(flags | BindingFlags.DeclaredOnly))
                if (m.Name == mMethodName && !m.IsGenericMethodDefinition) { mMethod = m; break; }
        return mMethod;
    }

    // Calls the callback or the target's method; false when there is nothing alive to call.
    public bool Execute()
    {
        if (mCallback != null && (mTarget == null || (object)mCallback.Target == mTarget))
        {
            if (mCallback.Target is Object o && !o) return false;
            mCallback();
            return true;
        }
        if (!mTarget) return false;
        MethodInfo m = Method();
        if (m == null) return false;
        ParameterInfo[] ps = m.GetParameters();
        object[] args = null;
        if (ps.Length > 0)
        {
            Parameter[] given = parameters;
            args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                object v = given[i] != null ? given[i].value : null;
                if (v is GameObject go && typeof(Component).IsAssignableFrom(ps[i].ParameterType)) v = go.GetComponent(ps[i].ParameterType);
                if (v == null && ps[i].ParameterType.IsValueType) v = Activator.CreateInstance(ps[i].ParameterType);
                if (v is GameObject g && typeof(Component).IsAssignableFrom(ps[i].ParameterType)) v = g.GetComponent(ps[i].ParameterType);
                args[i] = v;
            }
        }
        try { m.Invoke(mTarget, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
        return true;
    }

    public override bool Equals(object other)
    {
        if (other is Callback call) return mCallback != null && mCallback.Equals(call) || call != null && (object)call.Target == mTarget && call.Method.Name == mMethodName;
        if (!(other is EventDelegate ed)) return false;
        if (ReferenceEquals(this, ed)) return true;
        if (mCallback != null || ed.mCallback != null) return mCallback != null && mCallback.Equals(ed.mCallback);
        return (object)mTarget == ed.mTarget && mMethodName == ed.mMethodName && mTarget != null;
    }
    public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }
    public override string ToString() { return mTarget != null ? mTarget.GetType().Name + "/" + mMethodName : mCallback != null ? mCallback.Method.Name : "[delegate]"; }

    // Calls every delegate of the list, in order.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        // An exception thrown by one delegate leaves this loop, so the later delegates in the list
        // are not called; NGUI's EventDelegate.Execute(list) catches the exception, logs its
        // message and goes on with the next delegate.
        foreach (EventDelegate ed in list.ToArray()) if (ed != null) ed.Execute();
    }

    // Replaces the list's content with the one callback.
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        EventDelegate ed = new EventDelegate(callback);
        list.Clear();
        list.Add(ed);
        return ed;
    }

    // Adds the callback unless an equal one is there.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        foreach (EventDelegate ed in list) if (ed != null && ed.Equals(callback)) return ed;
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }
    public static void Add(List<EventDelegate> list, EventDelegate del)
    {
        if (list == null || del == null) return;
        foreach (EventDelegate ed in list) if (ed != null && ed.Equals(del)) return;
        list.Add(del);
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate del)
    {
        if (list == null || del == null) return false;
        int i = list.FindIndex(ed => ed != null && ed.Equals(del));
        if (i < 0) return false;
        list.RemoveAt(i);
        return true;
    }
}
