// The track editor's host (what Unity's editor inspector does with TrackEditor): opens a layout holding TrackEditor, builds a
// track file with Init, moves its first scenery object 5 units along x, captures the scenery and saves it as another track file,
// then prints that file.  dotnet run --project example/TrackEditor -- [TRACK [SAVED]]  (default t1, then TRACK_edited)
using System;
using UnityEngine;

static class Program
{
	static void Main(string[] args)
	{
		string track = args.Length > 0 ? args[0] : "t1";
		string saved = args.Length > 1 ? args[1] : track + "_edited";
		PlayerLoop.Reset();
		Application.LoadLevel("track_generator");
		PlayerLoop.Frame();

		TrackEditor editor = TrackEditor.Instance;
		editor.Reset();
		editor.Init(track);
		editor.Env.enviromentPivot.transform.GetChild(0).localPosition += new Vector3(5f, 0f, 0f);
		editor.importEnvironmentObjs();
		editor.saveToFile(saved);
		Console.WriteLine(Resources.Load<TextAsset>("TrackFiles/" + saved).text);
	}
}
