using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Grid manager.
/// Keeps track of all grids loaded from the ECU.
/// There should only ever be one grid active at any one time.
/// </summary>
public static class GridManager 
{		
	/// <summary>
	/// Owns every grid read from the ECU or disk; index positions are the ids used for saved
	/// cameras.
	/// </summary>
	public static List<GridData> mGridList;
	private static GridData mCurrentGrid;
	private static GridRenderer mCurrentRenderer;
	private static GridRenderer2D mRenderer2D;
	public static GridRenderer3D mRenderer3D;
	public static bool gridDataLoaded;
    /// <summary>
    /// Refreshed every frame from SweepMenus and returned by CanManipGrid.
    /// </summary>
    private static bool mbMenuClick;

	public static void Initialise()
	{
		mCurrentRenderer = null;
        mbMenuClick = false;
		gridDataLoaded = false;
		mGridList = new List<GridData>();

        TextMesh label = GameObject.Find("Graph Text").GetComponent<TextMesh>();
        label.text = string.Empty;

		label = GameObject.Find("ZLabelText").GetComponent<TextMesh>();
		label.text = string.Empty;

		label = GameObject.Find("XLabelText").GetComponent<TextMesh>();
		label.text = string.Empty;

		label = GameObject.Find("ZLabelText2").GetComponent<TextMesh>();
		label.text = string.Empty;

		label = GameObject.Find("XLabelText2").GetComponent<TextMesh>();
		label.text = string.Empty;

        mRenderer2D = GameObject.Find("Grid").AddComponent<GridRenderer2D>();
		mRenderer3D = GameObject.Find("Grid").AddComponent<GridRenderer3D>();
	}

    /// <summary>
    /// Sweeps menus before updating grids so the grid update sees this frame's click state.
    /// </summary>
    public static void Update()
    {
        mbMenuClick = MenuManager.instance.SweepMenus();
		foreach(GridData gridData in mGridList)
			gridData.Update();
    }

    public static bool CanManipGrid()
    {
        return mbMenuClick;
    }
	
	/// <summary>
	/// Creates a new grid instance, adds it to the grid manager list
	/// </summary>
	/// <returns>
	/// reference to the newly created grid manager grid object
	/// </returns>
	public static GridData CreateGrid(GridData data)
	{	
        mGridList.Add(data);
		
		return data;
	}

	public static GameObject GetLerpData()
	{
		if(mCurrentRenderer != null)
			return mCurrentRenderer.lerpPoint;
		else 
			return null;
	}

    public static bool IsGridActive()
    {
        return mCurrentGrid != null;
    }

	/// <summary>
	/// A grid with no Z step array is drawn in 2D; with one, in 3D.
	/// </summary>
	public static bool IsGrid2D()
	{
		if(mCurrentGrid == null)
			return false;
		return (mCurrentGrid.zStepArrayRaw == null);
	}

	public static bool IsGrid3D()
	{
		if(mCurrentGrid == null)
			return false;
		return (mCurrentGrid.zStepArrayRaw != null);
	}

	public static void SavePrefs()
	{
		PlayerPrefs.SetString("labelAllPoints", GridFlags.labelAllPoints ? "true" : "false");
	}

	/// <summary>
	/// Clears the active grid first so the renderer does not keep data of a removed grid. Index
	/// must be within the list.
	/// </summary>
	public static void RemoveGrid(int gridIndex)
	{
		if(mCurrentGrid == mGridList[gridIndex])
			SetGrid(-1);
		mGridList.Remove(mGridList[gridIndex]);
	}

	/// <summary>
	/// Leaves the current renderer holding its data; the next SetGrid(0) releases it through the
	/// renderer branch.
	/// </summary>
	public static void RemoveAllGrids()
	{
		mCurrentGrid = null;
		mGridList.Clear();
	}
	
