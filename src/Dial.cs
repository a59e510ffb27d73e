using UnityEngine;

/// <summary>
/// Movable gauge bound to one live data stream; the value is clamped to the stream's range and the
/// panel shakes while outside an enabled alarm band.
/// </summary>
public class Dial : DragMenu
{
	private float mCurrent = 0f;
	private float mMax = 1f;
	private float mMin = 0f;
	private float mAlarmMin;
	private float mAlarmMax = 1f;
	private float scalar = 0f;
	private Vector2 scrollPosition;
	private	string mName = "Default Dial";
    private	string unit = string.Empty;

	private bool listExpand = false;
	private bool alarmExpand = false;
	private bool	mAlarmEnabled = false;
	

	public bool isInAlarm = false;

	public VelroTroLiveDataStream_001 liveDataStream = null;

	private string minText = string.Empty;
	private string maxText = string.Empty;
	
	private Rect mBackgroundRect;
	
	private int mDialID = -1;
	
	private float angle = 0.0f;
	public float maxTextSize = 100.0f;

    public static Texture2D greenGauge;

	public Dial()
	{
	}

	public float GetCurrent()
	{
		return mCurrent;
	}

	public float GetMax()
	{
		return mMax;
	}

	/// <summary>
	/// Clamps into [mMin, mMax]; the max check runs first, so if mMin &gt; mMax the result is mMin.
	/// </summary>
	public void SetCurrent(float value)
	{
		if(value > mMax)
		{
			value = mMax;
		}
		if(value < mMin)
		{
			value = mMin;
		}

		mCurrent = value;
	}

	public int GetX()
	{
		return mX;
	}

	public int GetY()
	{
		return mY;
	}

	public int GetID()
	{
		return mDialID;
	}

	public float GetAlarmMin()
	{
		return mAlarmMin;
	}

	public float GetAlarmMax()
	{
		return mAlarmMax;
	}

    public bool GetAlarmEnabled()
	{
		return mAlarmEnabled;
	}

    /// <summary>
    /// Sets the x positon of the Dial.
    /// </summary>
    /// <param name="value"></param>
	public void SetX(int value)
	{
		mX = value;
	}

    /// <summary>
    /// Sets the y position of the dial.
    /// </summary>
    /// <param name="value"></param>
	public void SetY(int value)
	{
		mY = value;
	}

    /// <summary>
    /// Sets the min value of the dial.
    /// </summary>
    /// <param name="value"></param>
	public void SetMin(float value)
	{
		mMin = value;
	}

    /// <summary>
    /// Sets the cap for the max value of the dial.
    /// </summary>
    /// <param name="value"></param>
	public void SetMax(float value)
	{
		mMax = value;
	}

    /// <summary>
    /// Sets the minimum alarm value.
    /// </summary>
    /// <param name="min"></param>
	public void SetAlarmMin(float min)
	{
		// The text field is refreshed too, so the alarm panel shows the new value rather than
		// stale input.
		mAlarmMin = min;
		minText = mAlarmMin.ToString();
	}

    /// <summary>
    /// Sets the maximum alarm value.
    /// </summary>
    /// <param name="max"></param>
	public void SetAlarmMax(float max)
	{
		mAlarmMax = max;
		maxText = mAlarmMax.ToString();
	}

    /// <summary>
    /// Sets whether or not the alarm fields will be monitored.
    /// </summary>
    /// <param name="isEnabled"></param>
	public void SetAlarmEnabled(bool isEnabled)
	{
		mAlarmEnabled = isEnabled;
	}


    /// <summary>
    /// Sets the name of the dial
    /// </summary>
    /// <param name="name"></param>
	public void SetName(string name)
	{
		mName = name;
	}

    /// <summary>
    /// Sets the unit label.
    /// </summary>
    /// <param name="value"></param>
	public void SetUnit(string value)
	{
		unit = value;
	}

    /// <summary>
    /// The current data is scaled to the min and max for aesthetic purposes. 
    /// Used when displaying the value in the dial.
    /// </summary>
    /// <returns></returns>
	public float GetCurrentScalar()
	{
		return (mCurrent - mMin)/(mMax - mMin);
	}

