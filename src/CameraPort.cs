/*
 * Draws a draggable window with a top-down picture of the current grid cell, rendered by a
 * separate camera into an off-screen texture. Initialise must run first: it sets the position and
 * the copy texture, and through SetState it creates the render target. Each OnGUI pass either
 * draws a collapsed bar or aims, renders, copies and draws the picture. Focus and pause events
 * recreate or release the render target.
 */
using System;
using UnityEngine;

public class CameraPort : DragMenu
{
	RenderTexture renderTexture;
	public Camera orthoCamera;
	
	Texture2D cameraTexture;
	
	Rect mBackgroundRect;
	Rect renderRect;
	
	int width = 256;
	int height = 256;
	
	public bool expand = true;
	
	public CameraPort ()
	{
	}
	
	public void Initialise()
	{
		mX = mY = 100;
		SetState(true);
		
		cameraTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		
		mMenuRect = new Rect(mX, mY, width + 4, 20);
		renderRect = new Rect(0, 0, width, height);
	}

	/// <summary>
	/// The camera's game object is switched on and off with this component.
	/// </summary>
	void OnEnable()
	{
		orthoCamera.gameObject.SetActive(true);
	}
	
	void OnDisable()
	{
		orthoCamera.gameObject.SetActive(false);
	}
	
	void OnGUI ()
	{
		GUI.depth = 80;
		
		Drag();
		
		GameObject currCell = GridManager.GetLerpData();
		
		// If any of these is missing, the window collapses to a 50-pixel bar that still has the
		// close and collapse buttons.
		if (renderTexture == null || expand == false || !GridManager.IsGrid3D() || currCell == null)
		{
			mBackgroundRect = new Rect (mX, mY, 264, 50);
			
			GUILayout.BeginArea(mBackgroundRect, string.Empty, GUI.skin.window);
			GUILayout.BeginHorizontal ();
	
			if (GUILayout.Button ("X" ,GUILayout.Width (30))) {
				this.gameObject.SetActive(false);
			}
	
			if (GUILayout.Button ("-" ,GUILayout.Width (30))) {
				expand = !expand;
			}
	
			GUILayout.EndHorizontal ();
			GUILayout.EndArea();
			return;
		}
		
		// Puts the camera 15 units above the cell and points it straight down at the cell's ground
		// position.
		orthoCamera.transform.position = new Vector3(currCell.transform.position.x, 15, currCell.transform.position.z);
		orthoCamera.transform.LookAt(new Vector3(currCell.transform.position.x, 0, currCell.transform.position.z));
		
		orthoCamera.Render();
		// ReadPixels copies from the active render texture, so the target is made active only for
		// the copy and then cleared.
		RenderTexture.active = renderTexture;
		cameraTexture.ReadPixels(renderRect, 0, 0);
		cameraTexture.Apply();
		RenderTexture.active = null;
		
		mBackgroundRect = new Rect (mX, mY, 264, 306);
		
		GUILayout.BeginArea(mBackgroundRect, "Orthographic View", GUI.skin.window);
		GUILayout.Space (256);
		GUILayout.BeginHorizontal ();

		if (GUILayout.Button ("X" ,GUILayout.Width (30))) {
			this.gameObject.SetActive(false);
		}

		if (GUILayout.Button ("-" ,GUILayout.Width (30))) {
			expand = !expand;
		}

		GUILayout.EndHorizontal ();
		GUILayout.EndArea();
		
		// Drawn after EndArea at fixed offsets, so the picture sits in the 256-pixel space
		// reserved under the title.
		GUI.DrawTexture(new Rect(mX + 4, mY + 18, width, height), cameraTexture);
	}
	
	//ON FOCUS//
	void OnApplicationFocus(bool hasFocus)
    {
        SetState(hasFocus);
    }
	
	void OnApplicationPause(bool pauseStatus)
    {
        SetState(!pauseStatus);
    }
	
	void SetState(bool state)
    {
        if (state)
        {
			orthoCamera.enabled = true;

			// Any earlier target is destroyed before a new one is made, so repeated focus events
			// do not pile up textures.
			if (renderTexture != null) UnityEngine.Object.Destroy(renderTexture);
			renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
			orthoCamera.targetTexture = renderTexture;
        }
        else
        {
			orthoCamera.enabled = false;
			
			UnityEngine.Object.Destroy(renderTexture);
        	renderTexture = null;
        }
    }
}
