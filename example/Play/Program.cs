// The host's part (what Unity's player does): opens a scene layout, runs the player loop,
// turns typed lines into input and prints what the screen shows. No game logic lives here.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Main resets the player loop and loads the scene named by the first argument, or splash when
	/// there is none. It then reads one command per line from standard input until input ends, the
	/// quit command is given, or the game sets PlayerLoop.quit.
	/// </summary>
	static void Main(string[] args)
	{
		PlayerLoop.Reset();
		Load(args.Length > 0 ? args[0] : "splash");
		string line;
		while((line = Console.ReadLine()) != null)
		{
			// A line splits into at most two parts, so a path or text containing spaces stays
			// whole. For example, "type Panel/Input hello world" gives the command "type" and the
			// argument "Panel/Input hello world".
			string[] words = line.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if(words.Length == 0 || words[0].StartsWith("#"))
				continue;
			string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
			switch(words[0])
			{
				case "frames":
					int frames;
					if(!int.TryParse(arg, out frames)) { Console.WriteLine("not a number " + arg); break; }
					PlayerLoop.Frames(frames);
					break;
				case "wait":
					float seconds;
					// Parsing uses the invariant culture, so "0.5" reads the same whatever the
					// machine's locale is.
					if(!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) { Console.WriteLine("not a number " + arg); break; }
					PlayerLoop.Seconds(seconds);
					break;
				case "load": Load(arg); break;
				case "key":
					KeyCode key;
					// The key name is matched without regard to case, so "escape" finds
					// KeyCode.Escape.
					if(!Enum.TryParse(arg, true, out key)) { Console.WriteLine("no key " + arg); break; }
					Input.Press(key);
					PlayerLoop.Frames(2);
					break;
				case "click":
					GameObject target = GameObject.Find(arg);
					if(target == null) { Console.WriteLine("no object " + arg); break; }
					UICamera.Click(target);
					PlayerLoop.Frame();
					break;
				case "press":
				case "unpress":
					GameObject pressed = GameObject.Find(arg);
					if(pressed == null) { Console.WriteLine("no object " + arg); break; }
					// The same case serves both commands, and the flag is true only for "press".
					UICamera.Press(pressed, words[0] == "press");
					PlayerLoop.Frame();
					break;
				case "type":
					// The first word is the object path and the rest is the text, which may be
					// empty. An input field gets the text as its value and then runs its submit
					// handlers. A slider gets the parsed number and its drag-finished callback.
					// Anything else prints "no input".
					string[] pathText = arg.Split(new char[] { ' ' }, 2);
					GameObject field = GameObject.Find(pathText[0]);
					string text = pathText.Length > 1 ? pathText[1] : string.Empty;
					UIInput input = field != null ? field.GetComponent<UIInput>() : null;
					UISlider slider = field != null ? field.GetComponent<UISlider>() : null;
					if(input != null)
					{
						input.value = text;
						EventDelegate.Execute(input.onSubmit);
					}
					else if(slider != null)
					{
						// a slider dragged to that value
						float value;
						if(!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) { Console.WriteLine("not a number " + text); break; }
						slider.value = value;
						if(slider.onDragFinished != null)
							slider.onDragFinished();
					}
					else { Console.WriteLine("no input " + pathText[0]); break; }
					PlayerLoop.Frame();
					break;
				case "drag":
					// across the screen by DX pixels, or onto another object (drag and drop)
					string[] pathTo = arg.Split(new char[] { ' ' }, 2);
					GameObject dragged = GameObject.Find(pathTo[0]);
					string to = pathTo.Length > 1 ? pathTo[1].Trim() : string.Empty;
					float dx;
					// A second part that parses as a number is a horizontal offset, and onto stays
					// null. Otherwise the second part is looked up as an object path.
					GameObject onto = float.TryParse(to, NumberStyles.Float, CultureInfo.InvariantCulture, out dx) ? null : GameObject.Find(to);
					if(dragged == null) { Console.WriteLine("no object " + pathTo[0]); break; }
					// An offset of 0 with no target object leaves nothing to drag, so the command
					// reports the missing object.
					if(onto == null && dx == 0f) { Console.WriteLine("no object " + to); break; }
					UICamera.Drag(dragged, dx, onto);
					PlayerLoop.Frame();
					break;
				// With a path, this lists the object's direct children. Without one, it prints
				// every visible label and sprite.
				case "show": if(arg.Length > 0) ShowChildren(arg); else Show(); break;
				case "quit": Application.Quit(); return;
				default: Console.WriteLine("commands: frames N, wait SECONDS, click PATH, press PATH, unpress PATH, key NAME, type PATH TEXT, drag PATH DX|ONTO, show [PATH], load SCENE, quit"); break;
			}
			// the game quit (e.g. the back key on the first screen)
			if(PlayerLoop.quit)
				return;
		}
	}

	/// <summary>
	/// Both the startup scene and the load command go through this method, so each scene load is
	/// followed by one frame of the player loop.
	/// </summary>
	static void Load(string scene)
	{
		Application.LoadLevel(scene);
		PlayerLoop.Frame();
	}

	static void Show()
	{
		// Each visible label with non-empty text and each visible sprite is printed with its full
		// hierarchy path.
		Console.WriteLine("scene " + Application.loadedLevelName);
		// what is not faded out or empty
		foreach(UILabel label in UnityEngine.Object.FindObjectsOfType(typeof(UILabel)))
			if(label.isVisible && !string.IsNullOrEmpty(label.text))
				Console.WriteLine("label " + PathOf(label.transform) + ": " + label.text);
		foreach(UISprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(UISprite)))
			if(sprite.isVisible)
				Console.WriteLine("sprite " + PathOf(sprite.transform) + ": " + sprite.spriteName);
	}

	// an object's children, by name
	static void ShowChildren(string path)
	{
		GameObject go = GameObject.Find(path);
		if(go == null) { Console.WriteLine("no object " + path); return; }
		string names = string.Empty;
		// Enumerating a Transform yields only its direct children, not deeper descendants.
		foreach(Transform child in go.transform)
			names += " " + child.name;
		Console.WriteLine("object " + path + ": " + go.transform.childCount + " children:" + names);
	}

	static string PathOf(Transform t)
	{
		// The path is built from the root down. For example, a Button under Panel under "UI Root"
		// gives "UI Root/Panel/Button".
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}
}
