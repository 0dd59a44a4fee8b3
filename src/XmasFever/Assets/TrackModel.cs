/*
 * Lays out the track by instantiating each queued EditorBlock's prefab end to end. A running
 * position and rotation start at the spawn values. Each block advances them by its FinalPosition,
 * rotated into the block's frame, and by its FinalRotation. Each piece's IRaceBlock is collected
 * in order and indexed so that the start block is zero. With close set, the last block is turned,
 * stretched to reach the spawn point and its mesh reshaped.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrackModel : MonoBehaviour
{
	private float length;

	public List<EditorBlock> Blocks {
		get { return blocks; }
		set { blocks = value; }
	}
	
	public List<IRaceBlock> RaceBlocks {
		get { return raceBlocks; }
		set { raceBlocks = value; }
	}
	
	public Vector3[] LinesStart {
		get { return linesStart; }
		set { linesStart = value; }
	}
	
	private List<EditorBlock> blocks = new List<EditorBlock> ();
	private List<IRaceBlock> raceBlocks = new List<IRaceBlock> ();
	
	private StartBlock startBlock;
	
	private Vector3 currPos = default(Vector3);
	
	private float direction = 0;
	
	private Vector3 currRoationAngle = default(Vector3);
	
	private Vector3[] linesStart = new Vector3[2];

	public StartBlock StartBlock{
		get{
			return startBlock;
		}
	}

	public void makeTrackGraphics (Vector3 p, Vector3 d, bool close = true)
	{
		direction = d.y;
		currPos = p;
		currRoationAngle = d;
		int i = 0;
		GameObject last = null;

		var startIndex = _GetStartBlockIndex ();

		foreach (var e in blocks) {

			var go = (GameObject)Instantiate (e.AnchorBlock);
			go.transform.parent = this.transform;
			go.transform.position = currPos;
			go.transform.Rotate (currRoationAngle);
			currRoationAngle += e.FinalRotation;
			var q = go.transform.localRotation * e.FinalPosition;
			currPos += q;
			length += e.Length;
			var ib = go.GetComponent<IRaceBlock> ();
			go.name = i + go.name;
			last = go;
			// Indexes count from the start block: with 10 blocks and the start at 3, block 3 gets
			// 0 and block 2 gets 9.
			ib.IndexBlock = _RepadIndex (i, startIndex);
			ib.Init ();
			raceBlocks.Add (ib);

			// An "r2start" block must carry a StartBlock component, which supplies the two grid
			// start points.
			if (e.MyType == "r2start") {
				linesStart = ((StartBlock)ib).GridStartPoint;
				startBlock = go.GetComponent<StartBlock> ();
			}
			i++;
		}
		if (close) {

			var last_go = last.transform;

			var v = p - last.transform.position;
			
			var angle = Vector3.Angle (v, last.transform.forward);
			
			last.transform.forward = v.normalized;
			
			// The scale stretches the block's length across the gap, e.g. a 30-unit gap over
			// FinalPosition.z 10 gives z scale 3. This needs at least one block, since last is
			// otherwise null.
			var scale = v.magnitude / blocks [i - 1].FinalPosition.z;
			
			last.transform.localScale = new Vector3 (last.transform.localScale.x, last.transform.localScale.y, scale);
			var switchAngle = 1;
			if (last_go.position.x > p.x) {
				switchAngle = -1;
			}

			float da = 0;
			if (d.y < 0) {
				// Yaw is brought into the 0..360 range, e.g. -30 becomes 330.
				da = 360f + d.y;
			}
			else {
				da = d.y;
			}

			if (!(switchAngle > 0 && da >= 0f && da <= 177f)) {
				switchAngle *= -1;
			}
			
			_tuneMesh (last, angle, scale, i, switchAngle);
			
			// Init runs again on the last race block after its transform and mesh have changed.
			RaceBlocks [RaceBlocks.Count - 1].Init ();
		}
	}
	
	public void AddEditorBlock (EditorBlock e)
	{
		blocks.Add (e);
	}
	
	public Vector3 GetLineStart (int line)
	{
		return linesStart [line];
	}
	
	public void flush ()
	{
		blocks = new List<EditorBlock> ();
		raceBlocks = new List<IRaceBlock> ();
	}
	
	private void _tuneMesh (GameObject last, float angle, float scale, int ind, int switchAngle)
	{
		
		Mesh m;
		m = last.GetComponentInChildren<MeshFilter> ().mesh;
		
		Vector3[] vertices = new Vector3[m.vertexCount];
		
		Quaternion q = last.transform.localRotation * Quaternion.AngleAxis (-1f * direction, Vector3.up);
		for (var i = 0; i < m.vertexCount; i++) {

			// Vertices with z below 0.1 get the inverse of the block's turn and a 1/scale z
			// factor, which cancels the stretch at that end. Far-end vertices move forward by h,
			// e.g. an angle of 30 gives 15.6 × 0.5 / 4 + 0.2 = 2.15.
			if (m.vertices [i].z < 0.1f) {
				
				var v = Quaternion.Inverse (q) * m.vertices [i];
				v.Scale (new Vector3 (1f, 1f, 1f / scale));
				vertices [i] = v;
				
			} else if (m.vertices [i].z > blocks [ind - 1].FinalPosition.z - 0.1f) {
				
				var h = 15.6f * Mathf.Sin (angle * Mathf.Deg2Rad) / 4f + 0.2f;

				vertices [i] = new Vector3 (m.vertices [i].x, m.vertices [i].y, m.vertices [i].z + h);
				
			} else {
				vertices [i] = m.vertices [i];
			}
		}
		
		m.vertices = vertices;
		m.RecalculateBounds ();
		m.RecalculateNormals ();
	}
	
	private int _GetStartBlockIndex ()
	{
		
		int idx = 0;
		foreach (var b in blocks) {
			if (b.MyType == "r2start") {
				return idx;
			}
			idx++;
		}
		return -1;
	}
	
	private int _RepadIndex (int val, int offset)
	{
		return (val + (blocks.Count - offset)) % blocks.Count;
	}
}
