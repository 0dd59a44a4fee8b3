// Stand-in for NGUI's EventDelegate (NGUI UI toolkit): a callback, or a method of a MonoBehaviour by name, run by NGUI's event lists.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public bool oneShot;
	Callback mCallback;
	MonoBehaviour mTarget;
	string mMethodName;

	public EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	// a callback on a destroyed behaviour is skipped, as in NGUI
	public bool Execute()
	{
		if (mCallback != null) {
			MonoBehaviour mb = mCallback.Target as MonoBehaviour;
			if ((object)mb != null && mb == null)
				return false;
			mCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
			return false;
		MethodInfo m = mTarget.GetType().GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		if (m == null)
			return false;
		m.Invoke(mTarget, null);
		return true;
	}

	bool Same(EventDelegate other)
	{
		if (mCallback != null)
			return mCallback.Equals(other.mCallback);
		return other.mCallback == null && mTarget == other.mTarget && mMethodName == other.mMethodName;
	}

	// runs every delegate of the list; the one-shot ones are removed once run
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
			return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			if (del != null) {
				del.Execute();
				if (i >= list.Count)
					break;
				if (list[i] != del)
					continue;
				if (del.oneShot) {
					list.RemoveAt(i);
					continue;
				}
			}
			++i;
		}
	}

	// adds the delegate unless the list already holds the same one
	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		foreach (EventDelegate del in list)
			if (del != null && del.Same(ev))
				return;
		list.Add(ev);
	}
}
