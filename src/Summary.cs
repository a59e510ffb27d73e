/*
 * Draws a draggable, scrolling window with one row per live data stream, showing its name, latest
 * value with unit, and the lowest and highest values, plus a Reset button for those statistics and
 * a close button.
 */
using System;
using UnityEngine;

/// <summary>
/// Lists every live data stream with its latest value, unit and the lowest and highest values seen.
/// </summary>
public class Summary : DragMenu
{
	Vector2 scrollPosition;
	Rect mBackgroundRect;
	int height = 400;
	int width = 500;
	
	void Start ()
	{
		// Centres the window horizontally; with a 1280-wide screen, (1280 − 500) × 0.5 = 390.
		mX = (int)((Screen.width - width) * 0.5f);
		mY = 100;
		scrollPosition = new Vector2(0, 0);
		mMenuRect = new Rect(mX, mY, width, 20);
		
		mBackgroundRect = new Rect (mX, mY, width, height);
	}
	
	void OnGUI ()
	{
		GUI.depth = 50;
		Drag();
		
		// Copied after Drag so the background follows any move made this frame.
		mBackgroundRect.x = mX;
		mBackgroundRect.y = mY;
		
		GUILayout.BeginArea(mBackgroundRect, "ECU Summary", GUI.skin.window);
		// Narrower and shorter than the area, leaving room for the title bar and the button row
		// below.
		scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(width - 15), GUILayout.Height(height - 60));
		
		foreach (VelroTroLiveDataStream_001 ds in VelroTroLiveDataManager_001.dataStreams)
		{
			GUILayout.BeginHorizontal ();
			GUILayout.Label (ds.streamName, GUILayout.Width(200));
			// A stream with no items yet shows an empty value.
			VelroTroLiveDataStreamItem_001 item = VelroTroLiveDataManager_001.GetLatestDataItemFromStream(ds);
			GUILayout.Label ((item != null ? item.liveDataValue.ToString() : string.Empty) + " " + ds.streamUnitString, GUILayout.Width(100));
			GUILayout.Label (ds.dataMin.ToString(), GUILayout.Width(80));
			GUILayout.Label (ds.dataMax.ToString(), GUILayout.Width(80));
			GUILayout.EndHorizontal ();
		}
		
		GUILayout.EndScrollView();
		GUILayout.BeginHorizontal ();
		if (GUILayout.Button ("Reset", GUILayout.Width (60))) {
			VelroTroLiveDataManager_001.ResetDataStreamStats();
		}
		if (GUILayout.Button ("X", GUILayout.Width (30))) {
			// The window stays hidden until its GameObject is activated again.
			this.gameObject.SetActive(false);
		}
		GUILayout.EndHorizontal ();
		GUILayout.EndArea();
	}
}
