using UnityEngine;

// A scenery token of a track file, as EnvironmentModel writes it: -Name@x,y,z@rx,ry,rz[@qnt][@sx,sy,sz]
// (the scale part is what is added to the unit scale).
public class EnviromentObject {
	public const string PrefabsPath = "Prefabs/EnviromentObjects/";

	public GameObject G;
	public Vector3 Position;
	public Vector3 Rotation;
	public int Qnt = 1;
	public bool isScaled;
	public Vector3 Scale;

	public EnviromentObject (string token) {
		// Substring(1) drops the leading '-'. Name, position and rotation must be present, or
		// indexing throws.
		string[] parts = token.Trim ().Substring (1).Split ('@');
		G = Resources.Load<GameObject> (PrefabsPath + parts[0]);
		Position = ParseV3 (parts[1]);
		Rotation = ParseV3 (parts[2]);
		// The quantity is optional and stays 1 when absent. A scale part can only follow a
		// quantity part.
		if (parts.Length > 3) {
			Qnt = int.Parse (parts[3]);
		}
		if (parts.Length > 4) {
			isScaled = true;
			Scale = ParseV3 (parts[4]);
		}
	}

	static Vector3 ParseV3 (string s) {
		string[] v = s.Split (',');
		return new Vector3 (Utils.GetFloat (v[0]), Utils.GetFloat (v[1]), Utils.GetFloat (v[2]));
	}
}
