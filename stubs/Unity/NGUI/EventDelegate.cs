// Stand-in for NGUI's EventDelegate (NGUI UI toolkit): a callback run by NGUI's event lists, set in code or in the inspector (a target and a method name).
using System;
using System.Collections.Generic;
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

	// as the inspector wires it: the named method of the target's object
	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public EventDelegate(Callback call)
	{
		mCallback = call;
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
		if (mTarget != null) {
			mTarget.SendMessage(mMethodName, SendMessageOptions.RequireReceiver);
			return true;
		}
		return false;
	}

	bool Same(EventDelegate other)
	{
		if (mCallback != null)
			return mCallback.Equals(other.mCallback);
		return other.mCallback == null;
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
