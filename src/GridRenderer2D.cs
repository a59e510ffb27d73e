/*
 * Draws grid data as an editable curve of points in a Unity scene, and lets the user select, lock,
 * retune and re-space those points. LoadGridData builds one sphere handle per x step, with line
 * segments between neighbours and x labels under them, and ReleaseGridData destroys them. Update
 * handles mouse hover and drag selection, the lock keys and arrow-key height tuning; tuning writes
 * into heightValues and moves the handles. OnGUI draws value labels. In grid manipulation mode,
 * extra handles move x steps through HandleDragX, and leaving that mode reloads the grid if either
 * end step changed. While a serial handler exists, LerpValues places a red marker between steps
 * from live data.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;

/// <summary>
/// Start must run before LoadGridData, SetGridManipMode or LerpGridHeight, because those
/// instantiate the prefabs Start loads. selectList, heightValues and xStepArray are shared by
/// selection, tuning, drawing and axis dragging.
/// </summary>
public class GridRenderer2D : GridRenderer
{
	// Use this for initialization
	private void Start()
    {
        // The "Graph Text" TextMesh serves as a template: LoadGridData copies its font and
        // materials onto every x label.
        templateText = (GameObject.Find("Graph Text").GetComponent(typeof(TextMesh)) as TextMesh);
		
		selectStyle = new GUIStyle();
		selectStyle.normal.textColor = new Color(   0f,   0f,   0f,   1f  );

        spherePrefab = Resources.Load("HandleSphere") as GameObject;
        cylinderPrefab = Resources.Load("MarkerCylinder") as GameObject;
	}
	
	// Update is called once per frame
	private void Update()
    {
        if (mCurrentGrid == null)
        {
            return;
        }

        // The live marker is updated before the manip-mode return, so it keeps following the data
        // while x steps are being dragged.
        if (VelrotroConfigDataHandler.serialHandler != null)
        {
            VelroTroLiveDataStreamItem_001 item = VelroTroLiveDataManager_001.GetDataItemFromLiveDataType(mCurrentGrid.xStepLiveData);
            if (item != null)
            {
                LerpValues(item.rawValue);
            }
        }

        if (GridFlags.gridManipMode)
        {
            return;
        }

        // Hover picks the point whose screen position is nearest the mouse, but only within 100
        // pixels; -1 means no point is hovered.
        int hoverIndex = -1;
		float dist = 100000;
		
		Vector3 mouse = Input.mousePosition;
		
		for (int i=0; i<vx; i++)
		{
			Vector3 mPos = Camera.main.WorldToScreenPoint(selectionPoints[i].transform.position);
        	float mdist = Vector2.Distance(mPos, mouse);
			
			if (mdist < 100 && mdist < dist)
			{
				hoverIndex    = i;
				dist = mdist;
			}
		}
		
        // During a drag, the old range is cleared before the range from the anchor to the hovered
        // point is highlighted, so points that leave the range lose their highlight. When the
        // mouse is over no point, the range stays as it was.
        if (dragSelect)
		{
			if (hoverIndex > -1)
			{
				SelectArray(firstPoint, lastPoint, "clear");
					
	        	lastPoint = hoverIndex;
					
				SelectArray(firstPoint, lastPoint, "over");
			}
		}
		else
		{
			// Outside a drag, only one point is highlighted at a time: last frame's hovered point
			// is cleared before the current one is lit.
			if (lastOver > -1)
			{
				SelectArray(lastOver, lastOver, "clear");
			}
				
			if (hoverIndex > -1)
			{
				SelectArray(hoverIndex, hoverIndex, "over");
				lastOver = hoverIndex;
			}
		}
		
		// Pressing on a point anchors a drag there; pressing on empty space clears the selection.
		if (Input.GetMouseButtonDown(0))
		{
			if (hoverIndex > -1)
			{
				dragSelect = true;
	        	firstPoint = lastPoint = hoverIndex;
	
				SelectArray(firstPoint, lastPoint, "over");
			}
			else
			{
				DeselectAll();
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			// Release ends the range at the last hovered point. Without Left Shift the range
			// replaces the selection; with it the range is added. Example: anchor 5, last 2
			// selects 2..5 once SelectArray swaps the ends.
			if (dragSelect)
			{
				if (hoverIndex > -1)
				{
					lastPoint = hoverIndex;
				}
				
	        	dragSelect = false;
	
				if (!Input.GetKey(KeyCode.LeftShift))
				{
	        		DeselectAll();
				}
				
	        	SelectArray( firstPoint, lastPoint, "select" );
					
				// Resetting lastOver leaves next frame's hover clear with no earlier point to act
				// on.
				lastOver = -1;
			}
	    }
		
		// Releasing either arrow restarts the repeat delay, even if the other arrow is still held.
		if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
		{
			downCounter  = 0f;
		}
		
        if (Input.GetKeyDown(KeyCode.L))
		{
            LockSelected(true);
		}
		else if (Input.GetKeyDown(KeyCode.U))
		{
            LockSelected(false);
		}

        // Arrow tuning gives one step of exactly 1 raw unit on the first frame of a press. Nothing
        // more happens until 0.3 s have passed, and after that it auto-repeats with a change that
        // grows with hold time.
        float change = 0f;
		int dir = 0;

		bool ok = false;

		if (Input.GetKey(KeyCode.UpArrow))
		{
			// downCounter is zero only on the first frame of a hold, because it resets whenever
			// neither arrow is held, so dir is set once per press.
			if (downCounter == 0f)
			{
				dir = 1;
				ok = true;
			}
			
			downCounter += Time.deltaTime;
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			if (downCounter == 0f)
			{
				dir = -1;
				ok = true;
			}
			
			downCounter += Time.deltaTime;
			
        }
		else
		{
			downCounter  = 0f;
		}
		
		// time is the number of seconds held beyond the 0.3 s delay, capped at 10. Example: held
		// 2.3 s at deltaTime 0.02 gives time 2 and change 0.04.
		float time = downCounter-0.3f;
		
		if (downCounter > 0.3f)
		{
			ok = true;
			
			if(time > 10)
			{
				time = 10;
			}

			if (Input.GetKey(KeyCode.UpArrow))
			{
	       		change = time*Time.deltaTime;
 			}

			if (Input.GetKey(KeyCode.DownArrow))
			{
	       		change = -time*Time.deltaTime;
 			}
        }
		
		if (ok && GridFlags.mTuningMode) // this is for auto repeat key
		{
            GridFlags.gridDataChanged = true;
            idleTimer = 0f;

            for (int i = 0; i < selectList.Count; i++)
			{
                // Locked vertices are skipped, so neither the single step nor the auto-repeat
                // moves them.
                if (!lockedVertices[selectList[i]])
                {
                    if (dir != 0)
                    {
                        heightValues[selectList[i]] += dir;
                    }
                    else
                    {
                        // With Left Shift, the step is a fixed rate of maxDataPointValueRaw/5 per
                        // second: a max of 1000 at deltaTime 0.02 gives 4. Without Shift, the step
                        // is proportional to the current height: height 500 with change 0.04 gives
                        // (int)0.2 = 0.
                        int toAdd = 0;

                        if (Input.GetKey(KeyCode.LeftShift))
                        {
                            if (change > 0)
                            {
                                toAdd = (int)((mCurrentGrid.maxDataPointValueRaw / 5f) * Time.deltaTime);
                            }
                            if (change < 0)
                            {
                                toAdd = 0 - (int)((mCurrentGrid.maxDataPointValueRaw / 5f) * Time.deltaTime);
                            }
                        }
                        else
                        {
                            toAdd = (int)(heightValues[selectList[i]] / 100f * change);
                        }

                        // Truncation to int often yields 0, so the step is forced to at least 1 (2
                        // with Shift) in the direction of change; this way a held key always moves
                        // the value. In the example above, 0 becomes 1.
                        if (toAdd < 1d && change > 0)
                        {
                            if (Input.GetKey(KeyCode.LeftShift))
                            {
                                toAdd = 2;
                            }
                            else
                            {
                                toAdd = 1;
                            }
                        }

                        if (toAdd > -1d && change < 0)
                        {
                            if (Input.GetKey(KeyCode.LeftShift))
                            {
                                toAdd = -2;
                            }
                            else
                            {
                                toAdd = -1;
                            }
                        }

                        heightValues[selectList[i]] += toAdd;
                    }

                    // The edited height is kept within the grid's raw min..max range.
                    if (heightValues[selectList[i]] > mCurrentGrid.maxDataPointValueRaw)
                    {
                        heightValues[selectList[i]] = mCurrentGrid.maxDataPointValueRaw;
                    }
                    else if (heightValues[selectList[i]] < mCurrentGrid.minDataPointValueRaw)
                    {
                        heightValues[selectList[i]] = mCurrentGrid.minDataPointValueRaw;
                    }

                    Vector3 pos = selectionPoints[selectList[i]].transform.position;
                    // Maps a raw height to world y so that min gives -10 and max gives +10.
                    // Example: min 0, max 1000, height 250 gives 0.25*20-10 = -5. LoadGridData
                    // uses the same mapping.
                    pos.y = ((heightValues[selectList[i]] - mCurrentGrid.minDataPointValueRaw) / (float)(mCurrentGrid.maxDataPointValueRaw - mCurrentGrid.minDataPointValueRaw)) * 20 - 10;
                    selectionPoints[selectList[i]].transform.position = pos;

                    SetVertexColour(selectList[i]);
                    SetLineByVertex(selectList[i]);
                }
            }

			// After the edit loop, every vertex and segment is recoloured, not just the edited
			// ones.
			SetMinMax();
			
			for (int ii=0; ii < vx; ii++)
			{
				SetVertexColour(ii);
				SetLineByVertex(ii);
			}
        }
        else
        {
            if (GridFlags.mTuningMode && idleTimer < 0.5f) // this is for switching from one vertex to the next, you must wait half a second
            {
                idleTimer += Time.deltaTime;
            }
        }
		
		oldMouse.x	= Input.mousePosition.x;
		oldMouse.y	= Input.mousePosition.y;

    }
	
    private void OnGUI()
    {
		if (mCurrentGrid != null)
		{
			Vector3 mPos;
			
			Rect r;
            r = new Rect(0, 0, 100, 30);

            string thisValue;

            if (GridFlags.labelAllPoints)
            {
                for (int i = 0; i < vx; i++)
                {
                    mPos = Camera.main.WorldToScreenPoint(selectionPoints[i].transform.position);

                    // Labels are drawn only for points more than 2 units in front of the camera.
                    // GUI y runs down from the top while screen y runs up, so y is flipped and
                    // shifted 10 pixels.
                    if (mPos.z > 2f)
                    {
                        r.y = Camera.main.pixelHeight - mPos.y - 10f;

                        // Font size shrinks with depth: at half of camDistMax it is 2 + 5 = 7. It
                        // never drops below 4.
                        int labelSize = 2 + (int)((1f - mPos.z / UIManager.camDistMax) * 10f);

                        if (labelSize < 4)
                        {
                            labelSize = 4;
                        }

                        selectStyle.fontSize = labelSize;

                        // The label sits to the right of the point, 10 pixels away when close; the
                        // offset shrinks with depth and turns negative beyond depth 100.
                        r.x = mPos.x + (1f - (mPos.z / 100f)) * 10f;

                        // The raw height is the index into the human-readable table. The value is
                        // shown with up to two decimals, followed by the unit label.
                        thisValue = mCurrentGrid.dataPointHumanReadableArray[heightValues[i]].ToString("0.##") + mCurrentGrid.dataPointsValueLabel;

                        GUI.Label(r, thisValue, selectStyle);
                    }
                }
            }
            else
            {
                for (int i = 0; i < selectList.Count; i++)
                {
                    mPos = Camera.main.WorldToScreenPoint(selectionPoints[selectList[i]].transform.position);

                    if (mPos.z > 2f)
                    {
                        r.y = Camera.main.pixelHeight - mPos.y - 10f;

                        // The selected-only branch divides depth by a fixed 175 and has no lower
                        // limit, so its font can get smaller than in the all-points branch.
                        selectStyle.fontSize = (2 + (int)((1f - mPos.z / 175f) * 10f));

                        r.x = mPos.x + (1f - (mPos.z / 100f)) * 10f;

                        thisValue = mCurrentGrid.dataPointHumanReadableArray[heightValues[selectList[i]]].ToString("0.##") + mCurrentGrid.dataPointsValueLabel;

                        GUI.Label(r, thisValue, selectStyle);
                    }
                }
            }
		}
    }
	/// <summary>
	/// dragSelect is true from a mouse press on a point until the button is released.
	/// </summary>
	private bool dragSelect;
	private LineRenderer pLineAxis;
	private LineRenderer pLineAxis2;
	/// <summary>
	/// Segment k runs from point k (position 0) to point k+1 (position 1), and its LineRenderer
	/// sits on point k's object.
	/// </summary>
	private LineRenderer[] pLineRenderers;
    
	public override void LoadGridData(GridData grid)
	{
		if (grid == null)
		{
			return;
		}

		mCurrentGrid = grid;

		selectList = new List<int>();

		gridWidth = WidthConst;
        vx = mCurrentGrid.xStepArrayRaw.Length;

        xStepArray = mCurrentGrid.xStepArrayRaw;
        xStepConvertedArray = mCurrentGrid.xStepArrayHumanReadable;
		heightValues = mCurrentGrid.dataPointsRaw;
		
		// leftValue and rightValue remember the end steps at load time. HandleDragX maps positions
		// through them, and SetGridManipMode compares against them to decide whether to reload.
		leftValue = xStepArray[0];
		rightValue = xStepArray[xStepArray.Length-1];

		// Stops before anything is instantiated when the lengths disagree, leaving the renderer
		// with no grid set.
		if (vx != heightValues.Length)
		{
			Debug.Log("The length of x step array does not match the number of points in the height values array.");
			mCurrentGrid = null;

			return;
		}
		
  		downCounter = 0f;
		
		selectList = new List<int>();
		
    	lockedVertices = new bool[vx];
		xTextArray = new GameObject[vx];
		selectionPoints	= new GameObject[vx];

		TextMesh label;
			
		float minGap = MinGapConst;

		// unitsPerRawX is world units per raw x unit. The loop finds the smallest gap between
		// neighbouring steps in world units.
		float unitsPerRawX = gridWidth / Mathf.Abs(rightValue - leftValue);
			
		for (int i=1; i<vx; i++)
		{
			float gap = Mathf.Abs(xStepArray[i] - xStepArray[i-1]) * unitsPerRawX;
				
			if (gap < minGap)
			{
				minGap = gap;
			}
		}

		// Widens the grid so the smallest gap equals MinGapConst. Example: a smallest gap of a
		// quarter of MinGapConst gives factor 4, so the width is four times WidthConst.
		// unitsPerRawX is then recomputed for the new width.
		if (minGap < MinGapConst)
		{
			float factor = MinGapConst / minGap;
				
			gridWidth = (WidthConst) * factor;

            unitsPerRawX = gridWidth / Mathf.Abs(rightValue - leftValue);
		}

        // The grid is centred on x = 0, so the axis spans -gridWidth/2 to +gridWidth/2.
        float l = -gridWidth / 2.0f;
			
		mGridAxisLeft = l;
		mGridAxisRight = l + gridWidth;

        // maxWidth is the world width of the full allowed raw range. farLeftSteps is the raw
        // distance from leftValue to whichever allowed end lies on the left: min when steps
        // ascend, max when they descend. These far bounds limit the end handles in HandleDragX.
        float rangeRatio = (mCurrentGrid.maxXStepRaw - mCurrentGrid.minXStepRaw) / (float)Mathf.Abs(rightValue - leftValue);

        maxWidth = gridWidth * rangeRatio;

        float farLeftSteps = (leftValue >= rightValue) ? (leftValue - mCurrentGrid.maxXStepRaw) : (mCurrentGrid.minXStepRaw - leftValue);

        mGridFarLeft = mGridAxisLeft + farLeftSteps * unitsPerRawX;
			
		mGridFarRight = mGridFarLeft + maxWidth;

		Vector3[] vert 	= new Vector3[vx];

		pColours	= new Color[vx];
			
		for (int i=0; i<vx; i++)
		{
            float x = l;

            if (i > 0)
            {
                // Each point's x is proportional to its step's position between the first and last
                // steps, so the first point sits at l and the last at l + gridWidth.
                x += (xStepArray[i] - xStepArray[0]) / (float)((xStepArray[xStepArray.Length-1]) - (xStepArray[0])) * gridWidth;
            }

            float y = ((heightValues[i] - mCurrentGrid.minDataPointValueRaw) / (float)(mCurrentGrid.maxDataPointValueRaw - mCurrentGrid.minDataPointValueRaw)) * 20 - 10;
				
			vert[i] = new Vector3(x, y, 0);
				
			selectionPoints[i] = (GameObject)Instantiate(spherePrefab);
			selectionPoints[i].transform.position = vert[i];
            // Each handle is shrunk by 0.2 on every axis from the prefab's scale.
            selectionPoints[i].transform.localScale -= new Vector3(0.2f, 0.2f, 0.2f);

            Drag handleDrag = selectionPoints[i].AddComponent<Drag>();

            if (lockedVertices[i])
            {
                handleDrag.Lock(true);
            }

            // Both id and x are set to the point index, so Drag callbacks can identify the point.
            handleDrag.id = i;
            handleDrag.x = i;
		}

		Material mat = Resources.Load("mat", typeof(Material)) as Material;
		
		// The axis is a black vertical line at the left edge, spanning y 10 to -10, which matches
		// the height mapping.
		pLineAxis = (LineRenderer)GameObject.Find("Grid").AddComponent(typeof(LineRenderer));
		pLineAxis.material = mat;
		pLineAxis.positionCount = 2;
		pLineAxis.startWidth = 1.0f;
		pLineAxis.endWidth = 1.0f;
        pLineAxis.startColor = Color.black;
        pLineAxis.endColor = Color.black;
			
		pLineAxis.SetPosition(0, new Vector3(mGridAxisLeft, 10, 0.0f));
		pLineAxis.SetPosition(1, new Vector3(mGridAxisLeft, -10, 0.0f));

        // There are vx-1 segments, so every point except the last owns one.
        pLineRenderers = new LineRenderer[vx - 1];
		
		for (int i=0; i<pLineRenderers.Length; i++)
		{
			pLineRenderers[i] = (LineRenderer)selectionPoints[i].AddComponent(typeof(LineRenderer));
			pLineRenderers[i].material = mat;
			pLineRenderers[i].positionCount = 2;
			pLineRenderers[i].startWidth = 1.0f;
			pLineRenderers[i].endWidth = 1.0f;
		}

		CalculateMinMax();

		// SetLineByVertex(i) reads pColours[i+1] before SetVertexColour(i+1) has run. The call for
		// i+1 then sets segment i's colours again, so each segment ends up with colours read after
		// both of its vertices were coloured.
		for (int i=0; i<vx; i++)
		{
			SetVertexColour(i);
			SetLineByVertex(i);
		}

        for (int i=0; i<vx; i++)
        {
            xTextArray[i] = new GameObject();
            label = (TextMesh)xTextArray[i].AddComponent(typeof(TextMesh));

            // The label text is the human-readable value, indexed by the raw step value.
            label.text = xStepConvertedArray[xStepArray[i]].ToString();
            label.transform.position = new Vector3(vert[i].x, -11f, 0.0f);
            // Looking at a point one unit further along +z aligns the label's forward direction
            // with +z.
            label.transform.LookAt(new Vector3(vert[i].x, -11f, 1.0f));
            label.GetComponent<Renderer>().materials = templateText.GetComponent<Renderer>().materials;

            label.font = templateText.font;
            label.characterSize = 0.7f;
            label.fontSize = 20;
            label.anchor = TextAnchor.UpperCenter;
        }
			
		oldMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		label = (TextMesh)GameObject.Find("Graph Text").GetComponent(typeof(TextMesh));
		label.text = mCurrentGrid.gridName;
		label.transform.position = new Vector3(0.0f, -26.0f, 0.0f);
		label.transform.LookAt(new Vector3(0, -26.0f, 1f));

        label = (TextMesh)GameObject.Find("XLabelText").GetComponent(typeof(TextMesh));
        label.text = mCurrentGrid.xStepLabel;
        label.transform.position = new Vector3(0.0f, -20.0f, 0.0f);
        label.transform.LookAt(new Vector3(0, -20.0f, 1f));

        // The second x label and both z labels are blanked; this renderer uses only the x axis.
        label = (TextMesh)GameObject.Find("XLabelText2").GetComponent(typeof(TextMesh));
        label.text = "";

        label = (TextMesh)GameObject.Find("ZLabelText").GetComponent(typeof(TextMesh));
        label.text = "";

        label = (TextMesh)GameObject.Find("ZLabelText2").GetComponent(typeof(TextMesh));
        label.text = "";

        // Each point's Drag is linked to its x label, so the two can be updated together.
        for (int i = 0; i < selectionPoints.Length; i++)
		{
            Drag drag = (Drag)selectionPoints[i].GetComponent("Drag");

			drag.setTextMesh(xTextArray[i].GetComponent<TextMesh>(), "x");
		}
		
		lastOver = -1;
	}
	
	public override void ReleaseGridData()
	{
        // Leaving manip mode first destroys the x handles while vx and the points still exist. The
        // segment renderers go with the point objects.
        if (GridFlags.gridManipMode)
        {
            SetGridManipMode(false);
        }

        for (int i = 0; i < xTextArray.Length; i++)
        {
            Destroy(xTextArray[i]);
        }

        xTextArray = null;

		for (int i=0; i<vx; i++)
		{
	        Destroy(selectionPoints[i]);
		}
		
		selectionPoints = null;
			
		// Destroy is deferred to the end of the frame, but SetGridManipMode calls LoadGridData in
		// the same frame. That adds a new LineRenderer to "Grid", and a GameObject holds only one
		// renderer, so the old one must be removed immediately.
		DestroyImmediate(GameObject.Find("Grid").GetComponent<LineRenderer>());
		Destroy(pLineAxis);

		TextMesh textMesh;
        
		// x / y axis text
	    textMesh = (TextMesh)GameObject.Find("Graph Text").GetComponent(typeof(TextMesh));
        textMesh.text = "";
			
	    textMesh = (TextMesh)GameObject.Find("XLabelText").GetComponent(typeof(TextMesh));
        textMesh.text = "";

        selectList.Clear();
		
        Destroy(lerpPoint);
        lerpPoint = null;

        // With mCurrentGrid null, Update and OnGUI do nothing until the next load.
        mCurrentGrid = null;
    }
    
    /// <summary>
    /// Updates the colours and shared endpoint of the segments touching vertex i. Example: i = 2
    /// moves the end of segment 1 and the start of segment 2. The first and last vertices each
    /// touch only one segment, so at least two points are needed.
    /// </summary>
    void SetLineByVertex(int i)
    {
        if (i == 0)
        {
			pLineRenderers[0].startColor = pColours[0];
			pLineRenderers[0].endColor = pColours[1];
			pLineRenderers[0].SetPosition(0, selectionPoints[0].transform.position);
		}
		else if (i == vx-1)
		{
			pLineRenderers[i-1].startColor = pColours[i-1];
			pLineRenderers[i-1].endColor = pColours[i];
			pLineRenderers[i-1].SetPosition(1, selectionPoints[i].transform.position);
		}
		else
		{
			pLineRenderers[i-1].startColor = pColours[i-1];
			pLineRenderers[i-1].endColor = pColours[i];
			pLineRenderers[i].startColor = pColours[i];
			pLineRenderers[i].endColor = pColours[i+1];
            pLineRenderers[i-1].SetPosition(1, selectionPoints[i].transform.position);
            pLineRenderers[i].SetPosition(0, selectionPoints[i].transform.position);
        }
    }
	
	public override void SetGridManipMode(bool isOn)
	{
		GridFlags.gridManipMode = isOn;
			
        if (GridFlags.gridManipMode)
        {
            // One axis handle is placed under each point at y = -13, carrying its step index in
            // DragAxisX.
            gridHandlesX = new GameObject[vx];

            for (int i = 0; i < vx; i++)
            {
                gridHandlesX[i] = (GameObject)Instantiate(spherePrefab);
                gridHandlesX[i].transform.position = new Vector3(selectionPoints[i].transform.position.x, -13, 0);
                gridHandlesX[i].transform.localScale -= new Vector3(0.2f, 0.2f, 0.2f);

                DragAxisX handleDrag = gridHandlesX[i].AddComponent<DragAxisX>();
                handleDrag.step = i;
            }

            DeselectAll();
        }
        else
        {
            for (int i = 0; i < gridHandlesX.Length; i++)
            {
                Destroy(gridHandlesX[i]);
            }

            gridHandlesX = null;

            DeselectAll();

            // If an end step moved, the grid is rebuilt so that width, axis and far bounds are
            // recomputed. mCurrentGrid is cached first because ReleaseGridData sets it to null.
            // The flag is already off, so ReleaseGridData does not call back into this method.
            if (xStepArray[0] != leftValue || xStepArray[xStepArray.Length-1] != rightValue)
            {
                GridData cachedGridData = mCurrentGrid;

                ReleaseGridData();

                LoadGridData(cachedGridData);
            }
        }
    }
	
	/// <summary>
	/// Selecting an axis handle clears the point selection; the step number is not used.
	/// </summary>
	public override void HandleAxisX(int xStep, bool isSelected)
	{
		if (isSelected)
		{
			DeselectAll();
		}
	}
		
	public override void HandleAxisZ(int zStep, bool isSelected)
	{
		if (isSelected)
		{
			DeselectAll();
		}
	}
	
	public override void HandleDragX(int step)
	{
        DragAxisX handleX = (DragAxisX)gridHandlesX[step].GetComponent("DragAxisX");

		// Clamp location to extreme values
        Vector3 pos = handleX.transform.position;

        // Keeps steps in order: each handle stays at least MinGapConst from its neighbouring
        // points, and the end handles stay within the far bounds set in LoadGridData.
        if (step == xTextArray.Length - 1)
        {
            if (pos.x > mGridFarRight)
            {
                pos.x = mGridFarRight;
            }
        }
        else if (pos.x > selectionPoints[step + 1].transform.position.x - MinGapConst)
        {
            pos.x = selectionPoints[step + 1].transform.position.x - MinGapConst;
        }

        if (step == 0)
        {
			if (pos.x < mGridFarLeft)
			{
				pos.x = mGridFarLeft;
	  		}
		}
        else if (pos.x < selectionPoints[step - 1].transform.position.x + MinGapConst)
        {
            pos.x = selectionPoints[step - 1].transform.position.x + MinGapConst;
        }

		handleX.transform.position = pos;
		
		// The point and its x label follow the handle's x.
		Drag drag = (Drag)selectionPoints[step].GetComponent("Drag");
        pos = drag.transform.position;
		pos.x = handleX.transform.position.x;
		drag.transform.position = pos;
			
		TextMesh textMesh = xTextArray[step].GetComponent<TextMesh>();
        pos = textMesh.transform.position;
		pos.x = handleX.transform.position.x;
		textMesh.transform.position = pos;
			
		// Converts x to a raw step through the axis as it was at load time; positions beyond the
		// axis give a percent below 0 or above 1. Example: left 0, right 1000, axis -20..20, x =
		// 10 gives 0.75, which is 750, before clamping to the allowed range.
		float percent = (handleX.transform.position.x - mGridAxisLeft) / (mGridAxisRight-mGridAxisLeft);
			
        int newValue = leftValue+(Mathf.RoundToInt((rightValue-leftValue)*percent));

        newValue = Mathf.Clamp(newValue, mCurrentGrid.minXStepRaw, mCurrentGrid.maxXStepRaw);

        xStepArray[step] = newValue;
			
		textMesh = (TextMesh)xTextArray[step].GetComponent("TextMesh");
        textMesh.text = xStepConvertedArray[xStepArray[step]].ToString("0.#");
			
		SetLineByVertex(step);
	}
	
	/// <summary>
	/// type "clear" and "over" only recolour the range; any other value selects it. A pointOne of
	/// -1 means no anchor exists yet.
	/// </summary>
	private void SelectArray(int pointOne, int pointTwo, string type)
    {
    	if (pointOne == -1) return;
		
		if (pointOne > pointTwo)
		{
			int t = pointOne;
			pointOne = pointTwo;
			pointTwo = t;
		}
		
		Drag drag;

		for (int i=pointOne; i<=pointTwo; i++)
		{
			drag = selectionPoints[i].GetComponent<Drag>();
					
			if(type == "clear")
			{
				drag.MouseOutColour();
			}
			else if(type == "over")
			{
				drag.MouseOverColour();
			}
			else
			{
				drag.Select(false);
				SelectPoint(i);
			}
		}
	}
	
	/// <summary>
	/// Locked points are skipped by arrow tuning. Locking also clears the selection, and
	/// DeselectAll keeps the locked look on those points.
	/// </summary>
	private void LockSelected(bool isLocked)
	{
		if (selectList.Count == 0) return;

		Drag drag;
		
		for (int i = 0; i<selectList.Count; i++)
		{
			drag = (Drag)selectionPoints[selectList[i]].GetComponent("Drag");
					
			drag.Lock(isLocked);

            lockedVertices[selectList[i]] = isLocked;
		}
		
        if (isLocked)
        {
			DeselectAll();
		}
	}
	
	/// <summary>
	/// The loop stops after the first match, because RemoveAt shifts later entries.
	/// </summary>
	private void DeselectPoint(int id)
	{
		bool found = false;
		
		// deselection
		for (int i=0; i<selectList.Count && !found; i++)
		{
			if (selectList[i] == id)
			{
				found = true;
				
				selectList.RemoveAt(i);
			}
		}
		
		// unhighlight
        Drag drag = (Drag)selectionPoints[id].GetComponent("Drag");
        drag.Deselect();
            
        CalculateMinMax();
    }
	
	/// <summary>
	/// Inserts the id in ascending order. A point that is already selected is not inserted again.
	/// </summary>
	private void SelectPoint(int id)
	{
		bool found = false;
		int i=0;
		if (selectList.Contains(id)) return;
		
		// find spot and insert
		while (i<selectList.Count && found == false)
		{
            if (id < selectList[i])
			{
                found = true;
			}
			else
			{
                i++;
			}
		}

		selectList.Insert(i, id);
				
		// highlight
		Drag drag = (Drag)selectionPoints[id].GetComponent("Drag");
        drag.Select(false);
			
        CalculateMinMax();
    }
	
	/// <summary>
	/// Empties selectList from the front. Locked points get Lock(true) instead of Deselect, so they
	/// keep their locked appearance.
	/// </summary>
	private void DeselectAll()
	{
		hiVert = -1;
		loVert = -1;
		
		while (selectList.Count > 0)
		{
            Drag drag = (Drag)selectionPoints[selectList[0]].GetComponent("Drag");

            if (lockedVertices[selectList[0]])
            {
                drag.Lock(true);
            }
            else
            {
				drag.Deselect();
            }

            selectList.RemoveAt(0);
        }
    }
	
	/// <summary>
	/// Finds the segment holding live value x and places the marker. Example: steps [0,100,300] and
	/// x = 200: j = 1 gives 2, and j = 2 gives 0.5, so the marker goes halfway between points 1 and
	/// 2.
	/// </summary>
	private bool LerpValues(float x)
	{
        bool isXFound = false;

        float val = GetFactor(xStepArray[0], xStepArray[1], x);

        // A value before the first step puts the marker on point 0.
        if (val < 0f)
        {
            LerpGridHeight(0f, 1);
            return true;
        }
        
        int j = 1;
        float xT = 0f;

        for(; !isXFound && j < xStepArray.Length; j++)
        {
            xT = GetFactor(xStepArray[j - 1], xStepArray[j], x);

            // break skips j++, so j stays on the segment that was found.
            if (xT <= 1f)
            {
                break;
            }
        }

        // No segment matched, so the marker sits on the last point.
        if (j >= xStepArray.Length)
        {
            LerpGridHeight(1f, xStepArray.Length-1);
            return true;
        }
        else
        {
            LerpGridHeight(xT, j);
        }
        
        return true;
    }

    /// <summary>
    /// The fraction of the way from a to b. Example: a = 100, b = 200, val = 150 gives 0.5. Values
    /// outside a..b give results below 0 or above 1.
    /// </summary>
    private float GetFactor(int a, int b, float val)
    {
        return (val - a) / (b - a);
    }

    private void LerpGridHeight(float xT, int xStep)
    {
        // The marker is created once. Its collider is removed so it takes no part in raycasts or
        // mouse events.
        if (lerpPoint == null)
        {
            lerpPoint = (GameObject)Instantiate(cylinderPrefab);
            Destroy(lerpPoint.GetComponent<CapsuleCollider>());
            lerpPoint.GetComponent<Renderer>().material.color = Color.red;
            lerpPoint.transform.localScale = new Vector3(0.5f, 15f, 0.5f);
        }

        // Interpolates between the current world x of points xStep-1 and xStep, so the marker
        // tracks steps that have been dragged.
        float x = (selectionPoints[xStep - 1].transform.position).x + xT * (selectionPoints[xStep].transform.position.x - selectionPoints[xStep - 1].transform.position.x);

        lerpPoint.transform.position = new Vector3(x, 0f, 0f);

        // In auto-select mode, the selection is cleared on every call, which means every frame
        // with live data.
        if (GridFlags.autoSelectMode)
        {
            DeselectAll();
        }
    }

    /// <summary>
    /// Destroys the marker if one exists and returns false.
    /// </summary>
    private bool LerpFail()
    {
        if (lerpPoint != null)
        {
            Destroy(lerpPoint);
            lerpPoint = null;
        }

        return false;
    }

    /// <summary>
    /// lastOver is the point highlighted by hover last frame; firstPoint and lastPoint are the drag
    /// range anchors. -1 means none.
    /// </summary>
    private int lastOver = -1;
    private int firstPoint = -1;
    private int lastPoint = -1;
    private GameObject spherePrefab;
    private GameObject cylinderPrefab;
    private float lastUpdatTime = 0f;
    private int leftValue;
    private int rightValue;
}
