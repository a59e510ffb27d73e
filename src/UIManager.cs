/*
 * Drives the main camera from mouse and keyboard and saves or restores its view per grid. In 2D
 * the camera is orthographic and is moved directly. In 3D it orbits a target on the ground: the
 * shared statics camPosX and camPosZ give the target, camRotX and camRotY give pitch and yaw in
 * radians, and camDist gives the radius. RecalculateCamera turns these statics into the camera
 * transform. Initialise, ResetCamera and Load3DCamera set the statics and then recalculate. Zoom
 * changes publish GridFlags.zoomFactor, which is 0 at camDistMax and rises toward 1 as the camera
 * moves closer.
 */
using UnityEngine;

public static class UIManager
{
	//Mouse Start Positions for camera
	public static float oldMouseX = 0.0f;
	/// <summary>
	/// Last sampled mouse position; each drag step measures movement from it and then overwrites
	/// it, so it is refreshed whenever a drag starts.
	/// </summary>
	public static float oldMouseY = 0.0f;
	
	public static float camRotX;
	public static float camRotY;
	public static float camPosX;
	public static float camPosZ;
	public static float camDist;
	private static float mouseScroll = 0.0f;
	public static float zoomFactor;
	//Max values for limiting
	public static float camDistMax;
	public static float scrollVel = 0;
	
		
	public static void Initialise()
	{
		// The start pitch is in radians, the unit RecalculateCamera passes to Sin and Cos.
		camRotX = -0.87266463f;
		camRotY = 0.0f;
		camPosX = 0.0f;
		camPosZ = -6.0f;
		camDist = 200;
		camDistMax = 200;
		oldMouseX = Input.mousePosition.x;
		oldMouseY = Input.mousePosition.y;
		// camDist equals camDistMax here, so zoomFactor starts at 0.
		GridFlags.zoomFactor = 1.0f - (camDist / camDistMax);
		RecalculateCamera();
	}
	//-------------------------------------------------------------------
	/*
	PC User Controls
	
	I / O - Zoom in / Zoom Out
	Middle mouse or Tab & drag - Translate camera
	Right Mouse - Rotate camera
	*/
	public static void Update()
	{
		if(GridManager.IsGrid2D())
		{
			// Negated in 2D because a larger orthographic size shows more of the grid.
			mouseScroll = (-Input.GetAxis("Mouse ScrollWheel")) * 40;
			
			if(Input.GetKey(KeyCode.I))
			{
				// Speed rises by 100 per second of holding; e.g. at 60 fps after one second,
				// scrollVel is about 100 and the size changes by about 1.7 each frame.
				scrollVel += 100.0f * Time.deltaTime;
				mouseScroll = -scrollVel * Time.deltaTime;
			}
			else if(Input.GetKey(KeyCode.O))
			{
				scrollVel += 100.0f * Time.deltaTime;
				mouseScroll = scrollVel * Time.deltaTime;
			}
			else if(Input.GetKeyUp(KeyCode.I) || Input.GetKeyUp(KeyCode.O))
			{
				scrollVel = 0;
			}
			
			Camera.main.orthographicSize += mouseScroll;
			// Orthographic size is held between 10 and 100.
			if (Camera.main.orthographicSize < 10)
			{
				Camera.main.orthographicSize = 10;
			}
			if (Camera.main.orthographicSize > 100)
			{
				Camera.main.orthographicSize = 100;
			}
			
			// The press frame only records the start point, so the first drag frame does not jump.
			if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Tab))
			{
				oldMouseX = Input.mousePosition.x;
				oldMouseY = Input.mousePosition.y;
			}
			else if (Input.GetMouseButton(2) || Input.GetKey(KeyCode.Tab))
			{	
				Vector3 tmpVec = Camera.main.transform.position;
				// At 0.1 world units per pixel, dragging right moves the camera left, so the grid
				// follows the cursor.
				tmpVec.x -= (Input.mousePosition.x - oldMouseX) * 0.1f;
				tmpVec.y -= (Input.mousePosition.y - oldMouseY) * 0.1f;
				Camera.main.transform.position = tmpVec;

				oldMouseX = Input.mousePosition.x;
				oldMouseY = Input.mousePosition.y;
			}
		}
		else if (GridManager.IsGrid3D())
		{
			// Not negated in 3D: scrolling up gives a positive value, which shortens camDist
			// below.
			mouseScroll = (Input.GetAxis("Mouse ScrollWheel")) * 40;
			
			if(Input.GetKey(KeyCode.I))
			{
				scrollVel += 100.0f * Time.deltaTime;
				mouseScroll = scrollVel * Time.deltaTime;
			}
			else if(Input.GetKey(KeyCode.O))
			{
				scrollVel += 100.0f * Time.deltaTime;
				mouseScroll = -scrollVel * Time.deltaTime;
			}
			else if(Input.GetKeyUp(KeyCode.I) || Input.GetKeyUp(KeyCode.O))
			{
				scrollVel = 0;
			}
			
			//Zoom
			if (mouseScroll != 0){
				// Clamped to between 10 and camDistMax; e.g. camDist 200 with a scroll of 40
				// becomes 160, and zoomFactor becomes 1 - 160/200 = 0.2.
				camDist -= mouseScroll;
				//Limit the camDistance to max and min
				if (camDist > camDistMax)
					camDist = camDistMax;
				else if (camDist < 10)
					camDist = 10;
				
				RecalculateCamera();
				GridFlags.zoomFactor = 1.0f - (camDist / camDistMax);
			}
				
			//Camera Rotation
			//Right mouse button, dragging
			if (Input.GetMouseButtonDown(1) || Input.GetKeyUp(KeyCode.LeftShift))
			{
				oldMouseX = Input.mousePosition.x;
				oldMouseY = Input.mousePosition.y;
			}
			else if (Input.GetMouseButton(1) && !Input.GetKey(KeyCode.LeftShift))
			{
				//Change in mouse position for this loop (final position - initial position)
				float deltaMouseX = (Input.mousePosition.x - oldMouseX) / 200.0f;
				// 200 pixels of mouse movement turn the view by one radian.
				float deltaMouseY = (Input.mousePosition.y - oldMouseY) / 200.0f;
				
				camRotY += deltaMouseX;
				camRotX += deltaMouseY;
				deltaMouseX *= Mathf.Rad2Deg;
				deltaMouseY *= Mathf.Rad2Deg;
				
				//Limit rotation about x to 90 in both directions
				if (camRotX < -1.57f)
					camRotX = -1.57f;
				else if (camRotX > 1.57f)
					camRotX = 1.57f;
				
				for(int i = 0; i < GridManager.GetNumXSteps(); i++)
				{
				}
				
				oldMouseX = Input.mousePosition.x;
				oldMouseY = Input.mousePosition.y;
				
				//Calculate the new camera uasing the constraint that it looks at the origin
				//So it rotates around on the sphere
				RecalculateCamera();
			}
			//Camera position
			//Middle mouse button, dragging
			else if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.Tab))
			{
				oldMouseX = Input.mousePosition.x;
				oldMouseY = Input.mousePosition.y;
			}
			else if (Input.GetMouseButton(2) || Input.GetKey(KeyCode.Tab))
			{
				//Change in mouse position
				Vector2 forward2d = new Vector2();
				// Forward is flattened onto the ground plane and normalised, so vertical dragging
				// pans along the ground at any pitch.
				forward2d.x = Camera.main.transform.forward.x;
				forward2d.y = Camera.main.transform.forward.z;
				forward2d.Normalize();
				
				//Distances to move the camera
				camPosX -= Camera.main.transform.right.x*(Input.mousePosition.x-oldMouseX)/500.0f * camDist;
				camPosZ -= Camera.main.transform.right.z*(Input.mousePosition.x-oldMouseX)/500.0f * camDist;
				camPosX -= forward2d.x*(Input.mousePosition.y-oldMouseY)/500.0f * camDist;
				camPosZ -= forward2d.y*(Input.mousePosition.y-oldMouseY)/500.0f * camDist;
				
				// After the reference point is updated, only camPosX is clamped, to half of
				// GridManager.GetMaxWidth() either side of 0.
				oldMouseX = Input.mousePosition.x;
				oldMouseY = Input.mousePosition.y;
				
				//Limit the pan to max and min
				if (camPosX < -GridManager.GetMaxWidth()/2.0f)
					camPosX = -GridManager.GetMaxWidth()/2.0f;
				else if (camPosX > GridManager.GetMaxWidth()/2.0f)
					camPosX = GridManager.GetMaxWidth()/2.0f;
				
				//Call the recalculate function
				RecalculateCamera();
			}
		}
	}
	
	//-------------------------------------------------------------------
	public static void ResetCamera()
	{
		camRotX = -0.87266463f;
		camRotY = 0.0f;
		camPosX = 0.0f;
		// Unlike Initialise, this uses a target at z -60 and a distance of 85 and leaves
		// camDistMax alone; with camDistMax at 200, zoomFactor = 1 - 85/200 = 0.575.
		camPosZ = -60.0f;
		camDist = 85.0f;
		oldMouseX = Input.mousePosition.x;
		oldMouseY = Input.mousePosition.y;
		GridFlags.zoomFactor = 1.0f - (camDist / camDistMax);
		RecalculateCamera();
	}
	
	//-------------------------------------------------------------------
	public static void RecalculateCamera()
	{
		float camPosRotX = 0.0f;
		float camPosY = 0.0f;
		float camPosRotZ = 0.0f;
		// Pitch splits camDist into height and horizontal radius, and yaw turns that radius about
		// the vertical axis; e.g. pitch 0, yaw 0 and distance 10 place the camera 10 units toward
		// -z from the target, and a negative pitch raises it.
		camPosY = -camDist * Mathf.Sin(camRotX);
		camPosRotZ = -camDist * Mathf.Cos(camRotX);
		camPosRotX = camPosRotZ * Mathf.Sin(camRotY);
		camPosRotZ = camPosRotZ * Mathf.Cos(camRotY);
		
		// The target is at y -3, while the orbit height is measured from y 0.
		Vector3 lookAtVec = new Vector3(camPosX,-3.0f,camPosZ);
		
		Camera.main.transform.position = new Vector3(camPosRotX + camPosX, camPosY, camPosRotZ + camPosZ);
		Camera.main.transform.LookAt(lookAtVec);
	}
	
	
	public static void LoadPlaybackCamera()
	{
		float gridX = 0;
		float gridY = 0;
		
		float camSize = 30;
		
		// The playback view is fixed at the origin with size 30; no stored prefs are read.
		Camera.main.orthographic = true;
		
		Camera.main.orthographicSize = camSize;
		Camera.main.transform.position = new Vector3(gridX, gridY, -10);
		Camera.main.transform.LookAt(new Vector3(gridX, gridY, 0));
	}
	
	public static void Load2DCamera(int gridID)
	{
		// Keys are a prefix plus the grid ID, e.g. grid 3 reads 2dx3, 2dy3 and 2dzoom3; the
		// defaults apply when nothing is stored.
		float gridX = PlayerPrefs.GetFloat("2dx" + gridID.ToString(), 0.0f);
		float gridY = PlayerPrefs.GetFloat("2dy" + gridID.ToString(), 0.0f);
		
		float camSize = PlayerPrefs.GetFloat("2dzoom" + gridID.ToString(), 30);
		
		Camera.main.orthographic = true;
		
		Camera.main.orthographicSize = camSize;
		// z -10 keeps the camera in front of the z 0 plane it looks at.
		Camera.main.transform.position = new Vector3(gridX, gridY, -10);
		Camera.main.transform.LookAt(new Vector3(gridX, gridY, 0));
	}
	
	public static void Load3DCamera(int gridID)
	{
		camPosX = PlayerPrefs.GetFloat("3dx" + gridID.ToString(), 0);
		camPosZ = PlayerPrefs.GetFloat("3dz" + gridID.ToString(), -6);
		
		camRotX = PlayerPrefs.GetFloat("3dxr" + gridID.ToString(), -0.87266463f);
		camRotY = PlayerPrefs.GetFloat("3dyr" + gridID.ToString(), 0);
		
		// camDistMax and GridFlags.zoomFactor are left unchanged here.
		camDist = PlayerPrefs.GetFloat("3dzoom" + gridID.ToString(), 200);
		
		Camera.main.orthographic = false;
		RecalculateCamera();
	}
	
	/// <summary>
	/// 2D saves the camera transform itself, while 3D saves the orbit statics, so each Load reads
	/// back what the same mode's Save wrote.
	/// </summary>
	public static void Save2DCamera(int gridID)
	{
		PlayerPrefs.SetFloat("2dx" + gridID.ToString(), Camera.main.transform.position.x);
		PlayerPrefs.SetFloat("2dy" + gridID.ToString(), Camera.main.transform.position.y);
		PlayerPrefs.SetFloat("2dzoom" + gridID.ToString(), Camera.main.orthographicSize);
	}
	
	public static void Save3DCamera(int gridID)
	{
		PlayerPrefs.SetFloat("3dx" + gridID.ToString(), camPosX);
		PlayerPrefs.SetFloat("3dz" + gridID.ToString(), camPosZ);
		PlayerPrefs.SetFloat("3dxr" + gridID.ToString(), camRotX);
		PlayerPrefs.SetFloat("3dyr" + gridID.ToString(), camRotY);
		
		PlayerPrefs.SetFloat("3dzoom" + gridID.ToString(), camDist);
	}
}
