/*
 * Base Unity component that holds the state for drawing and editing a grid of selection points
 * coloured by height. CalculateMinMax scans the point heights to find the highest and lowest
 * vertex, looking at selected and unselected points separately and then merging them in SetMinMax.
 * SetVertexColour then uses those extremes to pick a colour for one point from the colour stops of
 * the loaded GridData. The public virtual handlers do nothing here and are left for subclasses to
 * fill in.
 */
using System.Collections.Generic;
using UnityEngine;

public class GridRenderer : MonoBehaviour
{
	//============ MEMBERS ============//
	protected GridData mCurrentGrid;

	protected float MinGapConst = 3.5f;
	protected float WidthConst = 80.0f;

	public float gridWidth;
	public float maxWidth;
	public float minGap = 3.5f;
	public int vx = 20;

	public int[] xStepArray;
	public float[] xStepConvertedArray;

	protected int[] heightValues;

	public GameObject[] selectionPoints;
	public GameObject[] xTextArray;
	public GameObject[] zTextArray;
	public GameObject[] xTextArray2;
	public GameObject[] zTextArray2;
	public GameObject[] gridHandlesX;
	public GameObject lerpPoint;

	public Color[] pColours;

	protected TextMesh templateText;
	
	
	public GUIStyle selectStyle;
	
	public float zoomFactor;
	
	
	public List<int> selectList;
	
	
	protected bool[] lockedVertices;
	protected int hiVert;	
	protected int loVert;	
	/// <summary>
	/// loSelect and hiSelect are positions within selectList, not indices into selectionPoints; the
	/// other extremes are point indices.
	/// </summary>
	protected int loSelect;
	protected int hiSelect;
	protected int loUnselect;
	protected int hiUnselect;
	protected Vector2 oldMouse;
	
	public bool canSelect = false;
	protected float idleTimer = 0f;
	protected float downCounter = 0f;
	
	public bool mapLoaded;
	public bool updateEEPROMRequest;



