/*
 * Base for draggable windows: subclasses call Drag from OnGUI and then draw at mX, mY, with
 * mMenuRect as the strip the user grabs.
 */
using System;
using UnityEngine;

public class DragMenu : MonoBehaviour
{
	protected bool dragging;
	protected int mX;
	protected int mY;
	protected int offsetX;
	protected int offsetY;
	
	protected Rect mMenuRect;
	
	public DragMenu ()
	{
	}

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	void OnGUI ()
	{
	
	}
	
	protected void Drag ()
	{
		if (Event.current.type == EventType.MouseDown && mMenuRect.Contains (Event.current.mousePosition)) {
			// The cursor's y is flipped from Input's bottom-left origin to GUI's top-left, so the
			// window keeps its offset from the cursor while dragged.
			offsetX = mX - (int)Input.mousePosition.x;
			offsetY = mY - (Screen.height - (int)Input.mousePosition.y);
			dragging = true;
		}
            
		if (Event.current.type == EventType.MouseUp)
			dragging = false;
		
		if (dragging) {
			mX = (int)Input.mousePosition.x + offsetX;
			mY = Screen.height - (int)Input.mousePosition.y + offsetY;
			mMenuRect.x = mX;
			mMenuRect.y = mY;
		}
	}
}
