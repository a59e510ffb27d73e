/*
 * Holds the label, type, position and rectangle of one menu entry, plus its on/off state when it
 * is a toggle. Initialise looks up the button type and default label in two static tables indexed
 * by the action's enum value. For toggles it adds ": off" and ": on" suffixes, then reads the
 * current state from GridFlags and measures the rectangle. ButtonPress and SetToggle then swap
 * mCurrentName between the two labels as the state changes.
 */
using UnityEngine;

public class MenuButton
{
    public enum EButtonType
    {
        MBT_Default,
        MBT_Toggle,
        MBT_Select,
        MBT_None
    };

    public enum EMenuActionType
    {
        MAT_Main,
        MAT_File, MAT_GridSelection, MAT_Options, MAT_View, MAT_Mode, MAT_Communication,
        MAT_About,

        MAT_New, MAT_Save, MAT_SaveXML, MAT_Load, MAT_LoadXML, MAT_Quit,

        MAT_SetGrid,

        MAT_DataLogging,
        MAT_AddDial, MAT_RemoveAllDials, MAT_ToggleOrpho, MAT_SetOptions,MAT_Summary,MAT_FaultSummary,
        MAT_PointLabels, MAT_Averaging,
        MAT_AutoSelect, MAT_Tuning, MAT_GridManip, MAT_OfflineMode,
        MAT_SelectCOMPort, MAT_GetECURAM, MAT_SetECURAM, MAT_SetEEPROM, MAT_COMs,

        /// <summary>
        /// MAT_NumActions (33) equals the length of both static tables; only actions before it have
        /// entries.
        /// </summary>
        MAT_NumActions, MAT_None
    };

    /// <summary>
    /// Indexed by (int)EMenuActionType, so entries must stay in the enum's order. Adding an action
    /// means inserting its label at the same position here and its type in pButtonTypes.
    /// </summary>
    protected static string[] pActionNames = {
            "Main",
            "File", "Map Selection", "Options", "View", "Mode", "Communications", "About",
            "New", "Save", "Save AugML", "Load", "Load AugML", "Quit", 
            "Grids",
            "Data Logging",
            //View
            "Add Dial", "Remove All Dials","Orphographic", "ECU Settings", "ECU Summary","Fault Summary",
            
            "Label All Points", "Average Readings",

            "Auto Select", "Tuning", "Grid Manipulation", "Offline",
            "Select COM Port", "Get ECU RAM", "Set ECU RAM", "Set EEP ROM", "COMs"
        };

    /// <summary>
    /// The toggle entries run from MAT_PointLabels through MAT_OfflineMode, MAT_SetGrid and
    /// MAT_COMs are Select, and the rest are Default.
    /// </summary>
    protected static EButtonType[] pButtonTypes = {
            EButtonType.MBT_Default,
            EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default,EButtonType.MBT_Default, 
            EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default,
            //Grids
            EButtonType.MBT_Select,
            //Logging
            EButtonType.MBT_Default,
            //View
            EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default,EButtonType.MBT_Default, EButtonType.MBT_Default,
            EButtonType.MBT_Toggle, EButtonType.MBT_Toggle,
            EButtonType.MBT_Toggle, EButtonType.MBT_Toggle, EButtonType.MBT_Toggle, EButtonType.MBT_Toggle,
            EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default, EButtonType.MBT_Default,EButtonType.MBT_Select
        };

    public GUIStyle mBtnStyle;

    public Rect mBtnRect;

    protected string mBtnName;
    public int mX;
    public int mY;


    public MenuButton.EMenuActionType mAction;
    public MenuButton.EButtonType mType;

    /// <summary>
    /// Label shown when on; mBtnName then holds the off label.
    /// </summary>
    protected string mBtnToggleName;
	public bool toggled;

    public string mCurrentName;

    public void Initialise(MenuButton.EMenuActionType action, int x, int y, string nameOverwrite)
    {
        mX = x;
        mY = y;

        mAction = action;
        toggled = false;

        mType = pButtonTypes[(int)action];

        // An empty string means no override. Menu passes empty names for fixed menus and grid or
        // port names for generated ones.
        if(nameOverwrite != string.Empty)
        {
            mBtnName = nameOverwrite;
        }
        else
        {
            mBtnName = pActionNames[(int)mAction];
        }

        if(mType == EButtonType.MBT_Toggle)
        {
            // Example: "Tuning" becomes "Tuning: off", with "Tuning: on" kept for the on state.
            mBtnToggleName = mBtnName + ": on";
            mBtnName += ": off";
        }

        mCurrentName = mBtnName;

		GetButtonState();

        //dimensions
        mBtnStyle = new GUIStyle();
        Vector2 textSize = mBtnStyle.CalcSize(new GUIContent(mBtnName));

        // Width is measured on the off label plus 20 px padding; height is fixed at 24.
        mBtnRect = new Rect(mX, mY, textSize.x + 20, 24);
    }


	/// <summary>
	/// Copies the matching GridFlags value into toggled for the actions listed. Any other action,
	/// and MAT_Averaging, keeps toggled as it is, which is false right after Initialise. SetToggle
	/// then sets the label to match.
	/// </summary>
	public void GetButtonState() {
		switch(mAction){
			case MenuButton.EMenuActionType.MAT_Averaging:
				break;
			case MenuButton.EMenuActionType.MAT_PointLabels:
				toggled = GridFlags.labelAllPoints;
				break;
			case MenuButton.EMenuActionType.MAT_AutoSelect:
				toggled = GridFlags.autoSelectMode;
				break;
			case MenuButton.EMenuActionType.MAT_Tuning:
				toggled = GridFlags.mTuningMode;
				break;
			case MenuButton.EMenuActionType.MAT_OfflineMode:
				toggled =  GridFlags.offlineMode;
				break;
			case MenuButton.EMenuActionType.MAT_GridManip:
				toggled = GridFlags.gridManipMode;
				break;

		}

		SetToggle(toggled);
	}
    public void ButtonPress()
    {
        if (mType == EButtonType.MBT_Toggle)
        {
            if (toggled)
            {
                toggled = false;
                mCurrentName = mBtnName;
            }
            else
            {
                toggled = true;
                mCurrentName = mBtnToggleName;
            }
        }
    }

    /// <summary>
    /// Non-toggle buttons store the flag but keep their label.
    /// </summary>
    public void SetToggle(bool isToggled)
    {
        if (mType == EButtonType.MBT_Toggle)
        {
            if (isToggled)
            {
                mCurrentName = mBtnToggleName;
            }
            else
            {
                mCurrentName = mBtnName;
            }
        }
        toggled = isToggled;
    }
}