	protected float mGridAxisLeft;
	protected float mGridAxisRight;
	protected float mGridFarLeft;
	protected float mGridFarRight;


	
	
	
	
	
	//============ FUNCTIONS ============//
	//-------------------------------//
	// Default unity functions
	//-------------------------------//
	
	
	// Use this for initialization
	private void Start()
	{
		// The scene must contain an object named "Graph Text" with a TextMesh, or this lookup
		// fails on startup.
		templateText = GameObject.Find("Graph Text").GetComponent(typeof(TextMesh)) as TextMesh;
	}
	
	
	
	
	
	
	
	
	
	
	/// <summary>
	/// Needs loVert and hiVert from CalculateMinMax, and at least two colour stops with a matching
	/// colors entry for each stop.
	/// </summary>
	protected void SetVertexColour(int i)
	{
		float pos;
		if(loVert == hiVert)
		{
			float start = 0.35f;
			float scale = 0.3f;
			// With a flat grid, only absolute height counts: y = 0 gives 0.35 + 0.3 * 0.5 = 0.5.
			pos = start + scale * ((selectionPoints[i].transform.position.y + 10f) / 20f);
		}
		else
		{
			// Relative height fills 0 to 0.7 and absolute height adds up to 0.3, so the highest
			// point at y = 10 gives 0.7 + 0.3 = 1.0.
			float start = 0.7f * (selectionPoints[i].transform.position.y - selectionPoints[loVert].transform.position.y) / (selectionPoints[hiVert].transform.position.y - selectionPoints[loVert].transform.position.y);
			float scale = 0.3f;
			pos = start + scale * ((selectionPoints[i].transform.position.y + 10f) / 20f);
		}
		int colours;
		// Stops at the first segment whose upper stop lies above pos, or runs one past the last
		// segment.
		for (colours = 0; colours < mCurrentGrid.colourScalar.Length - 1; colours++)
		{
			if (pos < mCurrentGrid.colourScalar[colours + 1])
				break;
		}
		if (mCurrentGrid.colourScalar.Length == 2)
		{
			colours = 0;
		}
		else if (colours == mCurrentGrid.colourScalar.Length - 1)
		{
			// Moves a pos at or beyond the last stop back into the final segment, so colours + 1
			// stays in range.
			colours--;
		}
		// Rescales pos to 0..1 within the chosen segment and then blends the colours at both ends
		// of it.
		pos = (pos - mCurrentGrid.colourScalar[colours]) / (mCurrentGrid.colourScalar[colours + 1] - mCurrentGrid.colourScalar[colours]);
		pColours[i] = (mCurrentGrid.colors[colours] + pos * (mCurrentGrid.colors[colours + 1] - mCurrentGrid.colors[colours]));
	}
	
	
	
	
	public void CanSelectGrid(bool select)
	{
		this.canSelect = select;
	}
	
	
	
	
	protected void SetMinMax()
	{
		if (selectList.Count > 0)
		{			
			// On equal heights the unselected point wins.
			hiVert = ((selectionPoints[selectList[hiSelect]].transform.position.y > selectionPoints[hiUnselect].transform.position.y) ? selectList[hiSelect] : hiUnselect);
			loVert = ((selectionPoints[selectList[loSelect]].transform.position.y < selectionPoints[loUnselect].transform.position.y) ? selectList[loSelect] : loUnselect);
		}
		else
		{
			hiVert = hiUnselect;
			loVert = loUnselect;
		}
		if (selectionPoints[hiVert].transform.position.y < selectionPoints[loVert].transform.position.y)
		{
			Debug.Log("hiVert < loVert: ERROR");
		}
	}
	
	
	/// <summary>
	/// Assumes selectList is sorted ascending, because counter only moves on when i matches the
	/// next entry in the list. Equal heights keep the earlier index.
	/// </summary>
	protected void CalculateMinMax()
	{
		hiVert = loVert = 0;
		hiUnselect = loUnselect = 0;
		hiSelect = loSelect = 0;
		
		
		if (selectList.Count > 0)
		{
			int counter = 0;
			for (int i = 0; i < selectionPoints.Length; i++)
			{
				if (counter < selectList.Count && i == selectList[counter])
				{
					if (selectionPoints[selectList[counter]].transform.position.y > selectionPoints[selectList[hiSelect]].transform.position.y)
					{
						hiSelect = counter;
					}
					else if (selectionPoints[selectList[counter]].transform.position.y < selectionPoints[selectList[loSelect]].transform.position.y)
					{
						loSelect = counter;
					}
					counter++;
				}
				else
				{
					if (selectionPoints[i].transform.position.y > selectionPoints[hiUnselect].transform.position.y)
					{
						hiUnselect = i;
					}
					else if (selectionPoints[i].transform.position.y < selectionPoints[loUnselect].transform.position.y)
					{					
						loUnselect = i;
					}
				}
			}
			// Merges the selected and unselected extremes into hiVert and loVert.
			SetMinMax();
		}
		else
		{
			for (int i = 0; i < selectionPoints.Length; i++)
			{
				if (selectionPoints[i].transform.position.y > selectionPoints[hiUnselect].transform.position.y)
				{
					hiUnselect = i;
				}
				else if (selectionPoints[i].transform.position.y < selectionPoints[loUnselect].transform.position.y)
				{					
					loUnselect = i;
				}
			}
			SetMinMax();
		}
	}
	
	
	
	// Update is called once per frame
	private void Update()
	{
	}
	
	
	
	
	private void OnGUI()
	{
	}
	
	
	//-------------------------------//
	// Public virtual functions
	//-------------------------------//
	public virtual void LoadGridData(GridData grid)
	{
	}
	
	/// <summary>
	/// This handler and the ones below do nothing in this class.
	/// </summary>
	public virtual void ReleaseGridData()
	{
	}
	
	public virtual void SetGridManipMode(bool isOn)
	{
	}
	
	/// <summary>
	/// Gets an X axis step and its selection state; the Z handler below does the same for Z.
	/// </summary>
	public virtual void HandleAxisX(int xStep, bool isSelected)
	{
	}
	
	public virtual void HandleAxisZ(int zStep, bool isSelected)
	{
	}
	
	/// <summary>
	/// Gets a step index for a drag along X; HandleDragZ below does the same for Z.
	/// </summary>
	public virtual void HandleDragX(int step)
	{
	}
	
	public virtual void HandleDragZ(int step)
	{
	}
}