	/// <summary>
	/// Sets the grid to draw, based on the index supplied
	/// </summary>
	/// <param name='gridIndex'>
	/// index of the grid in the grid list
	/// </param>
	public static void SetGrid(int gridIndex)
	{
		// With no grids nothing is changed, even for a negative index.
		if(mGridList.Count == 0) return;  //hack to overcome race condition when eeprom is loaded without requester being connected

        GridFlags.playbackMode = false;
		// An index out of range deactivates all drawing: renderer data is released, dial layout
		// saved, then dials destroyed.
		if(gridIndex < 0 || gridIndex >= mGridList.Count)
		{
			if(mCurrentRenderer != null)
				mCurrentRenderer.ReleaseGridData();
			mCurrentGrid = null;
			mCurrentRenderer = null;
			DialManager.SavePrefs();
			DialManager.HideAll();
			return;
		}

		// Reselecting the current grid keeps its camera and dials as they are.
		if(mCurrentGrid == mGridList[gridIndex])
			return;
		
		// Switching from a live grid saves dials and that grid's camera under its old index before
		// the swap; from no grid, dials are restored instead.
		if(mCurrentRenderer != null)
		{
			DialManager.SavePrefs();
			mCurrentRenderer.ReleaseGridData();
			if(IsGrid2D())
				UIManager.Save2DCamera(mGridList.IndexOf(mCurrentGrid));
			else
				UIManager.Save3DCamera(mGridList.IndexOf(mCurrentGrid));
		}
		else
			DialManager.LoadPrefs();

        PlaybackManager playbackManager = MenuManager.instance.playbackManager;
        // Only when leaving the data logging screen: its channels are loaded when it first opens,
        // so saving them before that would erase the saved choice.
        if (playbackManager != null && playbackManager.gameObject.activeSelf)
        {
            playbackManager.ReleasePlaybackData();

            if (playbackManager.orthoWasOpen)
            {
                playbackManager.orthoWasOpen = false;
                MenuManager.instance.orthoScreen.gameObject.SetActive(true);
            }

            playbackManager.gameObject.SetActive(false);
        }
        
		// Renderer and camera are chosen from the new grid, so this must be assigned before the
		// 2D/3D test.
		mCurrentGrid = mGridList[gridIndex];
		
		if(mCurrentGrid.zStepArrayRaw == null)
        {
			mCurrentRenderer = mRenderer2D;
			UIManager.Load2DCamera(gridIndex);
		}
		else
        {
			mCurrentRenderer = mRenderer3D;
			UIManager.Load3DCamera(gridIndex);
		}

		mCurrentRenderer.LoadGridData(mCurrentGrid);
	}
	
	public static int GetNumXSteps()
	{
		return mCurrentRenderer.vx;
	}

	/// <summary>
	/// Valid only while a 3D grid is active; the cast throws on the 2D renderer.
	/// </summary>
	public static int GetNumZSteps()
	{
		return ((GridRenderer3D)mCurrentRenderer).vy;
	}

	public static float GetMaxWidth()
	{
		return mCurrentRenderer.gridWidth;
	}
	
	public static float GetMaxHeight()
	{
		return ((GridRenderer3D)mCurrentRenderer).maxHeight;
	}

	public static void SetGridManipMode(bool isActive)
	{
		if(mCurrentRenderer != null)
			mCurrentRenderer.SetGridManipMode(isActive);
	}

	public static void ReleaseGridData()
	{
		if(mCurrentRenderer != null)
			mCurrentRenderer.ReleaseGridData();
	}

	public static void HandleDragX(int x)
	{
		mCurrentRenderer.HandleDragX(x);
	}

	public static void HandleDragZ(int z)
	{
		((GridRenderer3D)mCurrentRenderer).HandleDragZ(z);
	}

	public static void HandleAxisX(int x, bool isSelected)
	{
		mCurrentRenderer.HandleAxisX(x,isSelected);
	}
	
	public static void HandleAxisZ(int z, bool isSelected)
	{
		((GridRenderer3D)mCurrentRenderer).HandleAxisZ(z, isSelected);
	}
}
