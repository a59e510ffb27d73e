/*
 * Builds and draws one menu panel, either a horizontal tab bar or a vertical dropdown, from a list
 * of MenuButton actions. Initialise stores the position and picks the action list for the
 * requested menu type, building some lists at run time from the grid list or the serial ports. It
 * then calls InitialiseActions, which creates the buttons and sizes mMenuRect around them. OnGUI
 * only draws; clicks are resolved by SweepButtons, which hit-tests the mouse against each button
 * rectangle and passes the index of the hit to MenuManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO.Ports;

public class Menu : MonoBehaviour {
		
	public enum EMenuType {
		MT_Main,
		MT_File,
		MT_GridSelection,
		MT_Options,
		MT_View,
		MT_Mode,
		MT_Communication,
		MT_Dial,
		MT_COMPort,
		MT_Save,
		MT_Load,
		MT_None
	};

	public enum EMenuStyle{
		MS_Tab,
		MS_Dropdown
	};
		
	public GUIStyle mMenuStyle;
	public Rect mMenuRect;

	protected EMenuType mType;


	protected int mX;
	protected int mY;

	protected int mMaxTextSize;

	protected MenuButton[] buttons;
	
	public bool bButtonPress;
	public bool bMouseOver;

    /// <summary>
    /// Main-menu tabs open their submenu 27 px below the tab; dropdown rows open theirs to the
    /// right. Example: mX 10, mMaxTextSize 80 and bID 2 give bX 115 and bY mY + 54, matching the 27
    /// px row pitch of MS_Dropdown.
    /// </summary>
    public virtual void GetButtonXY(int bID, ref int bX, ref int bY)
    {
        if(mType == EMenuType.MT_Main){
            bX = buttons[bID].mX;
            bY = buttons[bID].mY + 27;
        }
        else {
            bX = mX + mMaxTextSize + 25;
            bY = mY + bID * 27;
            
        }
    }

    public MenuButton.EMenuActionType GetButtonAction(int bID)
    {
        return buttons[bID].mAction;
    }
	
	/// <summary>
	/// Button positions come from mX and mY, which Initialise sets before calling this.
	/// </summary>
	public void InitialiseActions(int x, int y, List<MenuButton.EMenuActionType> actions, EMenuStyle style, string[] names = null){

        // Empty names make MenuButton fall back to its default label for each action.
        if(names == null)
        {
            mMenuStyle = new GUIStyle();

            int numItems = actions.Count;
            names = new string[numItems];
            for (int i = 0; i < numItems; i++)
            {
                names[i] = string.Empty;
            }
        }

        buttons = new MenuButton[actions.Count];
        mMaxTextSize = 0;

        switch (style)
        {
		// Here mMaxTextSize is a running x offset. Starting at 3, each tab adds its text width
		// plus 23, which is the 20 px button padding and a 3 px gap. Labels 30 and 40 wide put the
		// tabs at mX+3 and mX+56 and make the bar 119 wide.
		case EMenuStyle.MS_Tab:
            mMaxTextSize = 3;

            mMenuStyle = new GUIStyle();
            for(int CButton = 0; CButton < actions.Count; ++CButton)
            {
				buttons[CButton] = new MenuButton();
                
				buttons[CButton].Initialise(actions[CButton],mX + mMaxTextSize,mY + 3,names[CButton]);
				Vector2 sizeV2 = mMenuStyle.CalcSize(new GUIContent(buttons[CButton].mCurrentName));
				mMaxTextSize += (int)sizeV2.x + 23;
			}
			mMenuRect = new Rect(mX,mY,mMaxTextSize,30);

			break;
		case EMenuStyle.MS_Dropdown:
			mMenuStyle = new GUIStyle();
            for (int CButton = 0; CButton < actions.Count; ++CButton)
            {
                buttons[CButton] = new MenuButton();

                // Rows are 27 px apart, a 24 px button plus gap. mMaxTextSize tracks the widest
                // label, and the box is 26 px wider than it; three rows give a box 84 high.
                buttons[CButton].Initialise(actions[CButton], mX + 3, mY + 3 + CButton * 27, names[CButton]);
                Vector2 sizeV2 = mMenuStyle.CalcSize(new GUIContent(buttons[CButton].mCurrentName));
                if (sizeV2.x > mMaxTextSize)
                {
                    mMaxTextSize = (int)sizeV2.x;
                }
            }
            mMenuRect = new Rect(mX, mY, mMaxTextSize + 26, actions.Count * 27 + 3);
			break;
		}
	}

	public void Initialise(int x, int y,EMenuType eType){
		
		bButtonPress = false;
		bMouseOver = false;
		mX = x;
		mY = y;

        List<MenuButton.EMenuActionType> actionList = new List<MenuButton.EMenuActionType>();

        string[] buttonNames = null;

        mType = eType;
		EMenuStyle style = EMenuStyle.MS_Dropdown;

		switch (eType) {
			case EMenuType.MT_Main:
				style = EMenuStyle.MS_Tab;
				actionList.Add(MenuButton.EMenuActionType.MAT_File);
				actionList.Add(MenuButton.EMenuActionType.MAT_GridSelection);
				actionList.Add(MenuButton.EMenuActionType.MAT_DataLogging);
				actionList.Add(MenuButton.EMenuActionType.MAT_Options);
				actionList.Add(MenuButton.EMenuActionType.MAT_View);
				actionList.Add(MenuButton.EMenuActionType.MAT_Mode);
				actionList.Add(MenuButton.EMenuActionType.MAT_Communication);
				actionList.Add(MenuButton.EMenuActionType.MAT_About);
				break;
			case EMenuType.MT_File:
				actionList.Add(MenuButton.EMenuActionType.MAT_Save);
				actionList.Add(MenuButton.EMenuActionType.MAT_Load);
				if(GridFlags.xmlEnabled){
					actionList.Add(MenuButton.EMenuActionType.MAT_SaveXML);
					actionList.Add(MenuButton.EMenuActionType.MAT_LoadXML);
				}
				  
				actionList.Add(MenuButton.EMenuActionType.MAT_Quit);
				break;
			case EMenuType.MT_View:
				actionList.Add(MenuButton.EMenuActionType.MAT_AddDial);
				actionList.Add(MenuButton.EMenuActionType.MAT_RemoveAllDials);
				actionList.Add(MenuButton.EMenuActionType.MAT_ToggleOrpho);
				actionList.Add(MenuButton.EMenuActionType.MAT_SetOptions);
                actionList.Add(MenuButton.EMenuActionType.MAT_Summary);
                actionList.Add(MenuButton.EMenuActionType.MAT_FaultSummary);
                break;
			case EMenuType.MT_Options:
				actionList.Add(MenuButton.EMenuActionType.MAT_PointLabels);
				break;
			case EMenuType.MT_Mode:
				actionList.Add(MenuButton.EMenuActionType.MAT_AutoSelect);
				actionList.Add(MenuButton.EMenuActionType.MAT_Tuning);
				actionList.Add(MenuButton.EMenuActionType.MAT_GridManip);
				break;
			case EMenuType.MT_GridSelection:
                // Adds one MAT_SetGrid button per grid, labelled with a 1-based number, a dot and
                // the grid name. Only the button index tells the grids apart.
                int numGrids = GridManager.mGridList.Count;
                buttonNames = new string[numGrids];
                for(int CGrid = 0; CGrid < numGrids; ++CGrid)
                {
					actionList.Add(MenuButton.EMenuActionType.MAT_SetGrid);
                    buttonNames[CGrid] = (CGrid + 1) + "." + GridManager.mGridList[CGrid].gridName;
                }
				break;
			case EMenuType.MT_Communication:
				actionList.Add(MenuButton.EMenuActionType.MAT_SelectCOMPort);
                actionList.Add(MenuButton.EMenuActionType.MAT_GetECURAM);
                actionList.Add(MenuButton.EMenuActionType.MAT_SetECURAM);
                actionList.Add(MenuButton.EMenuActionType.MAT_SetEEPROM);

                break;
			// No actions, so a dial menu has zero buttons and a box 3 px high.
			case EMenuType.MT_Dial:
                break;
			case EMenuType.MT_COMPort:
                // One MAT_COMs button per port name, so again the index identifies the chosen
                // port.
                buttonNames = SerialPort.GetPortNames();
                int numCOMs = buttonNames.Length;
                for (int CPort = 0; CPort < numCOMs; ++CPort)
                {
                    actionList.Add(MenuButton.EMenuActionType.MAT_COMs);
                }
                break;
		}

		InitialiseActions (x,y, actionList, style,buttonNames);
	}
	
	void Start () {
	}
	
	void Update () {
	}
	
	public bool SweepButtons()
    {
		bool shown = false;		

        // Input.mousePosition counts y from the bottom of the screen and GUI rects count it from
        // the top, so y is flipped before the hit test.
        Vector3 testPos = new Vector3(Input.mousePosition.x, Screen.height - Input.mousePosition.y, 0);

		for(int CButton = 0; CButton < buttons.Length; ++ CButton){

			shown = buttons[CButton].mBtnRect.Contains(testPos);
			if(shown){
				buttons[CButton].ButtonPress();
				// ButtonPress runs before PerformAction, so a toggle button's state and label have
				// already flipped when MenuManager handles the index.
				MenuManager.instance.PerformAction(this,CButton);
				break; //no overlapping buttons
			}
		}

		return shown;
	}
	
	void OnGUI(){
		
		GUI.depth = 10;
		
		bButtonPress = false;
		
		GUI.Box (mMenuRect, "");
		
		for(int CButton = 0; CButton < buttons.Length; ++CButton){

			if(buttons[CButton].mType == MenuButton.EButtonType.MBT_Toggle){
				GUI.Toggle(buttons[CButton].mBtnRect, buttons[CButton].toggled, buttons[CButton].mCurrentName);
			} 
			else
            {
                // The return values of GUI.Button and GUI.Toggle are ignored; presses are handled
                // through SweepButtons.
                GUI.Button(buttons[CButton].mBtnRect, buttons[CButton].mCurrentName);
			}	
		}
	}

}