    /// <summary>
    /// Initializes the dial. 
    /// </summary>
    /// <param name="x">x position on the screen.</param>
    /// <param name="y">y position on the screen.</param>
    /// <param name="isDragging">Is being dragged.</param>
    /// <param name="streamID">ID of the VelroTroLiveDataStream_001 that is live.</param>
    public void Init(int x, int y, bool isDragging, int streamID)
	{
		mX = x;
		mY = y;
		this.dragging = isDragging;
		mMenuRect = new Rect(mX, mY, 190, 20);
		mBackgroundRect = new Rect(mX, mY, 190, 98);
		this.ChangeStream(streamID);

        
		
		// Widen the stream picker to fit the longest stream name, plus 60 for padding and the
		// scrollbar.
		GUIStyle gs = new GUIStyle();
		for(int i = 0; i < VelroTroLiveDataManager_001.dataStreams.Count; i++)
		{
			Vector2 size = gs.CalcSize(new GUIContent(VelroTroLiveDataManager_001.dataStreams[i].streamName));
			if(size.x > maxTextSize)
			{
				maxTextSize = size.x;
			}
		}
		maxTextSize += 60;
	}

	/// <summary>
	/// Changes the stream.
	/// </summary>
	/// <param name="streamID">Stream I.</param>
	public void ChangeStream(int streamID)
	{
		mDialID = streamID;
		if(streamID < 0 || streamID >= VelroTroLiveDataManager_001.dataStreams.Count)
		{
			liveDataStream = null;
		}
		else
		{
			liveDataStream = VelroTroLiveDataManager_001.dataStreams[streamID];
		}
		
		if(liveDataStream == null)
		{
			mCurrent = 0;
			mMax = 1;
			mMin = 0;
			mName = "None";
			unit = string.Empty;
		}
		else
		{
			mCurrent = liveDataStream.min;
			mMax = liveDataStream.max;
			mMin = liveDataStream.min;
			// Rebinding resets the alarm band to the full stream range, discarding earlier alarm
			// limits.
			mAlarmMax = mMax;
			mAlarmMin = mMin;
			minText = mMin.ToString();
			maxText = mMax.ToString();
			mName = liveDataStream.streamName;
			unit = liveDataStream.streamUnitString;
		}
		GUIStyle gs = new GUIStyle();
		Vector2 textSize = gs.CalcSize(new GUIContent(mName));
		// Names under 170 wide get a fixed 210 width; longer ones get 40 of padding.
		mMenuRect.width = (textSize.x < 170)? 210 : (textSize.x + 40);
		mBackgroundRect.width = mMenuRect.width;
	}

	// Use this for initialization
	void Start () 
	{
		scrollPosition = new Vector2(0, 0);
        greenGauge = Resources.Load("GaugeGreen") as Texture2D;
	}
	
