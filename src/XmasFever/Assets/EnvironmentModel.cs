/*
 * Turns queued EnviromentObject entries into scene objects under one pivot, and can write the
 * placed objects back as a text descriptor. Entries are added with AddObject, built by
 * makeObjectsGraphics, read back by retrieveInstantiatedObjects and cleared by flush.
 * retrieveInstantiatedObjects needs the pivot that the build creates. An entry with Qnt above one
 * becomes a container holding Qnt copies, stacked upward and turned about Y. The descriptor
 * records that count and any scale so the layout can be rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class EnvironmentModel : MonoBehaviour
{
	public const string pivotName = "EnvironmentObjects";
	public const string graphicElement = "_g";
	private const float unitH = 7.25f;
	private const float rotationY = 15f;
	private const float clampRotationY = 180f;
	
	public GameObject enviromentPivot;
	
	
	private List<EnviromentObject> envObj = new List<EnviromentObject> ();
	
	private List<GameObject> envObjG = new List<GameObject> ();
	
	public void makeObjectsGraphics (Vector3 spawnPoint, Vector3 spawnDirection, Transform t)
	{
		int count = 0;
		// Each call makes a new pivot. Its y is forced to zero, so objects are placed relative to
		// the ground plane under the spawn point.
		enviromentPivot = new GameObject ();
		enviromentPivot.name = pivotName;
		enviromentPivot.transform.parent = t;
		enviromentPivot.transform.position = new Vector3 (spawnPoint.x, 0f, spawnPoint.z);
		enviromentPivot.transform.Rotate (spawnDirection);
		foreach (var e in envObj) {
			
			var o = (GameObject)Instantiate (e.G);
			// Every prefab needs a child named by graphicElement. Without one, FindChild returns
			// null and reading gameObject throws.
			var g = o.transform.FindChild (graphicElement).gameObject;
			// The entry's scale is added to the prefab's scale, e.g. (1,1,1) + (0.5,0,0) gives
			// (1.5,1,1). retrieveInstantiatedObjects subtracts one per axis to write it back.
			if (e.isScaled)
				o.transform.localScale += e.Scale;
			
			o.transform.parent = enviromentPivot.transform;
			o.transform.localPosition = new Vector3 (e.Position.x, e.Position.y, e.Position.z);
			o.transform.localEulerAngles = Vector3.zero;
			o.transform.Rotate (e.Rotation);
			// The running index prefix, e.g. "3X(Clone)", keeps names distinct. The regex in
			// retrieveInstantiatedObjects strips these leading digits.
			o.name = count + o.name;
			envObjG.Add (o);
			count++;
			if (e.Qnt > 1) {
				
				// The container is a clone of the placed object, so it starts with the same
				// transform and a doubled "(Clone)" suffix that is then cut to one. Its graphic
				// child is removed, and the original becomes copy "_0" inside it with an identity
				// local transform.
				var container = (GameObject)Instantiate (o);
				container.transform.parent = o.transform.parent;
				container.transform.localEulerAngles = o.transform.localEulerAngles;
				container.transform.localPosition = o.transform.localPosition;
				container.transform.localScale = o.transform.localScale;
				container.name = container.name.Replace ("(Clone)(Clone)", "(Clone)");
				DestroyImmediate (container.transform.FindChild (graphicElement).gameObject);
				o.transform.parent = container.transform;
				o.transform.localEulerAngles = Vector3.zero;
				o.transform.localPosition = Vector3.zero;
				o.transform.localScale = Vector3.one;
				o.name = o.name.Replace ("(Clone)", "_0");
				
				var angle = rotationY;
				
				// A name containing "Clamp" turns copies by 180 degrees instead of 15. Those
				// copies come from a freshly loaded Clamp template, which is destroyed after the
				// loop.
				if (container.name.Contains ("Clamp")) {
					
					angle = clampRotationY;
					
					var go = o;
					o = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/EnviromentObjects/Clamp"));
					o.transform.localEulerAngles = go.transform.localEulerAngles;
					o.transform.localPosition = go.transform.localPosition;
					o.transform.localScale = go.transform.localScale;
					o.name = go.name;
					o.transform.FindChild (graphicElement).gameObject.AddComponent<EnvironmentObjectGraphic> ();
					
					go = null;
				}
				
				for (int i = 1; i < e.Qnt; i++) {
					
					var oi = (GameObject)Instantiate (o);
					
					oi.transform.parent = container.transform;
					// Copy i is turned i times the step about Y, e.g. the third copy with a 15
					// degree step gets +45.
					oi.transform.localEulerAngles = new Vector3 (o.transform.localEulerAngles.x, o.transform.localEulerAngles.y + i * angle, o.transform.localEulerAngles.z);
					oi.transform.localPosition = o.transform.localPosition;
					oi.transform.localScale = o.transform.localScale;
					oi.name = oi.name.Replace ("_0", "_" + i).Replace ("(Clone)", string.Empty);
					// Copy i rises by i × unitH × the z scale of its graphic child, e.g. i = 2
					// with scale 1 puts it 14.5 above copy zero.
					oi.transform.localPosition = new Vector3 (oi.transform.localPosition.x, oi.transform.localPosition.y + i * unitH * oi.transform.FindChild (graphicElement).localScale.z, oi.transform.localPosition.z);
				}
				if (container.name.Contains ("Clamp")) {
					DestroyImmediate (o);
				}
			}
		}
	}
	
	public void AddObject (EnviromentObject e)
	{
		envObj.Add (e);
	}
	
	public void flush ()
	{
		envObj = new List<EnviromentObject> ();
		envObjG = new List<GameObject> ();
	}
	
	public string retrieveInstantiatedObjects ()
	{
		
		string s = string.Empty;
		string scale;
		string qnt;
		Regex rgx = new Regex ("^[0-9]+");
		// Each direct child of the pivot becomes a token "-name@position@rotation", optionally
		// followed by a count and a scale. Tokens are joined by spaces. A container is recognised
		// by having more than one child.
		for (int i = 0, l = enviromentPivot.transform.childCount; i < l; i++) {
			Transform t = enviromentPivot.transform.GetChild (i);
			if (t.childCount > 1) {
				qnt = "@" + t.childCount;
			} else {
				qnt = string.Empty;
			}
			if (t.localScale != Vector3.one) {
				Vector3 v = new Vector3 (t.localScale.x - 1f, t.localScale.y - 1f, t.localScale.z - 1f);
				if (string.IsNullOrEmpty (qnt)) {
					scale = "@" + (t.childCount > 0 ? t.childCount : 1) + "@" + TrackEditor.printV3 (v);
				} else {
					scale = "@" + TrackEditor.printV3 (v);
				}
			} else {
				scale = string.Empty;
			}
			s += "-" + rgx.Replace (t.name, string.Empty).Replace ("(Clone)", string.Empty) + "@" + TrackEditor.printV3 (t.localPosition) + "@" + TrackEditor.printV3 (t.localRotation.eulerAngles) + qnt + scale + " ";
		}
		return s.Trim ();
	}
}
public class EnvironmentObjectContainer: MonoBehaviour {
}
public class EnvironmentObjectGraphic: MonoBehaviour {
	public bool selectAlwaysParent = false;
}
