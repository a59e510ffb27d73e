/*
 * Routes mouse clicks and digit keys to the application's menus and screens. Awake hides every
 * screen and sets up a permanent tab bar plus a stack of popup menus, all of them Menu components
 * on the one GameObject named Menu. SweepMenus offers each left click to the popups and then to
 * the tab bar. PerformAction takes a Menu and a button ID, trims the popup stack, and runs that
 * button's action: it opens a submenu, shows a screen, flips a GridFlags setting or talks to the
 * serial interface. A click that no menu takes closes every popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour
{
	public static MenuManager instance = null;
	/// <summary>
	/// Only raised here, by the EEPROM save button; nothing in this class reads or clears it.
	/// </summary>
	public bool saveEEPROMRequest = false;

	public Summary summaryScreen;
	public FaultSummary faultSummaryScreen;
	public About aboutScreen;
	public FileBrowser fileBrowserScreen;
	public OptionsMenu optionsMenu;
	public CameraPort orthoScreen;
	public PlaybackManager playbackManager;
	public List<string> files;

	/// <summary>
	/// The permanent top-level tab bar; it is never pushed on openMenus, so closing popups leaves
	/// it in place.
	/// </summary>
	Menu gridTabs;

	/// <summary>
	/// Popup menus in the order they were opened, oldest first; CloseMenuTo trims from the end.
	/// </summary>
	List<Menu> openMenus;

	public void Awake()
	{
		instance = this;
		openMenus = null;

		// The tab bar is the Menu component already on the GameObject named Menu; later popups are
		// added to that same object.
		gridTabs = GameObject.Find("Menu").GetComponent<Menu>();
		gridTabs.Initialise(0, 0, Menu.EMenuType.MT_Main);
		SetScreen(summaryScreen, false);
		SetScreen(faultSummaryScreen, false);
		SetScreen(aboutScreen, false);
		SetScreen(fileBrowserScreen, false);
		SetScreen(optionsMenu, false);
		SetScreen(orthoScreen, false);
		SetScreen(playbackManager, false);
		orthoScreen.Initialise();

		openMenus = new List<Menu>();
	}

	public void UpdateMenus( float deltaTime )
	{

		if (Input.anyKeyDown)
		{
			// Digits 1 to 9 pick grids 0 to 8, and digit 0 picks grid 9 because kp becomes 10
			// before the minus one; the first digit found this frame wins.
			for (int kp = 0; kp < 10; ++kp)
			{
				if (Input.GetKeyDown(kp.ToString()))
				{
					if (kp == 0)
					{
						kp = 10;
					}

					GridManager.SetGrid(kp - 1);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Returns true only when a left click hit no button and so closed all popups; it returns false
	/// with no click or when a menu committed the click.
	/// </summary>
	public bool SweepMenus()
	{
		bool committed = false;
		bool leftClick = Input.GetMouseButtonDown(0);

		if (leftClick == false)
			return false;

		// Popups are tried oldest first and the first that commits ends the search, so the tab bar
		// sees the click only if no popup took it.
		for (int m = 0; m < openMenus.Count; ++m)
		{
			committed = openMenus[m].SweepButtons();

			if (committed == true)
				break;
		}

		if (committed == false)
		{
			committed = gridTabs.SweepButtons();
		}

		if (leftClick == true && committed == false)
		{
			CloseAllMenus();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Destroys only the Menu components, not the shared GameObject that also carries the tab bar.
	/// </summary>
	public void CloseAllMenus()
	{
		for (int m = 0; m < openMenus.Count; ++m)
		{
			Object.Destroy(openMenus[m]);
		}

		openMenus.Clear();
	}

	/// <summary>
	/// Walks back from the newest popup, destroying each until it reaches menu, which stays open
	/// with everything older; if menu is not in the list, every popup is closed.
	/// </summary>
	public void CloseMenuTo(Menu menu)
	{
		for (int m = openMenus.Count - 1; m >= 0; --m)
		{
			if (openMenus[m] == menu)
				return;

			Object.Destroy(openMenus[m]);
			openMenus.RemoveAt(m);
		}
	}

	/// <summary>
	/// Each popup is a new Menu component on the shared Menu object at the given position, and it
	/// becomes the newest entry on the stack.
	/// </summary>
	void AddNewMenu(int x, int y, Menu.EMenuType eType)
	{
		Menu newMenu = GameObject.Find("Menu").AddComponent<Menu>();
		newMenu.Initialise(x, y, eType);

		openMenus.Add(newMenu);
	}

	public void PerformAction(Menu menu, int buttonID)
	{
		int menuX = 0;
		int menuY = 0;

		// A click on the tab bar replaces the whole popup chain, while a click inside a popup
		// closes only the popups opened after it.
		if (menu == gridTabs)
		{
			CloseAllMenus();
		}
		else
		{
			CloseMenuTo(menu);
		}

		// The pressed button's position is where any submenu opened below will appear.
		menu.GetButtonXY(buttonID, ref menuX, ref menuY);
		MenuButton.EMenuActionType action = menu.GetButtonAction(buttonID);
		switch (action)
		{
			case MenuButton.EMenuActionType.MAT_FaultSummary:
				CloseAllMenus();
				SetScreen(faultSummaryScreen, true);
				break;

			case MenuButton.EMenuActionType.MAT_File:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_File);
				break;

			case MenuButton.EMenuActionType.MAT_View:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_View);
				break;

			case MenuButton.EMenuActionType.MAT_Options:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_Options);
				break;

			case MenuButton.EMenuActionType.MAT_About:
				CloseAllMenus();
				SetScreen(aboutScreen, true);
				break;

			case MenuButton.EMenuActionType.MAT_Summary:
				CloseAllMenus();
				SetScreen(summaryScreen, true);
				break;

			case MenuButton.EMenuActionType.MAT_GridSelection:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_GridSelection);
				break;

			case MenuButton.EMenuActionType.MAT_DataLogging:
				// Ignored while playback is already on. The ortho state is read before the
				// playback screen is shown, because PlaybackManager hides the ortho screen when it
				// is enabled.
				if (GridFlags.playbackMode == false)
				{
					playbackManager.orthoWasOpen = orthoScreen.gameObject.activeSelf;
					GridFlags.playbackMode = true;

					CloseAllMenus();
					GridManager.SetGrid(-1);
					UIManager.LoadPlaybackCamera();
					SetScreen(playbackManager, true);
				}
				break;

			case MenuButton.EMenuActionType.MAT_Mode:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_Mode);
				break;

			case MenuButton.EMenuActionType.MAT_Communication:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_Communication);
				break;

			// The file browser actions leave the popups open; the two flags set direction and
			// format, e.g. MAT_LoadXML sets loading and XML both true.
			case MenuButton.EMenuActionType.MAT_Save:
				SetScreen(fileBrowserScreen, true);
				fileBrowserScreen.SetIsLoading(false);
				fileBrowserScreen.SetIsXML(false);
				break;

			case MenuButton.EMenuActionType.MAT_Load:
				SetScreen(fileBrowserScreen, true);
				fileBrowserScreen.SetIsLoading(true);
				fileBrowserScreen.SetIsXML(false);
				break;

			case MenuButton.EMenuActionType.MAT_SaveXML:
				SetScreen(fileBrowserScreen, true);
				fileBrowserScreen.SetIsLoading(false);
				fileBrowserScreen.SetIsXML(true);
				break;

			case MenuButton.EMenuActionType.MAT_LoadXML:
				SetScreen(fileBrowserScreen, true);
				fileBrowserScreen.SetIsLoading(true);
				fileBrowserScreen.SetIsXML(true);
				break;

			case MenuButton.EMenuActionType.MAT_Quit:
				DialManager.SavePrefs();
				Application.Quit();
				break;

			case MenuButton.EMenuActionType.MAT_AddDial:
				CloseAllMenus();
				DialManager.CreateDial((int)Input.mousePosition.x - 140, (int)Input.mousePosition.y - 56, true, -1);
				break;

			case MenuButton.EMenuActionType.MAT_RemoveAllDials:
				CloseAllMenus();
				DialManager.RemoveAllDials();
				break;

			case MenuButton.EMenuActionType.MAT_ToggleOrpho:
				CloseAllMenus();
				SetScreen(orthoScreen, true);
				break;

			case MenuButton.EMenuActionType.MAT_SetOptions:
				CloseAllMenus();
				SetScreen(optionsMenu, true);
				break;

			case MenuButton.EMenuActionType.MAT_PointLabels:
				GridFlags.labelAllPoints = !GridFlags.labelAllPoints;
				break;

            case MenuButton.EMenuActionType.MAT_AutoSelect:
                GridFlags.autoSelectMode = !GridFlags.autoSelectMode;
                break;

            case MenuButton.EMenuActionType.MAT_Tuning:
                GridFlags.mTuningMode = !GridFlags.mTuningMode;
                break;

            case MenuButton.EMenuActionType.MAT_GridManip:
				// When manipulation mode has just been turned off, the grid is flagged as changed.
				GridManager.SetGridManipMode(!GridFlags.gridManipMode);
				if (GridFlags.gridManipMode == false)
				{
					GridFlags.gridDataChanged = true;
				}
				break;

            case MenuButton.EMenuActionType.MAT_SetGrid:
				CloseAllMenus();
				// Here the button ID itself is the grid index.
				GridManager.SetGrid(buttonID);
				break;

			case MenuButton.EMenuActionType.MAT_SelectCOMPort:
				AddNewMenu(menuX, menuY, Menu.EMenuType.MT_COMPort);

				break;

			case MenuButton.EMenuActionType.MAT_SetEEPROM:
				CloseAllMenus();
				Debug.Log("Save EEPROM request button");
				saveEEPROMRequest = true;
				break;

			case MenuButton.EMenuActionType.MAT_SetECURAM:
				CloseAllMenus();
				
				Debug.Log("Update EEPROM");
				// Both ECU RAM actions do nothing until a serial interface has been opened through
				// the COM port menu.
				if (VelrotroConfigDataHandler.serialHandler != null)
				{
					VelrotroConfigDataHandler.serialHandler.UpdateConfigData(VelrotroConfigDataHandler.activeConfigData);
				}
				break;

			case MenuButton.EMenuActionType.MAT_GetECURAM:
				CloseAllMenus();
				if (VelrotroConfigDataHandler.serialHandler != null)
				{
					VelrotroConfigDataHandler.serialHandler.GetConfigData();
				}
				break;

			case MenuButton.EMenuActionType.MAT_COMs:
				CloseAllMenus();
				// The button ID indexes the current list of port names; the chosen port is opened
				// at 19200 baud and its name saved under COMPORT.
				string[] ports = System.IO.Ports.SerialPort.GetPortNames();
				VelrotroConfigDataHandler.serialHandler = new VelroTroECUInterface_001(ports[buttonID], 19200);
				PlayerPrefs.SetString("COMPORT", ports[buttonID]);

				break;
		}
	}

	void ToggleScreen(Component screen)
	{
		if (screen != null)
		{
			screen.gameObject.SetActive(!screen.gameObject.activeSelf);
		}
	}

	/// <summary>
	/// Null screens are skipped, so a screen field left unassigned is neither shown nor hidden.
	/// </summary>
	void SetScreen(Component screen, bool val)
	{
		if (screen != null)
		{
			screen.gameObject.SetActive(val);
		}
	}
}
