/*
 * Loads a track from the "TrackFiles/<name>" text resource and builds it with the TrackModel and
 * EnvironmentModel on the same GameObject. The first line is "x,y,z x,y,z | blocks", giving spawn
 * point, direction and block list. An optional second line describes the environment objects. Init
 * loads the file, then builds the blocks, then the objects. Reset destroys the result and clears
 * the references, so Init must run again afterwards.
 */
using UnityEngine;

[RequireComponent (typeof(EnvironmentModel))]
[RequireComponent (typeof(TrackModel))]
public class TrackEditor : SceneSingleton<TrackEditor>
{
	public TrackModel track;
	
	public EnvironmentModel env;
	
	public string fileTrack;
	
	public string objectDescriptor;
	
	public Vector3 spawnPoint;
	
	public Vector3 spawnDirection;
	
	private string fileName;
	
	public bool close = true;
	
	public TrackModel Track {
		
		get { return track;}
	}
	
	public EnvironmentModel Env {
		
		get { return env;}
	}
	
	public string FileName {
		get { return fileName; }
		
	}
	
	public void Init (string fileTrack)
	{
		
		fileName = fileTrack;
		
		track = GetComponent<TrackModel> ();
		
		env = GetComponent<EnvironmentModel> ();
		
		loadFileTrack ();
		
		this.name = fileName;
		
		makeTrack ();
		if (!string.IsNullOrEmpty (objectDescriptor)) {
			makeObjects ();
		}
	}
	
	public void Reset ()
	{
		Utils.DestroyImmediateAllChildren (this.transform);
		if (track != null) {
			track.flush ();
		}
		if (env != null) {
			if (env.enviromentPivot != null) {
				Utils.DestroyImmediateAllChildren (env.enviromentPivot.transform);
				DestroyImmediate (env.enviromentPivot);
			}
			env.flush ();
		}
		track = null;
		env = null;
		objectDescriptor = null;
		fileName = null;
	}
	
	public void makeTrack ()
	{
		
		int count = 0;
		string t = string.Empty;
		// Blocks are space-separated, each written as "type" or "type*count", e.g. "r2start
		// straight*3" adds four blocks. A non-numeric count makes int.Parse throw.
		string[] blocks = fileTrack.Trim ().Split (' ');
		foreach (var s in blocks) {
			var a = s.Split ('*');
			t = a [0];
			count = 1;
			if (a.Length == 2) {
				count = int.Parse (a [1]);
			}
			for (int i = 0; i < count; i++) {
				var e = new EditorBlock (t);
				track.AddEditorBlock (e);
			}
		}
		track.makeTrackGraphics (spawnPoint, spawnDirection, close);
	}
	
	public void makeObjects ()
	{
		string[] objs = objectDescriptor.Split (' ');
		foreach (var s in objs) {
			var e = new EnviromentObject (s);
			env.AddObject (e);
		}
		
		env.makeObjectsGraphics (spawnPoint, spawnDirection, this.transform);
	}
	
	private void loadFileTrack ()
	{
		var textData = Resources.Load<TextAsset> ("TrackFiles/" + fileName).text;
		var splitted = textData.TrimEnd ().Split ('\n');
		objectDescriptor = null;
		// Only a file of exactly two lines yields an object descriptor. Any further lines leave it
		// null.
		if (splitted.Length == 2) {
			objectDescriptor = splitted [1];
		}
		// The first line must contain '|', otherwise reading a[1] throws.
		var a = splitted [0].Split ('|');
		loadConfig (a [0].Trim ());
		fileTrack = a [1].Trim ();
	}
	
	private void loadConfig (string conf)
	{
		
		var c = conf.Split (' ');
		var a = c [0].Split (',');
			
		spawnPoint.x = Utils.GetFloat (a [0]);
		spawnPoint.y = Utils.GetFloat (a [1]);
		spawnPoint.z = Utils.GetFloat (a [2]);
			
		var b = c [1].Split (',');
			
		spawnDirection.x = Utils.GetFloat (b [0]);
		spawnDirection.y = Utils.GetFloat (b [1]);
		spawnDirection.z = Utils.GetFloat (b [2]);
	}
	
	public void importEnvironmentObjs ()
	{
		objectDescriptor = env.retrieveInstantiatedObjects ();
	}

	public void saveToFile (string filename)
	{
		// Keeps the first line of the loaded file and replaces the rest with the current
		// descriptor, so importEnvironmentObjs must run first to capture any edits.
		var splitted = Resources.Load<TextAsset> ("TrackFiles/" + fileName).text.Split ('\n');
		System.IO.File.WriteAllText (Application.dataPath + "/Resources/TrackFiles/" + filename + ".txt", splitted [0] + "\n" + objectDescriptor);
	}

	public static string printV3 (Vector3 v)
	{
		return normalizeValue (v.x) + "," + normalizeValue (v.y) + "," + normalizeValue (v.z);
	}
	
	public static float normalizeValue (float v)
	{
		// Values within ±0.001 become 0. Others are rounded to three decimals through an
		// invariant-culture string, e.g. 1.23456 becomes 1.235.
		if (v > -0.001 && v < 0.001) {
			return 0f;
		}
		return Utils.GetFloat (v.ToString ("F3", System.Globalization.CultureInfo.InvariantCulture));
	}
}
