/*
 * Shows a draggable window that colours each of 32 fault names green or orange from the bits of
 * the live error-flags value. Start places the window and three rectangles. OnGUI drags and clamps
 * the window and draws an empty titled frame. It then draws two untitled areas over the frame:
 * bits 0 to 15 and the Close button on the left, and bits 16 to 31 from mid-width.
 */
using System;
using UnityEngine;

public class FaultSummary : DragMenu
{
	Rect mBackgroundRect;
	Rect dataNameRect;
	Rect dataRect;
	int height = 500;
	int width = 600;
	
	/// <summary>
	/// Entry i names the fault for bit i of the flags, so the order must match the bit layout; the
	/// two loops read all 32 entries.
	/// </summary>
	string[] faultTypeDescriptions = {"Base Fuel", "Ignition Advance", "Battery Voltage", "Dwell Time", "Injector Dead Time", "Coolant Temperature",
		"Air Temperature", "Ignition Air Temp Comp", "Fuel Air Temp Comp", "Ignition Coolant Comp", "Fuel Coolant Comp", "Map Sensor Error",
		"Throttle Sensor Error", "Coolant Temperature Sensor Error", "Air Temperature Sensor Error", "Flywheel Tooth Sensor Error",
		"Reference ToothSensor Error", "Air Fuel Ratio Sensor Error", "Thermocouple Sensor Error", "EEPROM Error", "Injector Handler",
		"Target AFR", "Ignition AccelAdv", "Speed Calculation", "Boost Duty", "Min Idle Valve PWM", "Ignition Cranking Advance", "Cranking Fuel",
		"Over Boost", "Timer BISR", "Watchdog Reset", "Power Reset"};
	
	public FaultSummary ()
	{

	}
	
	void Start ()
	{
		mX = (int)((Screen.width - 260) * 0.5f);
		mY = 100;
		mMenuRect = new Rect(mX, mY, width, 20);
		
		mBackgroundRect = new Rect (mX, mY, width, height);
		dataNameRect = new Rect (mX + 20, mY, width, height);
		// The right column starts at half the width, 300 pixels in from the window's left edge.
		dataRect = new Rect (mX + width / 2, mY, width / 2, height);
	}
	
	void Update ()
	{
		
	}
	
	void OnGUI ()
	{
		GUI.depth = 50;
		Drag();
		
		if (mX < 0) {
			mX = 0;
		}
		if (mX > Screen.width - width) {
			mX = Screen.width - width;
		}
		if (mY < 0) {
			mY = 0;
		}
		if (mY > Screen.height - height) {
			mY = Screen.height - height;
		}
		
		// All three rectangles follow the clamped position so the columns stay aligned with the
		// frame.
		mBackgroundRect.x = mX;
		mBackgroundRect.y = mY;
		dataRect.x = mX + width / 2;
		dataRect.y = mY;
		dataNameRect.x = mX + 20;
		dataNameRect.y = mY;
		
		GUILayout.BeginArea(mBackgroundRect, "Fault Summary", GUI.skin.window);
		GUILayout.BeginVertical ();
		
		GUILayout.EndVertical ();
		GUILayout.EndArea();
		
		GUILayout.BeginArea(dataNameRect);
		GUILayout.BeginVertical ();
		// The blank label keeps the list below the frame's title bar.
		GUILayout.Label (string.Empty);
		Color orange = new Color(0.96f, 0.72f, 0.0f);
		int errorFlagsInt = 0;
		// A failed lookup leaves errorFlagsInt at 0, so every fault shows green and the GUI pass
		// still completes.
		try {
			errorFlagsInt = VelroTroLiveDataManager_001.GetDataItemFromLiveDataType(LiveDataTypes.ErrorFlags).rawValue;
		} 
		catch (Exception)
		{
		}
		
		for(int i = 0; i < 16; i++)
		{
			GUI.contentColor = Color.green;
			// A set bit is drawn orange; e.g. flags 0x5 set bits 0 and 2, marking Base Fuel and
			// Battery Voltage.
			if ((errorFlagsInt & (1 << i)) != 0)
				GUI.contentColor = orange;
			
			GUILayout.Label (faultTypeDescriptions[i]);
		}
		// Reset so the blank row and the Close button are not tinted by the last fault colour.
		GUI.contentColor = Color.white;
		GUILayout.Label (string.Empty);
		if (GUILayout.Button ("Close" ,GUILayout.Width (100))) {
			this.gameObject.SetActive(false);
		}
		
		GUILayout.EndVertical ();
		GUILayout.EndArea();
		
		GUILayout.BeginArea(dataRect);
		GUILayout.BeginVertical ();
		GUILayout.Label (string.Empty);
		for(int i = 16; i < 32; i++)
		{
			GUI.contentColor = Color.green;
			// 1 << 31 is the int's sign bit, and the non-zero test still detects it, so bit 31 is
			// read correctly.
			if ((errorFlagsInt & (1 << i)) != 0)
				GUI.contentColor = orange;
			
			GUILayout.Label (faultTypeDescriptions[i]);
		}
		
		GUILayout.EndVertical ();
		GUILayout.EndArea();
	}
}
