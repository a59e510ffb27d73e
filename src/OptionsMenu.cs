/*
 * Each row shows one ECU variable. Booleans appear as a toggle that writes 1 or 0 at once, and
 * other values as a text field whose contents are applied, after range clamping, only when Set is
 * pressed. Any change raises GridFlags.gridDataChanged. pInputStats keeps the typed text apart
 * from the stored numbers, and ReloadData rebuilds it after a new configuration has been loaded.
 */
using UnityEngine;

/// <summary>
/// ECU settings window; it edits VelrotroConfigDataHandler's pStats array in place, one row per
/// entry in pECUvars.
/// </summary>
public class OptionsMenu : DragMenu {
	
	Vector2 scrollPosition;
	
	Rect mBackgroundRect;

    public ushort[] pStats;
    /// <summary>
    /// Typed text per variable, kept so a half-typed or invalid entry persists across GUI passes
    /// without touching pStats.
    /// </summary>
    public string[] pInputStats;

    public ECUVariableInfo[] pECUvars;

    void Start(){
        Debug.Log("Starting OptionsMenu");
		mX = 100;
		mY = 100;
		
		scrollPosition = new Vector2(0,0);
		mMenuRect = new Rect(mX,mY,400,20);
		mBackgroundRect = new Rect (mX,mY,400,300);

        pECUvars = VelrotroConfigDataHandler.pECUvars;
        pStats = VelrotroConfigDataHandler.pStats;

        // A null pStats gives an empty text array here.
        pInputStats = new string[pStats == null ? 0 : pStats.Length];
        for (int i = 0; i < pInputStats.Length; ++i)
        {
            pInputStats[i] = pStats[i].ToString();
        }
    }
	
	void Update(){
    }
	
	void OnGUI(){
        GUI.depth = 60;

        Drag ();
        
        mBackgroundRect.x = mX;
        mBackgroundRect.y = mY;

        GUILayout.BeginArea (mBackgroundRect,"ECU Settings",GUI.skin.window);
		scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(385), GUILayout.Height(250));

        if (pStats != null)
        {
            // Rows follow pECUvars, so pStats and pInputStats must have at least as many entries;
            // a null pStats skips all rows.
            for (int i = 0; i < pECUvars.Length; ++i)
            {
                GUILayout.BeginHorizontal();
                if (pECUvars[i].variableIsBool)
                {
                    GUILayout.Label(pECUvars[i].name, GUILayout.Width(120));
                    ushort originalStat = pStats[i];
                    // Only 1 counts as checked. A stored value such as 2 shows unchecked and is
                    // written back as 0 on the next pass, which also raises gridDataChanged.
                    pStats[i] = GUILayout.Toggle(pStats[i] == 1, "") ? (ushort)1 : (ushort)0;
                    if (pStats[i] != originalStat)
                    {
                        GridFlags.gridDataChanged = true;
                    }
                }
                else
                {
                    string unitString = (pECUvars[i].variableUnit != string.Empty) ? " (" + pECUvars[i].variableUnit + ")" : "";

                    GUILayout.Label(pECUvars[i].name + unitString, GUILayout.Width(120));
                    string value = GUILayout.TextField(pInputStats[i], GUILayout.Width(100));
                    if (value != pInputStats[i])
                    {
                        pInputStats[i] = value;
                    }
                    GUILayout.Label(pStats[i].ToString());
                    ushort parsed;

                    if (GUILayout.Button("Set", GUILayout.Width(40)))
                    {
                        // Text that is not a whole number from 0 to 65535, such as "-5" or "abc",
                        // is ignored and pStats keeps its value.
                        if (ushort.TryParse(pInputStats[i], out parsed))
                        {
                            // Example: with limits 10 to 100, typing "250" stores 100 and typing
                            // "3" stores 10.
                            if (parsed > pECUvars[i].maxValue) { parsed = pECUvars[i].maxValue; }
                            else if (parsed < pECUvars[i].minValue) { parsed = pECUvars[i].minValue; }
                            pStats[i] = parsed;
                            GridFlags.gridDataChanged = true;
                        }
                    }
                }
                GUILayout.EndHorizontal();
            }
        }		
		GUILayout.EndScrollView();
		
        GUILayout.BeginHorizontal();
        
		if(GUILayout.Button("X", GUILayout.Width(30)))
        {
            gameObject.SetActive(false);
        }
        GUILayout.EndHorizontal();
        
        GUILayout.EndArea ();
	}

    public void ReloadData()
    {
        pECUvars = VelrotroConfigDataHandler.pECUvars;
        pStats = VelrotroConfigDataHandler.pStats;

        // When pStats is null, pECUvars and pStats are still replaced but the previous text
        // entries stay in place.
        if (pStats != null)
        {
            pInputStats = new string[pStats.Length];
            for (int i = 0; i < pStats.Length; ++i)
            {
                pInputStats[i] = pStats[i].ToString();
            }
            Debug.Log("Reloading ECU variables");
        }
    }

    public string GetName(int i){
        return pECUvars[i].name;
    }

    public float GetValue(int i){
        // Returns the raw stored number widened to float.
        return pStats[i];
    }
    
    public int GetNumStats(){
        return pECUvars.Length;
    }
	
	public void LoadPrefs(){}
	public void SavePrefs(){}
}
