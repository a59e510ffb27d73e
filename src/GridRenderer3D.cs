/*
 * Shows a two-dimensional table of raw values as an editable 3D height mesh. Columns follow the x
 * breakpoints, rows follow the z breakpoints, and each vertex's height is its value scaled into
 * -10..10. LoadGridData builds the mesh from a GridData, along with one sphere carrying a Drag
 * component per vertex, the grid lines and the axis labels. Update then moves the live-data
 * marker, applies keyboard and typed-command edits to the selected cells, and handles hover and
 * rectangle selection with the mouse. The vertex index row*vx+column is shared by the mesh,
 * selectionPoints, heightValues, lockedVertices and selectList, which the selection methods keep
 * in ascending order. In axis mode, sphere handles move whole columns or rows and rewrite the
 * breakpoints; leaving that mode releases and reloads the grid.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// This class exclusively creates and manages 3Dimensional ECU data grids. 

public class GridRenderer3D : GridRenderer {

	/// <summary>
	/// World extent of the grid along z, not y. It starts at HeightConst and is scaled up in
	/// LoadGridData when breakpoints would sit closer than MinGapConst.
	/// </summary>
	public float maxHeight;

	public int[] zStepArray; // holds step index of all z steps. This is the distance between points on the z axis.
	public float[] zStepConvertedArray; // holds converted value of z steps 
	public GameObject[] gridHandlesZ;	// array of axis manip controls for z steps
	
	/// <summary>
	/// Four vertex indices per grid cell: the cell's own vertex, its right neighbour, the vertex
	/// one row further, and that vertex's right neighbour. GetNearestPoint reads them to find the
	/// corner closest to a point.
	/// </summary>
	int [] quads;		// vert indexes defining indivual grid squares
	/// <summary>
	/// Six indices per cell, two triangles that share the cell's diagonal from the right neighbour
	/// to the vertex one row further.
	/// </summary>
	int [] triangles;	// vert indexes defining the triangles for each square

	public Mesh gridMesh;
	
	
	MeshCollider mCollider;
	bool dragSelect;
	/// <summary>
	/// Set false by any height edit. Update then hands the edited mesh to the collider once and
	/// sets it true again.
	/// </summary>
	bool collisionUpdated = true;		// slower to update meshcollider only if collision ray cast fails
	/// <summary>
	/// True while the command text field is shown. The c key toggles it, and Return in OnGUI ends
	/// it.
	/// </summary>
	bool getCommandInput = false;
	bool selectCommandText = true;		// when clicked put text field into select state
	/// <summary>
	/// Set by OnGUI when Return is pressed, so the command is parsed and applied in the next
	/// Update.
	/// </summary>
	bool executeCommand = false;		// perform the input command

	/// <summary>
	/// World z limits for the first and last z handles, derived from the grid's allowed raw z range
	/// in LoadGridData.
	/// </summary>
	protected float mGridAxisTop;
	protected float mGridAxisBottom;	// The outer bounds of the grid used to prevent the axis getting too close

	/// <summary>
	/// One line per x column with vy positions, and one line per z row with vx positions. Each line
	/// is drawn 0.25 above the spheres.
	/// </summary>
	LineRenderer []xLineRenderers;
	LineRenderer []zLineRenderers;

	/// <summary>
	/// Corner vertices of a rectangular selection. SortHoverArea turns their column and row bounds
	/// into the full rectangle of indices.
	/// </summary>
	int [] firstPoints, lastPoints;

	/// <summary>
	/// Vertex index last highlighted under the cursor, or -1 when none has been.
	/// </summary>
	int oldQuad = -1;
	/// <summary>
	/// Number of z breakpoints (rows). It is replaced by the grid's own count on load.
	/// </summary>
	public int vy = 20;

	/// <summary>
	/// Added to the distance-based label size in OnGUI. The n and m keys lower and raise it.
	/// </summary>
	public int labelFontSizeBase = 2;
	string commandString = "Enter Command";

	GameObject spherePrefab;
	GameObject cylinderPrefab;
	
	/// <summary>
	/// Base z extent before gap scaling. It pairs with WidthConst for the x extent.
	/// </summary>
	float HeightConst = 80;
	
	void Start () {
		// LoadGridData needs mCollider, the prefabs and the material set up here, so a grid can
		// only be built after this has run.
		templateText = GameObject.Find("Graph Text").GetComponent<TextMesh>();
		
		gameObject.AddComponent (typeof (MeshFilter));
		gameObject.AddComponent <MeshRenderer>();
		mCollider = gameObject.AddComponent (typeof (MeshCollider)) as MeshCollider;
		
		// A vertex-colour shader, so the colours written into pColours are what the surface shows.
		GetComponent<Renderer>().material = new Material(Shader.Find("Vertex Color Lit"));
		
		selectStyle = new GUIStyle();
		selectStyle.normal.textColor = new Color(0,0,0,1); 
		selectStyle.normal.background = Resources.Load("LabelBackground") as Texture2D;
			
		spherePrefab = Resources.Load("HandleSphere") as GameObject;
		cylinderPrefab = Resources.Load("MarkerCylinder") as GameObject;
		
		gridMesh = null;
	}
	

	void Update () {
		
		// Nothing below works without a loaded grid: LoadGridData sets it, and ReleaseGridData or
		// a failed load clears it.
		if(mCurrentGrid == null) {	// no grid loaded
			return;
		}

        VelroTroLiveDataStreamItem_001 xValue, zValue;

        if (VelrotroConfigDataHandler.serialHandler != null) // check to see if ECU is connected, otherwise update grid viewer with live data stream
        {
            xValue = VelroTroLiveDataManager_001.GetDataItemFromLiveDataType(mCurrentGrid.xStepLiveData); // get latest values
            zValue = VelroTroLiveDataManager_001.GetDataItemFromLiveDataType(mCurrentGrid.zStepLiveData);

            if (xValue != null && zValue != null)					// if values are not null, lerp over the grid vertices to calculate current tunning point
            {
                // Moves the red marker to where the live x and z values fall on the grid, and may
                // auto-select the nearest cell.
                LerpValues(xValue.rawValue, zValue.rawValue);
            }
        }
		
		// While axis handles are shown, all editing and selection below is skipped.
		if(GridFlags.gridManipMode) { 
			return;
		}

		if (Input.GetKeyDown ("n")) {
			labelFontSizeBase--;
		}
		if (Input.GetKeyDown ("m")) {
			labelFontSizeBase++;
		}
		
		// Opening the command field resets its text and asks OnGUI to select that text, so typing
		// replaces it.
		if(Input.GetKeyUp ("c")) {
			if(getCommandInput) {
				getCommandInput = false;
			}
			else {
				getCommandInput = true;
				commandString = "Enter Command";
				selectCommandText = true;
			}
			GUI.FocusControl("tf1");
		}

        // Releasing an arrow restarts the hold timer, so the next press counts as a first press
        // again.
        if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
        {
			downCounter = 0;
		}

        if (Input.GetKeyDown(KeyCode.L))
        {
			LockSelected(true);
        }
        else if (Input.GetKeyDown(KeyCode.U))
        {
			LockSelected(false);
        }


		// Arrow Keys
		float yChange=0;
		bool downOne = false;


        // downCounter counts seconds an arrow has been held. downOne is true only on the first
        // frame of a hold, when the counter is still 0.
        if (Input.GetKey(KeyCode.UpArrow)) 
		{
			if(downCounter == 0)
				downOne = true;
			yChange = Time.deltaTime;
			downCounter += Time.deltaTime;
		}
        else if (Input.GetKey(KeyCode.DownArrow)) 
		{
			if(downCounter == 0)
				downOne = true;
			yChange = -Time.deltaTime;
			downCounter += Time.deltaTime;
		}
		else
		{
			downCounter = 0;
		}

		// Only the sign of yChange is read below, so this acceleration and the clamps to ±1 or ±2
		// only decide whether a change happens at all. Example: held 0.5 s at deltaTime 0.02 gives
		// 0.02*20*0.25 = 0.1.
		yChange = yChange*20 * (downCounter * downCounter);
		if(yChange > 1)
			yChange = 1;
		if(yChange < -1)
			yChange = -1;
		
        if (Input.GetKey(KeyCode.LeftShift) && yChange > 0)
			yChange = 2;
		
        if (Input.GetKey(KeyCode.LeftShift) && yChange < 0)
			yChange = -2;



		// Edit chosen this frame: 0 none, 1 add, 2 subtract, 3 multiply, 4 set, 5 divide, 6 copy
		// from the left neighbour, 7 copy from the previous row, 8 extrapolate from the two
		// previous rows.
		int applyEdit = 0;
		float applyVal = 0;
		
		// Commands are a one-character operator followed by a number. + - = take a human-readable
		// value converted to raw; * and / take a plain factor; l, d and i copy or extrapolate from
		// neighbouring cells. A parse failure, or / with 0, is logged and no edit is applied.
		if(executeCommand) {
			try {
				// An empty string throws here and lands in the catch. An unknown first character
				// leaves applyEdit at 0.
				switch(commandString[0]) {
				case '+':
                    Debug.Log("Command String +");
					string numString = commandString.Substring(1);
					float value = float.Parse(numString);
					Debug.Log("Command number: " + value);

					applyEdit = 1;
					applyVal = mCurrentGrid.GetRawValueFromHumanReadable(value);
					
					break;
				case '-':
					Debug.Log("Command String -");
					
					numString = commandString.Substring(1);
					value = float.Parse(numString);
					Debug.Log("Command number: " + value);

					applyEdit = 2;
					applyVal = mCurrentGrid.GetRawValueFromHumanReadable(value);
					
					break;
				case '*':
					Debug.Log("Command String *");
					
					numString = commandString.Substring(1);
					value = float.Parse(numString);
					Debug.Log("Command number: " + value);

					applyEdit = 3;
					applyVal = value;
					
					break;
				case '=':
					Debug.Log("Command String =");
					
					numString = commandString.Substring(1);
					value = float.Parse(numString);
					Debug.Log("Command number: " + value);

					applyEdit = 4;
					applyVal = mCurrentGrid.GetRawValueFromHumanReadable(value);
					
					break;
				case '/':
					Debug.Log("Command String /");
					
					numString = commandString.Substring(1);
					value = float.Parse(numString);
					Debug.Log("Command number: " + value);
					if(value == 0) throw new DivideByZeroException();

					applyEdit = 5;
					applyVal = value;
					
					break;
				case 'l':
					Debug.Log("Command String l");
					

					applyEdit = 6;

					
					break;
				case 'd':
					Debug.Log("Command String d");
					

					applyEdit = 7;

					
					break;
				case 'i':
					Debug.Log("Command String id");
					

					applyEdit = 8;

					
					break;
				default:
					break;
				}
			}
			catch {
				Debug.Log("Command execution failed");
			}
			
			// Cleared whether or not parsing succeeded, so each typed command is tried once.
			executeCommand = false;
		}
        
		// Holding T with exactly one cell selected scales that cell toward a fuel correction of
		// 100 each frame. Example: a reading of 110 at deltaTime 0.02 multiplies by 1.0004. Any
		// error while reading the stream is ignored.
		if(Input.GetKey(KeyCode.T)) 
		{
			if(selectList.Count == 1)
			{
				try{
					float fuelCorrection = VelroTroLiveDataManager_001.GetLatestDataItemFromStream(VelroTroLiveDataManager_001.GetDataStreamFromLiveDataType(LiveDataTypes.ClosedLoopFuelCorrection)).liveDataValue;
					
					if(fuelCorrection != 100)
					{
						float deviation = fuelCorrection - 100;
							float mod = (deviation/5) * Time.deltaTime;
							// This overrides any command edit parsed in the same frame.
							applyEdit = 3;
							applyVal = (100 + mod) / 100;
					}
				}
				catch
				{
					
				}
				
			}
		}

        // Edits need a selection and tuning mode. Without them a parsed command is dropped, since
        // executeCommand was already cleared.
        if (((applyEdit > 0) || (Input.GetKeyDown(KeyCode.Q))
        || (Input.GetKeyDown(KeyCode.A)) || (yChange != 0)) && selectList.Count > 0 && GridFlags.mTuningMode)
        {
				GridFlags.gridDataChanged = true;
				
				idleTimer = 0;
				// The collider keeps the old shape until the block after this one reassigns the
				// mesh.
				collisionUpdated = false;
				
				// Unity returns a copy of the vertices. Changes go into this array and are written
				// back to the mesh after the loop.
				Vector3[] verts = gridMesh.vertices;
		
				for(int i=0; i<selectList.Count; i++) 
				{
					// Locked cells are passed over by every kind of edit.
					if(!lockedVertices[selectList[i]])
					{
						int rawStep = 0;
						
						float rawChange;

                        // Arrow-key path: taken when neither Q nor A went down this frame and no
                        // command or T edit is pending.
                        if ((!Input.GetKeyDown(KeyCode.Q)) && (!Input.GetKeyDown(KeyCode.A)) && (applyEdit <= 0))
						{
							rawChange = 0;
						
							if(yChange > 0)
							{
								// This is integer arithmetic, so the step is 3% per second of the
								// value above the minimum, in whole hundreds. Example: value 1500
								// with minimum 0 gives 45. Times deltaTime 0.02 that is 0.9, which
								// truncates to 0 and is then forced to 1 below.
								rawChange = (heightValues[selectList[i]]-mCurrentGrid.minDataPointValueRaw)/100*3;
                            }
							
							if(yChange < 0)
							{
                                rawChange = (heightValues[selectList[i]] - mCurrentGrid.minDataPointValueRaw) / 100 * -3;
							}

                            if (Input.GetKey(KeyCode.LeftShift))
                            {
                                if (yChange > 0)
                                {
                                    // With Shift the speed is 40% of the whole raw range per
                                    // second, regardless of the current value.
                                    rawChange = (mCurrentGrid.maxDataPointValueRaw - mCurrentGrid.minDataPointValueRaw) * 0.4f;
                                }
                                else
                                {
                                    rawChange = (mCurrentGrid.maxDataPointValueRaw - mCurrentGrid.minDataPointValueRaw) * -0.4f;
                                }
                            }

                            rawChange *= Time.deltaTime;
							// Truncates toward zero, so slow speeds give 0 here before the minimum
							// step below is enforced.
							rawStep = (int)rawChange;
							
							if(yChange < 0) {
								// Each frame that changes a value moves it at least one raw unit
								// in the arrow's direction.
								if(downOne || rawStep > -1) {
									rawStep = -1;
								}
							}
							
							if(yChange > 0) {
								if(downOne || rawStep < 1) {
									rawStep = 1;
								}
							}
							
							// A tap changes the value by exactly one unit on its first frame.
							// After that nothing happens until the key has been held 0.3 s, and
							// then the value changes every frame.
							if(downOne || downCounter>0.3f)
								heightValues[selectList[i]] += rawStep;
						}
						else if(applyEdit > 0)
						{
							// selectList is ascending, so cases 6 to 8 may read neighbours already
							// changed earlier in this same pass. Example: with 'l' over a run of
							// cells in one row, every cell in the run takes the value of the cell
							// left of the run.
							switch(applyEdit)
							{
                                case 1:
                                    // The converted raw amount is truncated to a whole number
                                    // before it is added or subtracted.
                                    heightValues[selectList[i]] += (int)applyVal;
                                    break;
                                case 2:
                                    heightValues[selectList[i]] -= (int)applyVal;
                                    break;
                                case 3:
                                    // Integer truncation: multiplying or dividing shrinks small
                                    // values toward zero. A divisor of 0 is refused when the
                                    // command is read.
                                    heightValues[selectList[i]] = (int)(heightValues[selectList[i]] * applyVal);
                                    break;
                                case 4:
                                    heightValues[selectList[i]] = (int)applyVal;
                                    break;
                                case 5:
                                    heightValues[selectList[i]] = (int)(heightValues[selectList[i]] / applyVal);
                                    break;
                                case 6:
                                    // A cell is the first in its row when its index divided by the
                                    // row length is whole. Example with 5 columns: index 10 gives
                                    // 2.0 and is left alone, while index 11 copies index 10.
                                    int totalSteps = mCurrentGrid.xStepArrayRaw.Length;
                                    float div = (float)selectList[i] / (float)totalSteps;
                                    int floori = (int)div;

                                    if ((selectList[i] != 0) && (div != floori))
                                    {
                                        heightValues[selectList[i]] = heightValues[selectList[i] - 1];
                                    }

                                    break;
                                case 7:
                                    // Cells in the first row have no previous row and are left
                                    // unchanged.
                                    if (selectList[i] >= mCurrentGrid.xStepArrayRaw.Length)
                                    {
                                        heightValues[selectList[i]] = heightValues[selectList[i] - mCurrentGrid.xStepArrayRaw.Length];
                                    }

                                    break;
                                case 8:
                                    // Linear extrapolation along z, scaled by the breakpoint
                                    // spacing. Example with 4 columns: cell 9 reads cells 5 and 1
                                    // at 120 and 100, so delta is 20. With z steps {0,10,30},
                                    // scale is 20/10 = 2 and nextStep is 20, so the cell becomes
                                    // 120+40 = 160.
                                    if (selectList[i] >= mCurrentGrid.xStepArrayRaw.Length * 2)
                                    {
                                        int delta = heightValues[selectList[i] - mCurrentGrid.xStepArrayRaw.Length] - heightValues[selectList[i] - 2 * mCurrentGrid.xStepArrayRaw.Length];
                                        int totalIndex = selectList[i] / mCurrentGrid.xStepArrayRaw.Length;
                                        int gradIndex = totalIndex - 1;
                                        int prevGradIndex = totalIndex - 2;

                                        float scale = (float)delta / (float)(mCurrentGrid.zStepArrayRaw[gradIndex] - mCurrentGrid.zStepArrayRaw[prevGradIndex]);

                                        int nextStep = mCurrentGrid.zStepArrayRaw[totalIndex] - mCurrentGrid.zStepArrayRaw[gradIndex];

                                        int addition = (int)(scale * nextStep);

                                        heightValues[selectList[i]] = heightValues[selectList[i] - mCurrentGrid.xStepArrayRaw.Length] + addition;

                                    }

                                    break;
							}
						}
						else
						{
							// Q raises the value by 5% of itself, counted from zero rather than
							// from the minimum, with integer division first. Example: 250/100*5 =
							// 10. The step is at least 1, and A lowers by the same amount.
							if(Input.GetKeyDown(KeyCode.Q))
							{
								rawStep = heightValues[selectList[i]]/100 * 5;
								
								if(rawStep < 1) {
									rawStep = 1;
								}
							}
							else
							{
								rawStep = heightValues[selectList[i]]/100 * -5;
								
								if(rawStep > -1) {
									rawStep = -1;
								}
							}
							
							heightValues[selectList[i]] += rawStep;
						}

                        // Every edit path ends clamped to the grid's raw value range.
                        if (heightValues[selectList[i]] > mCurrentGrid.maxDataPointValueRaw)
                        {
                            heightValues[selectList[i]] = mCurrentGrid.maxDataPointValueRaw;
                        }
                        else if (heightValues[selectList[i]] < mCurrentGrid.minDataPointValueRaw)
                        {
                            heightValues[selectList[i]] = mCurrentGrid.minDataPointValueRaw;
                        }
						
                        Vector3 pos = selectionPoints[selectList[i]].transform.position;
                        // Maps the raw range onto heights -10..10. Example: with minimum 0 and
                        // maximum 1000, a value of 250 gives 0.25*20-10 = -5.
                        pos.y = ((heightValues[selectList[i]] - mCurrentGrid.minDataPointValueRaw) / (float)(mCurrentGrid.maxDataPointValueRaw - mCurrentGrid.minDataPointValueRaw)) * 20 - 10;
                        selectionPoints[selectList[i]].transform.position = pos;

                        // The vertex takes the sphere's height, so the surface and the handle stay
                        // level.
                        verts[selectList[i]].y = selectionPoints[selectList[i]].transform.position.y;
						SetVertexColour(selectList[i]);
						
						
						// Move the drag points
						Drag drag = (Drag)selectionPoints[selectList[i]].GetComponent("Drag");
						
						drag.UpdateTextMesh(string.Empty);
						
						Vector3 dP = selectionPoints[selectList[i]].transform.position;
						// Lines sit 0.25 above the spheres, the same offset LoadGridData used.
						dP.y += 0.25f;
						
						// drag.x is the cell's column, choosing its x line, and drag.y is the row,
						// giving the position along that line. The z line uses them the other way
						// round.
						xLineRenderers[drag.x].SetPosition(drag.y, dP);
						zLineRenderers[drag.y].SetPosition(drag.x, dP);
						
						// Update x label text positions
						float yC = (verts[(vy-1)*vx].y + verts[0].y)*0.5f;
						Vector3 tempPos;
						TextMesh tempText = (GameObject.Find("ZLabelText")).GetComponent<TextMesh>();
						tempPos = (tempText).transform.position;
						tempPos.y = yC;
						(tempText).transform.position = tempPos;
						
						yC = (verts[(vx-1)]    .y + verts[vx*vy-1].y)*0.5f;
						tempText = (GameObject.Find("ZLabelText2")).GetComponent<TextMesh>();
						tempPos = (tempText).transform.position;
						tempPos.y = yC;
						(tempText).transform.position = tempPos;
						
						// Update y label text positions
						yC = (verts[(vx-1)].y + verts[0].y)*0.5f;
						tempText = (GameObject.Find("XLabelText")).GetComponent<TextMesh>();
						tempPos = (tempText).transform.position;
						tempPos.y = yC;
						(tempText).transform.position = tempPos;
						
						yC = (verts[(vy-1)*vx].y + verts[vx*vy-1].y)*0.5f;
						tempText = (GameObject.Find("XLabelText2")).GetComponent<TextMesh>();
						tempPos = (tempText).transform.position;
						tempPos.y = yC;
						(tempText).transform.position = tempPos;
						
						// The grid title takes the height last computed, which is that of the far
						// edge (the last row).
						tempText = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
						tempPos = (tempText).transform.position;
						tempPos.y = yC;
						(tempText).transform.position = tempPos;
					}
				}
				
				// UPDATE MESH COLORS AND VERTS HERE
				gridMesh.colors = pColours;
				gridMesh.vertices = verts;
				gridMesh.RecalculateNormals();
				gridMesh.RecalculateBounds();
				
				SetMinMax();
				
				// Recolours every vertex against the limits SetMinMax has just set, not only the
				// edited cells.
				ColourGrid();
		}
		else if (GridFlags.mTuningMode && (idleTimer < 0.5f)){
			// Counts time since the last edit, stopping once it reaches 0.5 s. Any edit resets it
			// to 0 above.
			idleTimer += Time.deltaTime;
		} 
		
			
		if(!collisionUpdated) {
			// Clearing sharedMesh before assigning it again makes the collider take the edited
			// shape. This happens at most once per frame after an edit.
			mCollider.sharedMesh = null;
			mCollider.sharedMesh = gridMesh;
			collisionUpdated = true;
			
            // Shift with the right mouse button moves the marker to the point under the cursor.
            // After an edit, the collider is refreshed first so the ray hits the new surface.
            if (Input.GetMouseButton(1) && Input.GetKey(KeyCode.LeftShift))
            {
				RayCastLerp();
			}
		}
        else if ((Input.GetMouseButton(1)) && (Input.GetKey(KeyCode.LeftShift)))
        {
			RayCastLerp();
		}

		// While dragging, the old rectangle is unhighlighted first, then the end point moves to
		// the vertex under the cursor and the new rectangle is highlighted.
		if(dragSelect) {
			int firstNearestVert = RayCastNearestPoint();
			if(firstNearestVert > -1) {
				SelectArray(SortHoverArea(), "clear");
				lastPoints = new int[] { firstNearestVert };
				
				SelectArray(SortHoverArea(), "over");
			}
		}
		else {
			int nearestVert = RayCastNearestPoint();
			// Hover: the previously highlighted vertex is cleared and the one under the cursor
			// highlighted.
			if(oldQuad > -1) {
				SelectArray(new int[] { oldQuad }, "clear");
			}
			if(nearestVert > -1) {
				SelectArray(new int[] { nearestVert }, "over");
				oldQuad = nearestVert;
			}
		}
		oldMouse.x = Input.mousePosition.x; oldMouse.y = Input.mousePosition.y;
		
		
		if(GridFlags.gridManipMode) {

            Debug.Log("test");
			int sX = -1;
			float distX = 100000;
			Vector3 mousePos = Input.mousePosition;
			for(int j=0;j<vx;j++) {
				Vector3 screenP = Camera.main.WorldToScreenPoint(gridHandlesX[j].transform.position);
				float dist = Vector2.Distance(screenP, mousePos);
				if(dist < 100 && dist < distX) {
					sX = j;
					distX = dist;
				}
			}
			
			int sZ = -1;
			float distZ = 100000;
			for(int j=0;j<vx;j++) {
				Vector3 screenP = Camera.main.WorldToScreenPoint(gridHandlesZ[j].transform.position);
				float dist = Vector2.Distance(screenP, mousePos);
				if(dist < 100 && dist < distZ) {
					sZ = j;
					distZ = dist;
				}
			}
			
			if(distX < distZ) {
				Debug.Log(distX);
				if(sX > -1) {
					HandleAxisX( sX, true );
					gridHandlesX[sX].GetComponent<DragAxisX>().MouseDownColour();
				}
			}
			else {
				Debug.Log(distZ);
				if(sZ > -1) {
					HandleAxisZ( sZ, true );
					gridHandlesZ[sZ].GetComponent<DragAxisZ>().MouseDownColour();
				}
			}
		}
		
		// A left press on the grid starts a rectangle at the nearest vertex. A press off the grid
		// drops the whole selection. Both are skipped when GridManager.CanManipGrid() is false.
		if(Input.GetMouseButtonDown(0)) {
			
			if(!GridManager.CanManipGrid()){
				return;
			}
			
			
			int nearestPointIndex = RayCastNearestPoint();
			if(nearestPointIndex > -1)
			{
				int [] nearest = new int[] { nearestPointIndex };
				dragSelect = true;
				firstPoints = lastPoints = nearest;
				SelectArray(nearest, "over");
			}
			else
			{
				DeselectAll();
			}
		}
		else if(Input.GetMouseButtonUp(0)) {
			// On release, the end corner moves to the vertex under the cursor if there is one.
			// Otherwise it stays at the last hovered vertex, and the rectangle becomes the
			// selection.
			if(dragSelect) {
				int nearestPointIndex = RayCastNearestPoint();
				if(nearestPointIndex > -1)
				{
					lastPoints = new int[] { nearestPointIndex };
				}
				dragSelect = false;
                
                
				ApplySelection(SortHoverArea());
				oldQuad = -1;
			}
		}
	}
	

	// OnGUI is called for rendering and handling GUI events.
	void OnGUI ()
	{
		// Labels are drawn only while a grid is loaded. The command field below is handled even
		// without one.
		if(mCurrentGrid != null) {
			
			Vector3 point;
			
			GUI.depth = 100;

			Rect gui = new Rect(0,0,100,30);
			
			int e;
			
			if(GridFlags.labelAllPoints) {		// print a numeric data label for every point on the grid
				
				string labelText;
				
				Vector2 size;
				
				for(e=0; e<selectionPoints.Length; e++) {

					point = Camera.main.WorldToScreenPoint(selectionPoints[e].transform.position);
					// Only points more than 2 units in front of the camera are labelled; points
					// behind it have negative z.
					if(point.z > 2) {

                        // Labels shrink with distance: the base size plus up to 10, never below 4.
                        // Example: base 2 at half of camDistMax gives 2+5 = 7.
                        int fontSize = labelFontSizeBase + (int)((1 - (point.z / UIManager.camDistMax)) * 10);
						
						if(fontSize < 4)
							fontSize = 4;

						
						selectStyle.fontSize = fontSize;
						
						
						// The raw value itself is the index into the human-readable table, so
						// every raw value must lie within that table.
						labelText = mCurrentGrid.dataPointHumanReadableArray[heightValues[e]].ToString("0.##") + mCurrentGrid.dataPointsValueLabel;
						size = selectStyle.CalcSize(new GUIContent(labelText));
						
						// The label is shifted right by up to 10 pixels, less with depth. y is
						// flipped because GUI rectangles count from the top of the screen and
						// screen points count from the bottom.
						gui.x = point.x + (1 - (point.z / 100)) * 10;
						gui.y = (Camera.main.pixelHeight - point.y) - 10;
						gui.width = (size.x + 4.5f);
						gui.height = (size.y + .5f);
						
						GUI.Label(gui, labelText, selectStyle);
					}
					
				}
			}
			else {								// ^ or just print numeric data labels for selected points
				string labelText;
				Vector2 size;
				
				for(e=0; e<selectList.Count; e++) {
					
					point = Camera.main.WorldToScreenPoint(selectionPoints[selectList[e]].transform.position);
					if(point.z > 2) {

                        // Selected-point labels use a fixed divisor of 175 and have no minimum
                        // size.
                        selectStyle.fontSize = labelFontSizeBase + (int)((1 - (point.z / 175)) * 10);
						
						labelText = mCurrentGrid.dataPointHumanReadableArray[heightValues[selectList[e]]].ToString("0.##") + mCurrentGrid.dataPointsValueLabel;
						size = selectStyle.CalcSize(new GUIContent(labelText));
						
						gui.x = point.x + (1 - (point.z / 100)) * 10;
						gui.y = (Camera.main.pixelHeight - point.y) - 10;
						gui.width = (size.x + 4.5f);
						gui.height = (size.y + .5f);
						
						GUI.Label(gui, labelText, selectStyle);
					}
					
				}
			}
		}
		
		Event currentEvent = Event.current;
		
		// Return ends input and flags the command. Update applies it on its next run.
		if (currentEvent.keyCode == KeyCode.Return && getCommandInput) {
			getCommandInput = false;
			executeCommand = true;
		}
		else if(getCommandInput) {
			// Naming the field lets the c key in Update and the call below give it keyboard focus.
			// Input is limited to 25 characters.
			GUI.SetNextControlName ("tf1");

			// Construct the text field
			commandString = GUI.TextField (new Rect (Screen.width / 2 - 100, Screen.height / 2, 200, 20), commandString, 25);
			
			GUI.FocusControl ("tf1");
                
            // Selects the field's text once after opening, so the first keystroke replaces the
            // prompt.
            if (selectCommandText) {
				TextEditor te = (TextEditor) GUIUtility.GetStateObject(typeof(TextEditor), GUIUtility.keyboardControl);
				te.SelectAll();
				
				selectCommandText = false;
			}
		}
		
	
	}

	
	//used for initial load from the menu

	public override void LoadGridData(GridData grid) {
		
		// Builds the whole display from a GridData: sizes, mesh, spheres, lines and labels. A null
		// grid is ignored.
		if(grid == null) {
			return;
		}
		
		mCurrentGrid = grid;
		
		// A previous mesh is destroyed at once and the selection emptied. SetGridManipMode(false)
		// calls ReleaseGridData before reloading, to remove the older spheres and labels.
		if(gridMesh != null) {
			selectList = new List<int>();
			DestroyImmediate(gridMesh);
		}
		
		Material mat = Resources.Load("mat", typeof(Material)) as Material;
		
		Transform dataParent = GameObject.Find("Grid").transform.Find("Data");

		
		gridWidth = WidthConst;
		maxHeight = HeightConst;
		
		// vx counts the x breakpoints (columns) and vy the z breakpoints (rows).
		vx = mCurrentGrid.xStepArrayRaw.Length; 
		vy = mCurrentGrid.zStepArrayRaw.Length;
		xStepArray = mCurrentGrid.xStepArrayRaw;
        
		zStepArray = mCurrentGrid.zStepArrayRaw;
		
		xStepConvertedArray = mCurrentGrid.xStepArrayHumanReadable;
		zStepConvertedArray = mCurrentGrid.zStepArrayHumanReadable;
		
		heightValues = mCurrentGrid.dataPointsRaw;

		xLineRenderers = new LineRenderer[vx];
		zLineRenderers = new LineRenderer[vy];
		
		// The data must hold exactly vx*vy points, laid out row by row in z with x varying
		// fastest; otherwise loading stops partway and no grid is left set.
		if(vx*vy != heightValues.Length) {
			Debug.Log("The length of x and z step arrays does not match the number of points in the height values array.");
			mCurrentGrid = null;
			return;
		}
		
		// One colour per vertex, filled in by ColourGrid at the end of loading.
		pColours = new Color[vx*vy];
		
		hiVert = 0;
		loVert = 0;
		oldQuad = -1;
		
		downCounter = 0f;
		
		dragSelect = false;
		collisionUpdated = true;
		
		// Starts empty, and the selection methods keep it in ascending index order.
		selectList = new List<int>();

		// grid title label
		TextMesh gText = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
		(gText).transform.position = new Vector3(0,0,55);
		(gText).transform.LookAt(new Vector3(0,-1,55));
		
		// Every load starts with all cells unlocked, including the reload after leaving axis mode.
		lockedVertices = new bool[vx*vy];
		
		//text on graph
		gText.text = mCurrentGrid.gridName;
		
		xTextArray = new GameObject[vx];
		zTextArray = new GameObject[vy];
		xTextArray2 = new GameObject[vx];
		zTextArray2 = new GameObject[vy];
		
		
		selectionPoints = new GameObject[vx*vy];
		
		
		TextMesh label;
		TextMesh label2;
		
		// World units per raw step, so each axis's full breakpoint span maps onto WidthConst or
		// HeightConst.
		float xRatio = WidthConst/(xStepArray[vx-1] - xStepArray[0]);
		float zRatio = HeightConst/(zStepArray[vy-1] - zStepArray[0]);
		
		float smallestGap = MinGapConst;
		// Loops over the longer of the x and z arrays; the shorter one stops at its own end.
		for(int t=1; t<Mathf.Max(vx, vy); t++) {
			// An axis that has run out of breakpoints contributes smallestGap, which cannot lower
			// the minimum.
			float tempGap = (t < vx) ? (xStepArray[t] - xStepArray[t-1]) * xRatio : smallestGap;
			float tempGap2 = (t < vy) ? (zStepArray[t] - zStepArray[t-1]) * zRatio : smallestGap;
			
			if(tempGap < smallestGap)
				smallestGap = tempGap;
			
			if(tempGap2 < smallestGap)
				smallestGap = tempGap2;
		}
		
		if(smallestGap < MinGapConst) {
			// Stretches both axes until the narrowest gap equals MinGapConst. Example: if the
			// narrowest gap is half of MinGapConst, both ratios and both extents double.
			float minDivGap = MinGapConst / smallestGap;
			xRatio *= minDivGap;
			zRatio *= minDivGap;
			
			gridWidth = WidthConst * minDivGap;
			maxHeight = HeightConst * minDivGap;
		}
		
		// One quad of 4 indices and two triangles of 6 indices per cell, for (vx-1)*(vy-1) cells.
		quads = new int[(vx-1) * (vy-1) * 4];
		triangles = new int[(vx-1) * (vy-1) * 6];
		
		int tq = 0;
		int e = 1;
		
		// e starts at 1 and rises after each row of vx-1 cells, so a cell's first vertex is c plus
		// its row, which skips the last vertex of each row. Example with 4 columns: cells 0, 1, 2
		// start at 0, 1, 2, and cell 3 starts at 4.
		for(int c=0; c<((quads.Length/4)); c++) {
			quads[(c*4)] = c-1 + e;
			quads[(c*4) + 1] = quads[(c*4)] + 1;
			
			quads[(c*4) + 2] = quads[(c*4)] + vx;
			quads[(c*4) + 3] = quads[(c*4)+2] + 1;
			
			triangles[(c*6)]     = quads[(c*4)];
			triangles[(c*6) + 1] = quads[(c*4)+2];
			triangles[(c*6) + 2] = quads[(c*4)+1];
			
			triangles[(c*6) + 3] = quads[(c*4)+1];
			triangles[(c*6) + 4] = quads[(c*4)+2];
			triangles[(c*6) + 5] = quads[(c*4)+3];
			
			tq++;
			
			if(tq > vx-2) {
				tq = 0;
				e++;
			}
		}
		
		Vector3[] verts = new Vector3[vx*vy];
		
		
		// Here x walks rows (z breakpoints) and y walks columns (x breakpoints), matching index =
		// row*vx + column.
		for(int x=0; x<vy; x++) {
			for(int y=0; y<vx; y++) {
				
				int index = x*vx+y;
				
				// The grid is centred on the origin: the first column sits at -gridWidth/2 and the
				// first row at z = -maxHeight/2.
				float xPos = -gridWidth/2; 
				float yPos = -maxHeight/2;

				if(y != 0)
					xPos = -gridWidth/2 + (xStepArray[y] - xStepArray[0]) * xRatio;
				
				if(x != 0)
					yPos = -maxHeight/2 + (zStepArray[x] - zStepArray[0]) * zRatio;
				
				
				float yVal = ((heightValues[index] - mCurrentGrid.minDataPointValueRaw) / (float)(mCurrentGrid.maxDataPointValueRaw - mCurrentGrid.minDataPointValueRaw)) * 20 - 10;
				
                // The value computed for the row goes into world z. Height goes into y.
                verts[index] = new Vector3(xPos, yVal, yPos);
				
				selectionPoints[index] = Instantiate(spherePrefab) as GameObject;
				selectionPoints[index].transform.parent = dataParent;
				selectionPoints[index].transform.position = verts[index];
				// Each sphere is shrunk by 0.2 on every axis from the prefab's scale.
				selectionPoints[index].transform.localScale -= new Vector3(.2f,.2f,.2f);
				
				Drag selectionDrag = selectionPoints[index].AddComponent<Drag>();

				if(lockedVertices[index]) {
					selectionDrag.Lock(true);
				}
				
				// The Drag records the index, the column as x and the row as y. Selection
				// rectangles and line updates read these.
				selectionDrag.id = index;
				
				selectionDrag.x = y;
				selectionDrag.y = x;
			}
		}

		// The allowed raw x and z ranges from GridData become world limits for the end handles.
		// Example: z breakpoints 500..6000 with minZStepRaw 0 give a bottomGap of -500, so the
		// bottom limit lies below the grid's first row.
		float gridHeight = zStepArray[zStepArray.Length-1] - zStepArray[0];
		float gridHeightConversionRatio = maxHeight/gridHeight;
		
		float bottomGap = mCurrentGrid.minZStepRaw - zStepArray[0];
		float topGap = mCurrentGrid.maxZStepRaw - zStepArray[zStepArray.Length-1];
		mGridAxisBottom = -maxHeight * 0.5f + bottomGap * gridHeightConversionRatio;
		mGridAxisTop = maxHeight * 0.5f + topGap * gridHeightConversionRatio;
		
		float gridWidthActual = xStepArray[xStepArray.Length-1] - xStepArray[0];
		float gridWidthConversionRatio = gridWidth / gridWidthActual;
		
		float leftGap = mCurrentGrid.minXStepRaw - xStepArray[0];
		float rightGap = mCurrentGrid.maxXStepRaw - xStepArray[xStepArray.Length-1];
		mGridAxisLeft = -gridWidth * 0.5f + leftGap * gridWidthConversionRatio;
		mGridAxisRight = gridWidth * 0.5f + rightGap * gridWidthConversionRatio;

        // The UVs are all zero, since the shader colours the surface by vertex colour.
        Vector2[] uvs = new Vector2[vx * vy];
		gridMesh = GetComponent<MeshFilter> ().mesh;
		gridMesh.vertices = verts;
		gridMesh.triangles = triangles;
		gridMesh.uv = uvs;
		gridMesh.RecalculateNormals ();
		gridMesh.RecalculateBounds ();
		
		mCollider.sharedMesh = null;
		// Same null-then-assign step as in Update, so the collider matches the new mesh.
		mCollider.sharedMesh = gridMesh;
		collisionUpdated = true;
		
		string xStepString;
		
		float limitX = (gridWidth/2)+2;;
		for(int i=0; i<vx; i++) {
			
			/////////////
			//// Axis Labels
			/////////////
			xTextArray[i] = new GameObject();
			xTextArray[i].transform.parent = dataParent;
			
			label = xTextArray[i].AddComponent<TextMesh>();
			
			xTextArray2[i] = new GameObject();
			xTextArray2[i].transform.parent = dataParent;
			
			label2 = xTextArray2[i].AddComponent<TextMesh>();
			
			// The raw breakpoint is used as the index into the human-readable table. x labels use
			// the default number format.
			xStepString = xStepConvertedArray[xStepArray[i]].ToString();
			
			label.text = xStepString;
			(label).transform.position = new Vector3(verts[i].x,0,-limitX);
			(label).transform.LookAt(new Vector3(verts[i].x,-1,-limitX));
			
			(label).GetComponent<Renderer>().materials = ((templateText).GetComponent<Renderer>().materials);
			
			label.font = templateText.font;
			label.characterSize = 0.7f;
			label.fontSize = 20 ;
			label.anchor = TextAnchor.MiddleCenter;
			
			
			
			
			label2.text = xStepString;
			(label2).transform.position = new Vector3(verts[i].x,0,limitX);
			(label2).transform.LookAt(new Vector3(verts[i].x,-1,limitX));
			
			(label2).GetComponent<Renderer>().materials = ((templateText).GetComponent<Renderer>().materials);
			
			label2.font = templateText.font;
			label2.characterSize = 0.7f;
			label2.fontSize = 20  ;
			label2.anchor = TextAnchor.MiddleCenter;
			
			
			////// Axis Renderer Lines
			xLineRenderers[i] = xTextArray[i].AddComponent<LineRenderer>();
			
			(xLineRenderers[i]).material = mat;
			xLineRenderers[i].positionCount = vy;
			xLineRenderers[i].startWidth = .3f; xLineRenderers[i].endWidth = .3f;
			xLineRenderers[i].startColor = Color.black; xLineRenderers[i].endColor = Color.black;
			
			int yCo;
			
			for(yCo=0; yCo<vy; yCo++) {
				// Walks column i with the mesh's row stride vx.
				Vector3 tempY = selectionPoints[(yCo * vx) + i].transform.position;
				tempY.y += .25f;
				xLineRenderers[i].SetPosition(yCo, tempY);
			}
		}
		
		////// Z AXIS
		
		float limitY = (maxHeight/2)+2;
		for(int j=0; j<vy; j++) {
			/////////////
			//// Axis Labels
			/////////////
			zTextArray[j] = new GameObject();
			zTextArray[j].transform.parent = dataParent;
			
			label = zTextArray[j].AddComponent<TextMesh>();
			
			zTextArray2[j] = new GameObject();
			zTextArray2[j].transform.parent = dataParent;
			
			label2 = zTextArray2[j].AddComponent<TextMesh>();
			
			// Last vertex of row j. Every vertex in a row has the same z.
			int rightIndex = ((j+1)*vx)-1;
			
			// z labels show whole numbers here. HandleDragZ rewrites them with one decimal.
			string strTemp = zStepConvertedArray[zStepArray[j]].ToString("0");
			
			label.text = strTemp;
			(label).transform.position = new Vector3(-limitY,0,verts[rightIndex].z);
			(label).transform.LookAt(new Vector3(-limitY,-1,verts[rightIndex].z));
			
			(label).GetComponent<Renderer>().materials = ((templateText).GetComponent<Renderer>().materials);
			
			label.font = templateText.font;
			label.characterSize = 0.7f;
			label.fontSize = 20  ;
			label.anchor = TextAnchor.MiddleRight;
			
			
			
			
			label2.text = strTemp;
			(label2).transform.position = new Vector3(limitY,0,verts[rightIndex].z);
			(label2).transform.LookAt(new Vector3(limitY,-1,verts[rightIndex].z));
			
			(label2).GetComponent<Renderer>().materials = ((templateText).GetComponent<Renderer>().materials);
			
			label2.font = templateText.font;
			label2.characterSize = 0.7f;
			label2.fontSize = 20;
			label2.anchor = TextAnchor.MiddleLeft;
			
			////// Axis Renderer Lines
			zLineRenderers[j] = zTextArray[j].AddComponent<LineRenderer>();
			
			(zLineRenderers[j]).material = mat;
			zLineRenderers[j].positionCount = vx;
			zLineRenderers[j].startWidth = .3f; zLineRenderers[j].endWidth = .3f;
			zLineRenderers[j].startColor = Color.black; zLineRenderers[j].endColor = Color.black;
			
			for(int i=0; i<vx; i++) {
				Vector3 tempY = selectionPoints[(j*vx) + i].transform.position;
				tempY.y += .25f;
				zLineRenderers[j].SetPosition(i, tempY); 
			}
		}
		
		// Each axis title is placed at the mean height of its edge's two corners, as Update does
		// after edits.
		float yC = (verts[(vy-1)*vx].y + verts[0].y)*0.5f;
		
		label = (GameObject.Find("ZLabelText")).GetComponent<TextMesh>();
		label.text = mCurrentGrid.zStepLabel;
		(label).transform.position = new Vector3(-limitX-8,yC,0);
		
		yC = (verts[(vx-1)].y + verts[0].y)*0.5f;
		
		label = (GameObject.Find("XLabelText")).GetComponent<TextMesh>();
		label.text = mCurrentGrid.xStepLabel;
		(label).transform.position = new Vector3(0,yC,-limitY-8);
		(label).transform.LookAt(new Vector3(0,yC-1,-limitY-8));
		
		
		yC = (verts[(vx-1)].y + verts[vx*vy-1].y)*0.5f;
		
		label = (GameObject.Find("ZLabelText2")).GetComponent<TextMesh>();
		label.text = mCurrentGrid.zStepLabel;
		(label).transform.position = new Vector3(limitX+8,yC,0);
		
		
		yC = (verts[(vy-1)*vx].y + verts[vx*vy-1].y)*0.5f;
		
		label = (GameObject.Find("XLabelText2")).GetComponent<TextMesh>();
		label.text = mCurrentGrid.xStepLabel;
		(label).transform.position = new Vector3(0,yC,limitY+8);
		
		gText = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
		(gText).transform.position = new Vector3(0,yC,limitY+14);

		
		// Edge spheres are given the axis label they sit next to: the first or last column gets a
		// z-axis label, and the first or last row gets an x-axis label. A corner sphere is passed
		// both.
		for(int i=0; i<selectionPoints.Length; i++)
		{
			Drag dragTemp = selectionPoints[i].GetComponent("Drag") as Drag;
			if(dragTemp.x == 0)
			{
				label = zTextArray[dragTemp.y].GetComponent<TextMesh>();
				dragTemp.setTextMesh(label, "x");
			}
			else if(dragTemp.x == vx-1)
			{
				label = zTextArray2[dragTemp.y].GetComponent<TextMesh>();
				dragTemp.setTextMesh(label, "x");
			}
			
			if(dragTemp.y == 0)
			{
				label = xTextArray[dragTemp.x].GetComponent<TextMesh>();
				dragTemp.setTextMesh(label, "z");
			}
			else if(dragTemp.y == vy-1)
			{
				label = xTextArray2[dragTemp.x].GetComponent<TextMesh>();
				dragTemp.setTextMesh(label, "z");
			}
			
			dragTemp.UpdateTextMesh(string.Empty);
		}
		oldMouse = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		
		CalculateMinMax();
		ColourGrid();
	}
	
	/// <summary>
	/// Leaves axis mode first so its handles go too, then destroys the labels (and the lines on
	/// them), spheres, mesh and marker, and clears the fixed title texts. Clearing mCurrentGrid
	/// stops Update. SetGridManipMode(false) lowers the flag before calling this, so the check
	/// below does not run again.
	/// </summary>
	public override void ReleaseGridData() {
		
		if(GridFlags.gridManipMode) {
			SetGridManipMode(false);
		}
		
		int i;
		
		for(i=0; i<xTextArray.Length; i++) {
			Destroy(xTextArray[i]);
			Destroy(xTextArray2[i]);
		}
		xTextArray = null;
		xTextArray2 = null;
			
		for(i=0; i<zTextArray.Length; i++) {
			Destroy(zTextArray[i]);
			Destroy(zTextArray2[i]);
			
		}
		zTextArray = null;
		zTextArray2 = null;
		
		for(i=0; i<selectionPoints.Length; i++) {
			Destroy(selectionPoints[i]);
			
		}
		selectionPoints = null;
		
		// clear labels
		TextMesh labelText = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
		labelText.text = string.Empty;
		
		labelText = (GameObject.Find("ZLabelText")).GetComponent<TextMesh>();
		labelText.text = string.Empty;
		
		labelText = (GameObject.Find("XLabelText")).GetComponent<TextMesh>();
		labelText.text = string.Empty;
		
		labelText = (GameObject.Find("ZLabelText2")).GetComponent<TextMesh>();
		labelText.text = string.Empty;
		
		labelText = (GameObject.Find("XLabelText2")).GetComponent<TextMesh>();
		labelText.text = string.Empty;
		
		Destroy(gridMesh);
		selectList.Clear();
		
		Destroy(lerpPoint);
		lerpPoint = null;
		
		firstPoints = lastPoints = null;
		
		mCurrentGrid = null;
		
	}
	
	/// <summary>
	/// Turning axis mode on places one handle 5 units in front of each first-row vertex and 5 units
	/// left of each first-column vertex, and drops the selection. Turning it off destroys the
	/// handles and rebuilds the whole display from mCurrentGrid.
	/// </summary>
	public override void SetGridManipMode(bool isOn) {
		
		GridFlags.gridManipMode = isOn;
		
		if(GridFlags.gridManipMode) {
			if(oldQuad > -1) {
				SelectArray(new int[] { oldQuad }, "clear");
			}
			
			Vector3[] verts = gridMesh.vertices;
			
			gridHandlesX = new GameObject[vx];
			for(int i=0; i<gridHandlesX.Length; i++) {
				gridHandlesX[i] = Instantiate(spherePrefab) as GameObject;
				gridHandlesX[i].transform.position = new Vector3(verts[i].x, verts[i].y, verts[i].z - 5);
				gridHandlesX[i].transform.localScale -= new Vector3(.2f, .2f, .2f);
				
				DragAxisX axis = gridHandlesX[i].AddComponent<DragAxisX>();
				axis.step = i;
				
			}
			
			gridHandlesZ = new GameObject[vy];
			for(int i=0; i<gridHandlesZ.Length; i++) {
				gridHandlesZ[i] = Instantiate(spherePrefab) as GameObject;
				gridHandlesZ[i].transform.position = new Vector3(verts[i*vx].x - 5, verts[i*vx].y, verts[i*vx].z);
				gridHandlesZ[i].transform.localScale -= new Vector3(.2f, .2f, .2f);
				
				DragAxisZ axis = gridHandlesZ[i].AddComponent<DragAxisZ>();
				axis.step = i;
				
			}
			
			DeselectAll();
			dragSelect = false;
			
		}
		else {
			
			int a;
			
			for(a=0; a<gridHandlesX.Length; a++) {
				Destroy(gridHandlesX[a]);
			}
			gridHandlesX = null;
			for(a=0; a<gridHandlesZ.Length; a++) {
				Destroy(gridHandlesZ[a]);
			}
			gridHandlesZ = null;
			
			DeselectAll();
			firstPoints = lastPoints = null;
			
			GridData grid = mCurrentGrid;
			ReleaseGridData();
			// A full reload recalculates spacing, labels and axis limits around the moved
			// breakpoints. It also unlocks every cell.
			LoadGridData(grid);
			
		}
	}
	
	void ColourGrid() {
		
		// Only the vertex count is needed here; every vertex is recoloured and the colours are
		// pushed to the mesh.
		Vector3[] verts = gridMesh.vertices;
		
		for(int i=0; i<verts.Length; i++) {
			SetVertexColour(i);
		}
		gridMesh.colors = pColours;
	}
	
	void ColourSelected() {
		
		for(int i=0; i<selectList.Count; i++) {
			SetVertexColour(selectList[i]);
		}
		gridMesh.colors = pColours;
	}
	
	// Function to deal with data changes caused by the axis controls being dragged
	public override void HandleAxisX(int xStep, bool isSelected) {
		// this is the initialization of the drag
		if(isSelected) {
			// Selects the whole column by its first-row and last-row vertices. Example: 4 columns
			// and 3 rows with xStep 1 gives 1 to 9, so {1,5,9}. With Shift held, ApplySelection
			// may toggle the column off instead.
			DeselectAll();
			
			firstPoints = new int[] { xStep };
			lastPoints = new int[] { xStep + (vx*(vy-1)) };
			
			ApplySelection( SortHoverArea() );
		}
	}
	
	public override void HandleAxisZ(int zStep, bool isSelected) {
		// this is the initialization of the drag
		if(isSelected) {
			DeselectAll();
			
			// Selects the whole row. Example: 4 columns with zStep 2 gives indices 8 to 11.
			firstPoints = new int[] { zStep * vx };
			lastPoints = new int[] { zStep * vx + (vx-1) };
			
			ApplySelection( SortHoverArea() );
		}
	}
	
	/// <summary>
	/// Keeps the handle at least MinGapConst from its neighbouring columns, with the outer handles
	/// held inside the axis limits. It then moves the column's spheres, vertices and lines, and
	/// writes the new raw breakpoint.
	/// </summary>
	public override void HandleDragX(int step) {
		
		// this is the body of the drag
		DragAxisX dragC = gridHandlesX[step].GetComponent("DragAxisX") as DragAxisX;
		Vector3[] verts = gridMesh.vertices;
		
		Vector3 clampedPosition = gridHandlesX[step].transform.position;
		
		if(step == (vx-1)) {	// possibly a different method for the limits
			if(dragC.transform.position.x > mGridAxisRight) {
				clampedPosition.x = mGridAxisRight;
			}
		}
		else {
			if(dragC.transform.position.x > verts[step+1].x - MinGapConst) {
				clampedPosition.x = verts[step+1].x - MinGapConst;
			}
		}
		
		if(step == 0) {
			if(dragC.transform.position.x < mGridAxisLeft) {
				clampedPosition.x = mGridAxisLeft;
			}
		}
		else {
			if(dragC.transform.position.x < verts[step-1].x + MinGapConst ) {
				clampedPosition.x = verts[step-1].x + MinGapConst;
			}
		}
		
		dragC.transform.position = clampedPosition;
		
		TextMesh tM;
		
		// Dragging an outer column moves the side z title with it and re-centres the x titles and
		// the grid title between the end columns.
		if(step == 0)
		{
			tM = (GameObject.Find("ZLabelText")).GetComponent<TextMesh>();
			
			Vector3 textPos = tM.transform.position;
			textPos.x = clampedPosition.x - 8;
			(tM).transform.position = textPos;
			
			float xC = (verts[vx-1].x + verts[0].x)*0.5f;
			
			tM = (GameObject.Find("XLabelText")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.x = xC;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("XLabelText2")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.x = xC;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.x = xC;
			(tM).transform.position = textPos;
		}
		else if(step == vx-1)
		{
			tM = (GameObject.Find("ZLabelText2")).GetComponent<TextMesh>();
			
			Vector3 textPos = tM.transform.position;
			textPos.x = clampedPosition.x + 8;
			(tM).transform.position = textPos;
			
			float xC = (verts[vx-1].x + verts[0].x)*0.5f;
			
			tM = (GameObject.Find("XLabelText")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.x = xC;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("XLabelText2")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.x = xC;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.x = xC;
			(tM).transform.position = textPos;
		}
		
		float gridPos;
		Vector3 axisPos = dragC.transform.position;
		
		// The handle's fraction of the way across the axis limits. Example: with minXStepRaw 0 and
		// maxXStepRaw 8000, a quarter of the way gives a breakpoint of 2000.
		gridPos = (axisPos.x - mGridAxisLeft) / (mGridAxisRight - mGridAxisLeft);
		
		// Walks column step through all rows, one vertex every vx.
		for(int i=0; i<vy; i++) {
			Drag tD = selectionPoints[step + (vx*i)].GetComponent<Drag>();
			
			Vector3 localPos = tD.transform.position;
			localPos.x = dragC.transform.position.x;
			
			verts[step + (vx*i)] = localPos;
			
			tD.transform.position = localPos;
			
			localPos.y += .25f;
			
			xLineRenderers[step].SetPosition(i, localPos);
			zLineRenderers[i].SetPosition(step, localPos);
			
			tD.UpdateTextMesh("x");
		}
		
		gridMesh.vertices = verts;
		gridMesh.RecalculateNormals();
		gridMesh.RecalculateBounds();
		
		// The breakpoint is the same fraction of the raw range from minXStepRaw to maxXStepRaw.
		xStepArray[step] = (int)(mCurrentGrid.minXStepRaw + (mCurrentGrid.maxXStepRaw - mCurrentGrid.minXStepRaw) * gridPos);
			
		// Both x labels for this column show the human-readable value found by using the new raw
		// breakpoint as the index.
		tM = xTextArray[step].GetComponent("TextMesh") as TextMesh;
			tM.text = xStepConvertedArray[xStepArray[step]].ToString("0.#");
			
			tM = xTextArray2[step].GetComponent("TextMesh") as TextMesh;
			tM.text = xStepConvertedArray[xStepArray[step]].ToString("0.#");
	    
	}
	
	/// <summary>
	/// Does the same for a row of vertices along z: clamps against the neighbouring rows and the
	/// top and bottom limits, moves the row, and writes the new raw breakpoint.
	/// </summary>
	public override void HandleDragZ(int step) {
		
		// this is the body of the drag
		DragAxisZ dragC = gridHandlesZ[step].GetComponent("DragAxisZ") as DragAxisZ;
		Vector3[] verts = gridMesh.vertices;
		
		Vector3 clampedPosition = gridHandlesZ[step].transform.position;
		
		if(step == (vy-1)) {	// possibly a different method for the limits
			if(dragC.transform.position.z > mGridAxisTop) {
				clampedPosition.z = mGridAxisTop;
			}
		}
		else {
			// Neighbouring rows are read through their first vertex, (step±1)*vx.
			if(dragC.transform.position.z > verts[(step+1)*vx].z - MinGapConst) {
				clampedPosition.z = verts[(step+1)*vx].z - MinGapConst;
			}
		}
		
		if(step == 0) {
			if(dragC.transform.position.z < mGridAxisBottom) {
				clampedPosition.z = mGridAxisBottom;
			}
		}
		else {
			if(dragC.transform.position.z < verts[(step-1)*vx].z + MinGapConst) {
				clampedPosition.z = verts[(step-1)*vx].z + MinGapConst;
			}
		}
		
		dragC.transform.position = clampedPosition;
		
		TextMesh tM;
		
		// Dragging the first row moves the near x title with it. Dragging the last row moves the
		// far title and the grid title. Both re-centre the z titles.
		if(step == 0) 
		{
			tM = (GameObject.Find("XLabelText")).GetComponent<TextMesh>();
			
			Vector3 textPos = tM.transform.position;
			textPos.z = dragC.transform.position.z - 8;
			(tM).transform.position = textPos;
			
			float zC = (verts[verts.Length-1].z + verts[0].z)*0.5f;
			
			tM = (GameObject.Find("ZLabelText")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.z = zC;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("ZLabelText2")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.z = zC;
			(tM).transform.position = textPos;
		}
		else if(step == vy-1)
		{
			tM = (GameObject.Find("XLabelText2")).GetComponent<TextMesh>();
			
			Vector3 textPos = tM.transform.position;
			textPos.z = dragC.transform.position.z + 8;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("Graph Text")).GetComponent<TextMesh>();
			
			textPos = tM.transform.position;
			textPos.z = dragC.transform.position.z + 14;
			(tM).transform.position = textPos;
			
			float zC = (verts[verts.Length-1].z + verts[0].z)*0.5f;
			
			tM = (GameObject.Find("ZLabelText")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.z = zC;
			(tM).transform.position = textPos;
			
			tM = (GameObject.Find("ZLabelText2")).GetComponent<TextMesh>();
			textPos = tM.transform.position;
			textPos.z = zC;
			(tM).transform.position = textPos;
		}
		
		float gridPos;
		Vector3 axisPos = dragC.transform.position;
		
		// Fraction of the way between the bottom and top limits, turned into a raw step the same
		// way as for x.
		gridPos = (axisPos.z - mGridAxisBottom) / (mGridAxisTop - mGridAxisBottom);
		
		for(int i=0; i<vx; i++) {
			Drag tD = selectionPoints[step*vx + i].GetComponent<Drag>();
			
			Vector3 localPos = tD.transform.position;
			localPos.z = dragC.transform.position.z;
			
			verts[step*vx + i] = localPos;
			
			tD.transform.position = localPos;
			
			localPos.y += .25f;
			
			zLineRenderers[step].SetPosition(i, localPos);
			xLineRenderers[i].SetPosition(step, localPos);
			
			tD.UpdateTextMesh("z");
		}
		
		gridMesh.vertices = verts;
		gridMesh.RecalculateNormals();
		gridMesh.RecalculateBounds();
		
		// The same fraction-of-range rule as for x, from minZStepRaw.
		zStepArray[step] = (int)(mCurrentGrid.minZStepRaw + (mCurrentGrid.maxZStepRaw - mCurrentGrid.minZStepRaw) * gridPos );
		  
		tM = zTextArray[step].GetComponent("TextMesh") as TextMesh;
			tM.text = zStepConvertedArray[zStepArray[step]].ToString("0.#");
			
			tM = zTextArray2[step].GetComponent("TextMesh") as TextMesh;
			tM.text = zStepConvertedArray[zStepArray[step]].ToString("0.#");
		
	}
	
	/// <summary>
	/// "clear" restores the normal colour and "over" applies the hover colour. Any other type does
	/// nothing.
	/// </summary>
	void SelectArray(int [] selection, string type) {
		Drag drag;
		for(int i=0; i<selection.Length; i++) {
			drag = selectionPoints[selection[i]].GetComponent<Drag>();
			if(type == "clear") {
				drag.MouseOutColour();
			}
			else if(type == "over") {
				drag.MouseOverColour();
			}
		}
	}
	
	/// <summary>
	/// Takes the column and row bounds of every point in firstPoints and lastPoints and returns all
	/// indices inside, row by row in ascending order. Example with 5 columns: 6 and 13 give
	/// 6,7,8,11,12,13. firstPoints must hold at least one point.
	/// </summary>
	int [] SortHoverArea() {
		
		Drag tempCheck = selectionPoints[firstPoints[0]].GetComponent<Drag>();
		
		int left = tempCheck.x;
		int top = tempCheck.y;
		
		int right = tempCheck.x;
		int bottom = tempCheck.y;
		
		int i;
		
		for(i=1; i<firstPoints.Length; i++) {
			tempCheck = selectionPoints[firstPoints[i]].GetComponent<Drag>();
			if(tempCheck.x < left) {
				left = tempCheck.x;
			}
			else if(tempCheck.x > right) {
				right = tempCheck.x;
			}
			if(tempCheck.y < top) {
				top = tempCheck.y;
			}
			else if(tempCheck.y > bottom) {
				bottom = tempCheck.y;
			}
		}
		for(i=0; i<lastPoints.Length; i++) {
			tempCheck = selectionPoints[lastPoints[i]].GetComponent<Drag>();
			if(tempCheck.x < left) {
				left = tempCheck.x;
			}
			else if(tempCheck.x > right) {
				right = tempCheck.x;
			}
			if(tempCheck.y < top) {
				top = tempCheck.y;
			}
			else if(tempCheck.y > bottom) {
				bottom = tempCheck.y;
			}
		}
		
		int [] selection = new int[((right-left)+1)*((bottom-top)+1)];
		
		
		int tx = left, ty = top;
		int s = 0;
		
		while(ty < bottom+1) {
			while (tx < right+1) {
				selection[s] = ty*vx + tx;
				tx++;
				s++;
			}
			ty++;
			tx = left;
		}
		
		return selection;
	}
	
	/// <summary>
	/// L locks and U unlocks the selected cells. Locking also drops the selection; unlocking keeps
	/// it.
	/// </summary>
	void LockSelected(bool isLocked) {
		if(selectList.Count == 0) {
			return;
		}
		
		Drag drag;
		for(int i=0; i<selectList.Count; i++) {
			drag = selectionPoints[selectList[i]].GetComponent("Drag") as Drag;
			
			drag.Lock(isLocked);
			lockedVertices[selectList[i]] = isLocked;
			
		
		}
		if(isLocked) {
			DeselectAll();
		}
	}
	
	/// <summary>
	/// Without Shift, the rectangle replaces the selection. With Shift, a rectangle whose cells are
	/// all selected already is removed, and otherwise its missing cells are added. Both merges walk
	/// selection and selectList forward together, relying on both being ascending.
	/// </summary>
	void ApplySelection(int [] selection) {
		
		
		Drag drag;
		
		int listPointer = 0;
		int e;
		
		bool allreadySel = true;
		
		if(!Input.GetKey(KeyCode.LeftShift)) {
			allreadySel = false;
			DeselectAll();
		}
		else {
			// A rectangle with more cells than are selected cannot be wholly selected.
			if(selection.Length > selectList.Count)
				allreadySel = false;
				
			for(e=0; e<selection.Length && allreadySel != false; e++) {
				allreadySel =  selectionPoints[selection[e]].GetComponent<Drag>().selected;
			}
			
		}
		
		if(allreadySel) {
			for(e=0; e<selection.Length; e++) {
				// Every cell is known to be in the list, so the forward search always finds it.
				// After the removal, the pointer already refers to the next entry.
				while(selection[e] != selectList[listPointer]) {
					listPointer++;
				}
				
				selectList.RemoveAt(listPointer);
				drag = selectionPoints[selection[e]].GetComponent<Drag>();
				drag.Deselect();
			}
		}
		else {
			for(e=0; e<selection.Length; e++) {
				drag = selectionPoints[selection[e]].GetComponent<Drag>();
				
				
				while(listPointer < selectList.Count && selection[e] > selectList[listPointer]) {
					listPointer++;
				}
				if(listPointer < selectList.Count) {
					// Each cell is marked selected along with its lock state. A cell already in
					// the list is not inserted twice.
					drag.Select(lockedVertices[selection[e]]);
					if(selection[e] != selectList[listPointer]) {
						selectList.Insert(listPointer, selection[e]);
					}
				}
				else {
					// Cells beyond the end of the list are appended, which keeps it ascending.
					selectList.Add(selection[e]);
					drag.Select(lockedVertices[selection[e]]);
				}
			}
		}
		
		CalculateMinMax();
	}
	
	void DeselectPoint(int id) {
		bool found = false;
		
		for(int i=0; i<selectList.Count && !found; i++) {
			if(selectList[i] == id) {
				found = true;
				selectList.RemoveAt(i);
			}
		}
		
		CalculateMinMax();
	}
	
	void SelectPoint(int id) {
		bool front = false;
		
		int i=0;
		
		while(i < selectList.Count && !front) {
			if(id < selectList[i]) {
				front = true;
			}
			else {
				i++;
			}
		}
		
		
		selectList.Insert(i, id);
		
		CalculateMinMax();
	}
	
	void DeselectAll() {
		
		// Empties the selection from the front. Locked cells go back to their locked look and the
		// others to normal.
		hiVert = -1;
		loVert = -1;
		
		while(selectList.Count > 0) {
			
			if(lockedVertices[selectList[0]]) {
				selectionPoints[selectList[0]].GetComponent<Drag>().Lock(true);
			}
			else {
				selectionPoints[selectList[0]].GetComponent<Drag>().Deselect();
			}
			selectList.RemoveAt(0);
		}
	}
	
	/// <summary>
	/// Maps a live raw (x, z) operating point to its cell: r and t end as the first breakpoint
	/// index at or above the value, clamped to 1..Length-1, and the returned fractions are 0..1
	/// within that cell. Values below the first breakpoint are pulled up to it, values past the
	/// last are pulled down to the last. Example: x steps {0,100,200}, x=150 gives r=2 and
	/// xFraction=0.5.
	/// </summary>
	bool LerpValues(float x, float z) { // x and z raw values for reference 
		
		if(x < xStepArray[0])
			x = xStepArray[0];	
		
		if(z < zStepArray[0])
			z = zStepArray[0];
		
		
		int r = 1;
		for(; r<xStepArray.Length; r++) {
			if(x <= xStepArray[r]) {
				break;
			}
		}
		
		if(r >= xStepArray.Length) {
			r = xStepArray.Length-1;
			x = xStepArray[r];
		}
		
		
		int t = 1;
		for(; t<zStepArray.Length; t++) {
			if(z <= zStepArray[t]) {
				break;
			}
		}
		
		if(t >= zStepArray.Length) {
			t = zStepArray.Length-1;
			z = zStepArray[t];
		}
		
		float xFraction = (x-xStepArray[r-1])/(float)(xStepArray[r]-xStepArray[r-1]);
		float zFraction = (z-zStepArray[t-1])/(float)(zStepArray[t]-zStepArray[t-1]);
		
		
		
		LerpGridHeight(xFraction, zFraction, r, t);
		
		return true;
	}
	
	void LerpGridHeight(float xT, float zT, int xStep, int zStep)
	{
		Vector3[] verts = gridMesh.vertices;
			
		// Vertex at column xStep, row zStep. The cell spans r-1 to r in x and r-vx-1 to r in z.
		// Example with 4 columns: xStep 2 and zStep 1 give r = 6, with x between vertices 5 and 6
		// and z between vertices 1 and 6.
		int r = xStep + (zStep*vx);
		
		if(lerpPoint == null) {
			// The marker is created on first use as a tall red cylinder. Removing its collider
			// keeps ray casts from hitting it instead of the grid.
			lerpPoint = Instantiate(cylinderPrefab) as GameObject;
			Destroy(lerpPoint.GetComponent(typeof(CapsuleCollider)));
			lerpPoint.GetComponent<Renderer>().material.color = Color.red;
			
			lerpPoint.transform.localScale = new Vector3(0.5f, 15f, 0.5f);
		}
		
		float xPos = verts[r-1].x + xT * (verts[r].x - verts[r-1].x);
		float zPos = verts[r-vx-1].z + zT * (verts[r].z - verts[r-vx-1].z);
		
		lerpPoint.transform.position = new Vector3(xPos, 0, zPos);
		
		// auto select the nearest point on the grid to the position we're lerping to
		if(GridFlags.autoSelectMode) {
			
			int nearest = GetNearestPoint(lerpPoint.transform.position);
			
			if(nearest != -1) {
				// The nearest cell is selected only when the selection does not already start with
				// it. selectList[0] is its lowest index.
				if(selectList.Count <= 0 || selectList[0] != nearest) {
					DeselectAll();
					ApplySelection(new int[] {nearest});
				}
			}
		} 
	}
	
	void RayCastLerp() {
	// setup the ray to be cast
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		
	// Find accurate position on the grid based on mouse position and data point positions
		Vector3 [] verts = gridMesh.vertices;
		
		// Cell search starts at 1 and stops at the last column and row. A hit past the last
		// breakpoint uses the last cell, giving fractions above 1.
		int x = 1;
		int y = 1;
		
		if(Physics.Raycast(ray, out hit)) {
			
			for(; x<vx-1; x++) {
				if(hit.point.x <= verts[x].x) {
					break; 
				}
			}
			
			for(; y<vy-1; y++) {
				if(hit.point.z <= verts[y*vx].z) {
					break;
				}
			}
			// Interpolate within the quad the mouse is over
			float xT = (hit.point.x - verts[x-1].x)/(verts[x].x - verts[x-1].x);
			// Rows are vx vertices apart, as the mesh is laid out.
			float zT = (hit.point.z - verts[x + (vx * (y-1))].z)/(verts[x + (vx * y)].z - verts[x + (vx * (y-1))].z);
			
			LerpGridHeight(xT, zT, x, y);
		}
	}
	
	/// <summary>
	/// Finds the cell containing the point in x and z using half-open ranges, then returns
	/// whichever of its four corners is closest in the xz plane. A point outside the grid, or
	/// exactly on its far edge, gives -1.
	/// </summary>
	int GetNearestPoint(Vector3 gridPoint) {
		
		bool front = false;
		
		int sxMap = 0;
		int syMap = 0;
		
		Vector3[] verts = gridMesh.vertices;
		
		for(sxMap=0; !front && sxMap<vx-1; sxMap++) {
			if(gridPoint.x >= verts[sxMap].x && gridPoint.x < verts[sxMap+1].x) {
				front = true;
				// Undoes the loop's increment so the index names the cell that matched.
				sxMap--;
			}
		}
		
		if(front) {
			front = false;
			
			for(syMap=0; !front && syMap<vy-1; syMap++) {
				if(gridPoint.z >= verts[syMap*vx].z && gridPoint.z < verts[(syMap+1)*vx].z) {
					front = true;
					syMap--;
				}
			}
		}
		
		if(!front) {
			return -1;
		}
		
		// find nearest point to mouse out of the 4 quads
		
		float closestDist = 10000;
		int h = 0;
		
		// Start of this cell's four entries in quads. Example with 5 columns: cell column 2, row 1
		// gives (2+4)*4 = 24.
		int indQuads = ((sxMap + (syMap*(vx-1))) * 4);
		
		for(int f=indQuads; f<(indQuads+4); f++) {
			float dist = Mathf.Pow((gridPoint.z - verts[quads[f]].z),2) + Mathf.Pow((gridPoint.x - verts[quads[f]].x), 2);
			if(dist < closestDist) {
				closestDist = dist;
				h = f;
			}
		}
		
		return quads[h];
		 
	}
	
	/// <summary>
	/// Returns -1 when the mouse ray hits no collider; otherwise the vertex nearest the hit point.
	/// </summary>
	int RayCastNearestPoint() {
		
		// setup the ray to be cast
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		
		if(Physics.Raycast(ray, out hit)) {
			return GetNearestPoint(hit.point);
		}
		
		return -1;
	}
	
	int RayCastQuad() { 
		// setup the ray to be cast
		RaycastHit hit;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		
		bool front = false;
		
		int sxMap = 0;
		int syMap = 0;
		
		if(Physics.Raycast(ray, out hit)) {
			
			for(sxMap=0; !front && sxMap<vx-1; sxMap++) {
				if(hit.point.x >= gridMesh.vertices[sxMap].x) {
					if(hit.point.x < gridMesh.vertices[sxMap+1].x) {
						front = true;
						sxMap--;
					}
				}
			}
			
			if(front) {
				front = false;
				
				for(syMap=0; !front && syMap<vy-1; syMap++) {
					if(hit.point.z >= gridMesh.vertices[syMap*vx].z) {
						if(hit.point.z < gridMesh.vertices[(syMap+1)*vx].z) {
							front = true;
							syMap--;
						}
					}
				}
			}
		}
		
		if(front) {
			return ((sxMap + (syMap*(vx-1))) * 4);
		}
		else {
			return -1;
		}
	}
	
	
	bool LerpFail() {
		
		if(lerpPoint != null) {
			Destroy(lerpPoint);
			lerpPoint = null;
		}

		return false;
	}
}
