/*
 * Shows a draggable, centred window with version numbers and packet counters, drawn on every GUI
 * pass. Start sizes and places the window once. It is made taller when the dyno interface flag is
 * set, which leaves room for the extra UDP line. OnGUI moves the window through the inherited
 * Drag, clamps it on screen and lays out the labels.
 */
using System;
using UnityEngine;

public class About : DragMenu
{
	Rect mBackgroundRect;
	int height = 240;
	
	public About ()
	{

	}
	
	void Start ()
	{
		if (GridFlags.dynoInterfaceEnabled) {
			height = 255;
		}
		// Centres on a 260-pixel width; e.g. on a 1920-wide screen mX = (1920 - 260) * 0.5 = 830.
		mX = (int)((Screen.width - 260) * 0.5f);
		mY = (int)((Screen.height - 123) * 0.5f);
		mMenuRect = new Rect(mX, mY, 275, 20);
		
		mBackgroundRect = new Rect (mX, mY, 275, height);
	}
	
	void Update ()
	{
		
	}
	
	void OnGUI ()
	{
		GUI.depth = 50;
		Drag();
		
		// The clamp runs after Drag so the 275-wide window stays on screen, and the bottom bound
		// uses the height chosen in Start.
		if (mX < 0) {
			mX = 0;
		}
		if (mX >Screen.width - 275) {
			mX = Screen.width - 275;
		}
		if (mY < 0) {
			mY = 0;
		}
		if (mY > Screen.height - height) {
			mY = Screen.height - height;
		}
		
		mBackgroundRect.x = mX;
		mBackgroundRect.y = mY;
		
		GUILayout.BeginArea(mBackgroundRect, "About", GUI.skin.window);
		GUILayout.BeginVertical ();
		
		GUILayout.Label ("Contoso Engineering 3D Tuning Software");
		GUILayout.Label ("Created by Alex Sample & Sam Example 2012");
	
		GUILayout.Label ("3D Tuner Version: " + GridFlags.TunerVersion);
		GUILayout.Label ("ECU Code Version: " + GridFlags.ECUCodeVersion);
		if (GridFlags.dynoInterfaceEnabled) {
			GUILayout.Label ("UDP Packets: " + GridFlags.UDPPackets);
		}
		// If reading the serial handler throws, the catch still draws both lines with zeros, so
		// the layout keeps the same rows.
		try {
			GUILayout.Label ("COM Port: " + VelrotroConfigDataHandler.serialHandler.serialPortNamePublic);
			GUILayout.Label ("Serial Packets: " + VelrotroConfigDataHandler.serialHandler.GetPacketCount);
		} catch {
			GUILayout.Label ("COM Port: 0");
			GUILayout.Label ("Serial Packets: 0");
		}
		
		if (GUILayout.Button ("X" ,GUILayout.Width (30))) {
			this.gameObject.SetActive(false);
		}
		
		GUILayout.EndVertical ();
		GUILayout.EndArea();
	}
}
