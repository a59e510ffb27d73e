/*
 * Draggable window that lists configuration files in the eeprom folder and either loads one into
 * the grids or saves the active configuration under a chosen name. mIsLoading switches between
 * load and save controls, and mIsXml picks the ".augml" or ".augee" extension for listing and
 * saving. Update rescans the folder every two seconds and OnGUI draws the list. Clicking an entry
 * only copies its name into mFilename, and the Load or Save button then hands that name to
 * LoadFile or SaveFile.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

public class FileBrowser : DragMenu {

    string[] files;

    Vector2 scrollPosition;

    Rect mBackgroundRect;

    private bool mIsLoading;
    /// <summary>
    /// Setting it does not rescan, so the list shows files with the other extension only after the
    /// next two-second refresh.
    /// </summary>
    private bool mIsXml;
    private float timer;

    string mFilename;

    void Start(){
        mFilename = string.Empty;
        timer = 0.0f;
        mX = 100;
		mY = 100;
		files = SearchDirForFiles();
		scrollPosition = new Vector2(0,0);
		mMenuRect = new Rect(mX,mY,400,20);
		mBackgroundRect = new Rect (mX,mY,400,300);
	}


	void Update(){
		timer += Time.deltaTime;
		if (timer > 2.0f) { 
			files = SearchDirForFiles();
			timer = 0.0f;
		}
	}

	void OnGUI(){
		// In load mode, an empty or failed scan means the window is not drawn at all, so it cannot
		// be closed until a file appears.
		if (mIsLoading) {
            if (files == null || files.Length == 0) {
                return;
            }
        }
        GUI.depth = 70;

        Drag();

        // Keeps the 400 by 300 window fully on screen after Drag(); on a 1280-wide screen mX is
        // capped at 880.
        if(mX < 0)
        {
            mX = 0;
        }
        if(mX > Screen.width - 400)
        {
            mX = Screen.width - 400;
        }

        if(mY < 0)
        {
            mY = 0;
        }
        if(mY > Screen.height - 300)
        {
            mY = Screen.height - 300;
        }

        mBackgroundRect.x = mX;
        mBackgroundRect.y = mY; 

		GUILayout.BeginArea (mBackgroundRect,(mIsLoading)?"Load File":"Save File",GUI.skin.window);

		if (files != null)
        {
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(385), GUILayout.Height(250));
            for (int counter = 0; counter < files.Length; ++counter)
            {
                GUILayout.BeginHorizontal();
                if (GUILayout.Button(files[counter]))
                {
                    mFilename = files[counter];
                }
                GUILayout.EndHorizontal();
            }
            GUILayout.EndScrollView();
        }


        GUILayout.BeginHorizontal();
        if (mIsLoading) {
			GUILayout.Label(mFilename);
			if(GUILayout.Button("Load", GUILayout.Width(50)))
            {
				LoadFile(mFilename); 
			}
        } else {
            mFilename = GUILayout.TextField(mFilename);
            if(GUILayout.Button("Save", GUILayout.Width(50)))
            {
                SaveFile(mFilename);
            }
        }

		if(GUILayout.Button("X", GUILayout.Width(30)))
        {
			// Hides rather than destroys the window, and Start does not run again on reactivation,
			// so mFilename keeps its last value for the next opening.
			gameObject.SetActive(false);
		}
        GUILayout.EndHorizontal();

        GUILayout.EndArea();
	}

	public void SetIsLoading(bool isLoading){ mIsLoading = isLoading; }
	public void SetIsXML(bool isXml){ mIsXml = isXml; }

	public string[] SearchDirForFiles()
    {
        List<string> files = new List<string>();
		string folder = GridFlags.appDirectory + "//eeprom//";
		try {
			if(mIsXml){
				files.AddRange(System.IO.Directory.GetFiles(folder, "*.augml"));
			}
			else {
				files.AddRange(System.IO.Directory.GetFiles(folder, "*.augee"));
			}
		}
		catch(System.Exception)
		{
			GridFlags.message = true;
			GridFlags.messageText = Application.dataPath;
			// OnGUI treats null as the failure case and skips the list.
			return null;
		}


        for (int counter = 0; counter < files.Count; ++counter)
        {
			files[counter] = System.IO.Path.GetFileName(files[counter]);
			string[] temp = files[counter].Split('/');
			files[counter] = temp[temp.Length - 1];
        }

        return files.ToArray();
	}

	void LoadFile(string filename)
    {
		string folder = GridFlags.appDirectory + "//eeprom//";
		string path = folder + filename;
		if (File.Exists(path )) {

			List<GridData > data = null;

			// The format follows the chosen file's extension, not mIsXml. Any other extension
			// leaves data null, so the current grids are removed and none are created.
			switch(Path.GetExtension(filename)){
				case ".augee":
					data =VelrotroConfigDataHandler.GetDataGridsFromDiskConfigData(path);
					break;
				case ".augml":
					data = VelrotroConfigDataHandler.GetDataGridsFromDiskConfigDataXML(path);
					break;
			}



			GridManager.RemoveAllGrids();
			if(data != null){
				foreach(GridData gData in data){
					GridManager.CreateGrid(gData);
				}
                GridManager.SetGrid(0);
            } 


           	OptionsMenu optionsMenu = MenuManager.instance.optionsMenu;
			if(optionsMenu != null){
				optionsMenu.ReloadData();
			} else {
				Debug.Log("No poptions");
			}

			GridFlags.gridDataChanged = true;
			GridFlags.loadConfigData = true;

			// The window closes only after a load; a missing file is just logged and the window
			// stays open.
			gameObject.SetActive(false);

		} else {
			Debug.Log("Failed to load file: " + filename + "   " + path);
		}
	}

	void SaveFile(string filename)
    {

		string folder = GridFlags.appDirectory + "//eeprom//";
        int counter = 0;
        

		string filePath = folder + filename;
		string ext = Path.GetExtension(filename);
		string nameonly = Path.GetFileNameWithoutExtension(filename);
		if(mIsXml){
            if(ext != ".augml")
            {
                filePath += ".augml";
            }
            
			// Example: saving "map" as XML tries "map.augml", then "map(0).augml", "map(1).augml"
			// and so on. Retries use the name without its extension, so "map.txt" starts at
			// "map.txt.augml" but retries as "map(0).augml".
			while(File.Exists(filePath)){
				filePath = folder + nameonly + "(" + counter + ").augml";
				counter += 1;
			}

            try{
				Debug.Log("writing file");
				// A false return is turned into an exception so both kinds of failure end at the
				// same message.
				if(!VelrotroConfigDataHandler.SaveActiveConfigDataXML(filePath))
					throw new IOException("Save XML failed");
				
            }
            catch{
				GridFlags.message = true;
				GridFlags.messageText = "Failed to save file";
            }
		}
		else {		
			
			if(ext != ".augee"){
                filePath += ".augee";
            }
			
			while(File.Exists(filePath)){
				filePath = folder + nameonly + "(" + counter + ").augee";
				counter += 1;
			}
			
			try{
				Debug.Log("writing file");
				VelrotroConfigDataHandler.SaveActiveConfigData(filePath);

			}
			catch{
				GridFlags.message = true;
				GridFlags.messageText = "Failed to save file";
			}
		}
	}

}