	// Update is called once per frame
	void Update () 
	{
		// The alarm flag is recomputed every frame, so it clears as soon as the value returns into
		// range.
		isInAlarm = false;
		if(mAlarmEnabled)
		{
			if(mCurrent > mAlarmMax || mCurrent < mAlarmMin)
			{
				isInAlarm = true;
                Debug.Log("larm2");
			}
		}


		// The latest item is fetched twice; both calls must return an item for the value to
		// update.
		if(this.liveDataStream != null && VelroTroLiveDataManager_001.GetLatestDataItemFromStream(liveDataStream) != null)
		{
            // Pull the latest data from the live data stream and update
			SetCurrent(VelroTroLiveDataManager_001.GetLatestDataItemFromStream(liveDataStream).liveDataValue);
			// Cached here so OnGUI does not recompute it; keeps its last value while no data
			// arrives.
			scalar = (mCurrent - mMin)/(mMax - mMin);
		}
	}
	
	
	void OnGUI()
	{
		Drag ();

		if(dragging)
		{
			// Lower depth draws on top, so the dial being dragged sits above the others.
			GUI.depth = 30;
		}
		else
		{
			GUI.depth = 90;
		}
		// Keep the whole panel on screen; the right and bottom clamps run before the left and top
		// ones, so a screen smaller than the panel ends at 0.
		if(mX > (Screen.width - mBackgroundRect.width))
		{
			mX = (int) (Screen.width - mBackgroundRect.width); 
		}
		if(mX < 0)
		{
			mX = 0;
		}
		if(mY > (Screen.height - mBackgroundRect.height))
		{
			mY = (int) (Screen.height - mBackgroundRect.height); 
		}
		if(mY < 0)
		{
			mY = 0;
		}
		int x = mX;
		int y = mY;
		
		// Jitter of -3..+2 pixels per frame on the drawn position only; mX and mY stay put so the
		// shake does not drift.
		if(isInAlarm == true)
		{
			x = x + (int) (Random.value * 6) - 3;
			y = y + (int) (Random.value * 6) - 3;
		}
		
		mMenuRect.x = mX;
		mMenuRect.y = mY;
		mBackgroundRect.x = x;
		mBackgroundRect.y = y;
		
		GUILayout.BeginArea (mBackgroundRect, mName, GUI.skin.window);
		
		GUILayout.BeginVertical ();

		GUILayout.BeginHorizontal();
		
		// Slides the 30-wide marker across the panel in proportion to the scalar, leaving 50 of
		// margin.
		GUILayout.Space((mBackgroundRect.width - 50) * scalar);
		GUILayout.Box(string.Empty, GUILayout.Width(30));
		GUILayout.EndHorizontal();
		
		// Shows the current value of the dial.
		GUILayout.Label(mCurrent + " " + unit);
		
		GUILayout.EndVertical();
		
		
		GUILayout.BeginHorizontal ();
		
		if(GUILayout.Button("X", GUILayout.Width(30)))
		{
			isInAlarm = false;
			DialManager.RemoveDial (this);
		}
		if(GUILayout.Button("Set Dial"))
		{
			listExpand = !listExpand;
			alarmExpand = false;
		}
		// The content colour is global, so it is set green only around this button and restored
		// afterwards.
		if(mAlarmEnabled)
		{
			GUI.contentColor = Color.green;	
		}
		if(GUILayout.Button("Set Alarm"))
		{
			alarmExpand = !alarmExpand;
			listExpand = false;
		}
		if(mAlarmEnabled)
		{
			GUI.contentColor = Color.white;	
		}
		GUILayout.EndHorizontal ();
		GUILayout.EndArea();

		if(listExpand)
		{
			float x1, y1;
			// Keep the 300-high stream list on screen vertically.
			y1 = (y + 300 <= Screen.height) ? y : Screen.height-300;
			
			// Open the list to the left when there is no room on the right; the 18 allows for the
			// scrollbar.
			if(x + mBackgroundRect.width + (maxTextSize + 18) > Screen.width)
			{
				x1 = x-(maxTextSize + 18);
			}
			else
			{
				x1 = x + mBackgroundRect.width -2;
			}
            
			GUILayout.BeginArea(new Rect(x1, y1, maxTextSize+20, 300), "Dials", GUI.skin.window);
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(maxTextSize), GUILayout.Height(275));
			
			GUILayout.BeginVertical();

			for(int i = 0; i < VelroTroLiveDataManager_001.dataStreams.Count; i++)
			{
				if(GUILayout.Button(VelroTroLiveDataManager_001.dataStreams[i].streamName))
				{
					ChangeStream(i);
					listExpand = false;
				}
			}


			GUILayout.EndVertical();
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}

		else if(alarmExpand)
		{
			if(x + mBackgroundRect.width + 198 > Screen.width)
			{
				GUILayout.BeginArea (new Rect(x-198, y, 200, mBackgroundRect.height), "Dial Alarm", GUI.skin.window);
			}
			else
			{
				GUILayout.BeginArea (new Rect(x + mBackgroundRect.width -2, y, 200, mBackgroundRect.height), "Dial Alarm", GUI.skin.window);
			}

			
			GUILayout.BeginVertical();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label("Max:", GUILayout.Width(40));
			maxText = GUILayout.TextField(maxText);
			
			GUILayout.Label(mAlarmMax.ToString());
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label("Min:", GUILayout.Width(40));
			minText = GUILayout.TextField(minText);
			
			GUILayout.Label(mAlarmMin.ToString());
			
			GUILayout.EndHorizontal();
			
			GUILayout.BeginHorizontal();

			// Only text that parses is applied; min is capped to the current alarm max and the
			// stream min, then max is floored to the new alarm min and capped to the stream max,
			// so min <= max always holds afterwards.
			if(GUILayout.Button("Set"))
			{
				float num;
				if(float.TryParse(minText, out num))
				{
					if(num > mAlarmMax)
					{
						num = mAlarmMax;
					}
					if(num < mMin)
					{
						num = mMin;
					}
					mAlarmMin = num;
				}
				if(float.TryParse(maxText, out num))
				{
					if(num < mAlarmMin)
					{
						num = mAlarmMin;
					}
					if(num > mMax)
					{
						num = mMax;
					}
					mAlarmMax = num;
				}
			}
			
			if(mAlarmEnabled)
			{
				GUI.contentColor = Color.green;	
			}
			if(GUILayout.Button((!mAlarmEnabled)? "Disabled" : "Enabled"))
			{
				mAlarmEnabled = !mAlarmEnabled;
				if(!mAlarmEnabled)
				{
					isInAlarm = false;
				}
			}
			if(mAlarmEnabled)
			{
				GUI.contentColor = Color.white;	
			}
			GUILayout.EndHorizontal();
		
			GUILayout.EndVertical();
			
		
			GUILayout.EndArea();
		}
	}
	
}
