// Stand-in for NGUI's UIGrid, UIScrollView, UIDragDropItem and UIDragDropContainer (NGUI UI toolkit): grid placement of children; scrolling holds no motion here; a dragged item (or its copy) is dropped where the drag ends.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public OnReposition onReposition;

	// repositions on the next Update
	public bool repositionNow {
		set {
			if (value)
				enabled = true;
		}
	}

	// the children, inactive ones left out when hideInactive, ordered by name
	public List<Transform> GetChildList()
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < transform.childCount; ++i) {
			Transform t = transform.GetChild(i);
			if (!hideInactive || NGUITools.GetActive(t.gameObject))
				list.Add(t);
		}
		List<Transform> sorted = new List<Transform>();
		foreach (Transform t in list) {
			int at = sorted.Count;
			while (at > 0 && string.CompareOrdinal(sorted[at - 1].name, t.name) > 0)
				at--;
			sorted.Insert(at, t);
		}
		return sorted;
	}

	void Start()
	{
		Reposition();
		enabled = false;
	}

	void Update()
	{
		Reposition();
		enabled = false;
	}

	// one cell per child along the arrangement, a new line after maxPerLine
	public void Reposition()
	{
		int x = 0;
		int y = 0;
		foreach (Transform t in GetChildList()) {
			float z = t.localPosition.z;
			t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
			if (++x >= maxPerLine && maxPerLine > 0) {
				x = 0;
				++y;
			}
		}
		if (onReposition != null)
			onReposition();
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public OnDragNotification onStoppedMoving;

	Bounds mBounds;
	bool mCalculatedBounds;

	// the bounds of the widgets inside, relative to the view: computed once, kept until ResetPosition
	public Bounds bounds {
		get {
			if (!mCalculatedBounds) {
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
			}
			return mBounds;
		}
	}

	// nothing scrolls here: the content stays where it is; the bounds are computed anew
	public void ResetPosition()
	{
		mCalculatedBounds = false;
	}
}

public class UIDragDropItem : MonoBehaviour
{
	public bool cloneOnDrag;
	UIDragDropItem mDragged;

	// a drag starts on the item: it moves, or a copy of it does (cloneOnDrag)
	void OnDragStart()
	{
		mDragged = cloneOnDrag ? NGUITools.AddChild(transform.parent.gameObject, gameObject).GetComponent<UIDragDropItem>() : this;
	}

	// the drag ends over UICamera.hoveredObject: what moved is dropped there
	void OnDragEnd()
	{
		UIDragDropItem dragged = mDragged;
		mDragged = null;
		if (dragged != null)
			dragged.OnDragDropRelease(UICamera.hoveredObject);
	}

	// the item was dropped on surface (null: on nothing); NGUI hands it on to the container under it
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		UIDragDropContainer container = surface != null ? NGUITools.FindInParents<UIDragDropContainer>(surface) : null;
		if (container != null)
			transform.parent = container.transform;
	}
}

public class UIDragDropContainer : MonoBehaviour
{
}
