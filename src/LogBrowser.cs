/*
 * Draggable window that lists the ".csv" data logs in a "log" folder relative to the working
 * directory and reads a chosen one. SearchDirForFiles strips the ".csv" suffix for display and
 * LoadFile adds it back, so the two must agree on that extension. Clicking a name only stores it
 * in mFilename; the Load button passes it to LoadFile.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class LogBrowser : DragMenu {
    string[] files;

    Vector2 scrollPosition;

    Rect mBackgroundRect;

    private float timer;

    string mFilename;

    void Start() {
        mFilename = string.Empty;
        timer = 0.0f;
		mX = 100;
		mY = 100;
		files = SearchDirForFiles();
		scrollPosition = new Vector2(0,0);
		mMenuRect = new Rect(mX,mY,400,20);
		mBackgroundRect = new Rect (mX,mY,400,300);
	}
	
	/// <summary>
	/// Rescans every two seconds so logs written while the window is open appear without reopening
	/// it.
	/// </summary>
	void Update () {
		timer += Time.deltaTime;
		if (timer > 2.0f) { 
			files = SearchDirForFiles();
			timer = 0.0f;
		}
	}
	
	void OnGUI(){
		GUI.depth = 70;
		
		Drag ();
		
		mBackgroundRect.x = mX;
		mBackgroundRect.y = mY;
		
		GUILayout.BeginArea (mBackgroundRect,"Load Data Log",GUI.skin.window);

		scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(385), GUILayout.Height(250));
        for (int counter = 0; counter < files.Length; ++counter)
        {
            GUILayout.BeginHorizontal();

			if (GUILayout.Button (files[counter])) {
				mFilename = files[counter];
			}
			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();

        GUILayout.BeginHorizontal();
        GUILayout.Label (mFilename);
		
		if(GUILayout.Button("Load", GUILayout.Width(50)))
        {
			LoadFile (mFilename);
		}

		if(GUILayout.Button("X", GUILayout.Width(30)))
        {
			// Destroys only this component; its GameObject stays in the scene.
			Destroy (this);
		}
        GUILayout.EndHorizontal();

        GUILayout.EndArea ();
	}

	public static string[] SearchDirForFiles()
    {
        List<string> files = new List<string>();
		// No "log" folder yet means no logs.
		if (!Directory.Exists("log")) return files.ToArray();
		files.AddRange(System.IO.Directory.GetFiles("log","*.csv"));
        for (int counter = 0; counter < files.Count; ++counter)
        {
			files[counter] = System.IO.Path.GetFileName(files[counter]);
			string[] temp = files[counter].Split('/');
			files[counter] = temp[temp.Length - 1];
			// Drops the last four characters, the ".csv" suffix, so "run1.csv" is listed as
			// "run1".
			files[counter] = files[counter].Remove(files[counter].Length -4,4);
		}
        return files.ToArray();
	}

	void LoadFile(string filename){
		string ext = ".csv";
		string folder = "log" + Path.DirectorySeparatorChar;
		string path = folder + filename + ext;
		string contents = string.Empty;
		
		if (File.Exists(path)) {
			
			contents = File.ReadAllText (path);
			

			// The split result stays local; only its length and the raw text are written to the
			// Unity console.
			string[] arr = contents.Split (',');
			Debug.Log (arr.Length);
			Debug.Log (contents);
		} else {
			Debug.Log("Failed to load data log: " + filename + "   " + path);
		}
	}
}
