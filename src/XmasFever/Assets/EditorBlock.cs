using UnityEngine;

// A block token of a track file: the block prefab it places, and where the next block starts
// (offset in the block's frame, turn in degrees). The pivot of a block is the middle of the road where
// a car enters it; r2cdx/r2csx turn right/left by 90 degrees around a centre 13.6 to the side (so do the
// fast curves r2cdxv/r2csxv, whose prefabs only have a higher speed limit); the crossing r2x is two
// straights long: where a car asks to switch, then where it changes lane.
public class EditorBlock {
	public const string PrefabsPath = "Prefabs/RaceBlocks/";
	const float straightLength = 18f;
	const float curveRadius = 13.6f;

	public string MyType;
	public GameObject AnchorBlock;
	public Vector3 FinalPosition;
	public Vector3 FinalRotation;
	public float Length;

	public EditorBlock (string type) {
		MyType = type;
		// Resources.Load gives null when no prefab has this name.
		AnchorBlock = Resources.Load<GameObject> (PrefabsPath + type);
		switch (type) {
		case "r2cdx":
		case "r2cdxv":
			FinalPosition = new Vector3 (curveRadius, 0f, curveRadius);
			FinalRotation = new Vector3 (0f, 90f, 0f);
			// A quarter circle: PI * 13.6 / 2 is about 21.36.
			Length = Mathf.PI * curveRadius / 2f;
			break;
		case "r2csx":
		case "r2csxv":
			FinalPosition = new Vector3 (-curveRadius, 0f, curveRadius);
			FinalRotation = new Vector3 (0f, -90f, 0f);
			Length = Mathf.PI * curveRadius / 2f;
			break;
		case "r2x":
			FinalPosition = new Vector3 (0f, 0f, 2f * straightLength);
			Length = 2f * straightLength;
			break;
		default:
			// r2start, r2s and the other straight pieces
			FinalPosition = new Vector3 (0f, 0f, straightLength);
			Length = straightLength;
			break;
		}
	}
}
