/*
 * Keeps the on-screen dials as children of the scene's "Dials" object and saves each dial's
 * stream, position and alarm settings in PlayerPrefs under keys suffixed with its index. It also
 * drives one alarm shared by all dials: while any dial is in alarm, a beep is restarted whenever
 * it stops and the background red pulses. Initialise must run before any other call, because it
 * creates the list and finds the parent and the audio source. LoadPrefs clears the current dials
 * first, so a load replaces the dials rather than adding to them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Dial Manager. Keeps track of all the dial objects
/// </summary>
public static class DialManager
{
	public static List<Dial> mlActiveDialList;
	public static List<Dial> mlDialList;
	private static Transform mpDialParent;
    private static bool colorDirection = false;
    private static Color initBGColour = Color.blue;

    private static AudioClip mAlarmAudio = null;
    private static AudioSource mAlarmSource = null;
	
	public static void Initialise()
	{
		mlDialList = new List<Dial>();
		mpDialParent = GameObject.Find("Dials").transform;
        // Remembered so CheckAlarms can put the original background back once no dial is in alarm.
        initBGColour = Camera.main.backgroundColor;

        AudioSource[] audioSources = GameObject.Find("Grid").GetComponents<AudioSource>();
        // Takes the first AudioSource on the "Grid" object, so that object needs at least one.
        mAlarmSource = audioSources[0];
        mAlarmAudio = Resources.Load("sfx_beep") as AudioClip;
        mAlarmSource.clip = mAlarmAudio;
        mAlarmSource.Stop();

		Debug.Log("Dial_initialise()");
	}
	
    public static void CheckAlarms()
    {
        bool playSound = false;
        foreach (Dial dial in mlDialList)
        {
            if (dial.isInAlarm) playSound = true;
        }

        if (playSound)
        {
            // The red channel moves one unit per second and turns around above 1.0 and below 0.4.
            // For example, r = 0.41 falling with a 0.033 s frame becomes 0.377, colorDirection
            // turns true, and the next frame raises it again.
            Color cBG = Camera.main.backgroundColor;
            if (colorDirection) 
            {
                cBG.r += Time.deltaTime;
            }
            else
            {
                cBG.r -= Time.deltaTime;
            }

            if (cBG.r > 1.0)
            {
                colorDirection = false;
            }
            if (cBG.r < 0.4)
            {
                colorDirection = true;
            }

            Camera.main.backgroundColor = cBG;

            // Starting playback only when stopped keeps the beep repeating without cutting it off
            // every frame.
            if (!mAlarmSource.isPlaying) mAlarmSource.Play();
        }
        else
        {
            Camera.main.backgroundColor = initBGColour;
            if (mAlarmSource.isPlaying) mAlarmSource.Stop();
        }
    }

	public static Dial CreateDial(int x, int y, bool isDragging, int streamID)
	{
		GameObject dialObject = new GameObject("Dial");
		dialObject.transform.parent = mpDialParent;			
		Dial dial = dialObject.AddComponent<Dial>();
		dial.Init(x, y, isDragging, streamID);		
		mlDialList.Add(dial);
		Debug.Log("Dial_CreateDial()");
		return dial;
	}
	
	public static void LoadPrefs()
    {
        RemoveAllDials();
        int numberOfDials = 0;
        int id = -1;
        int x = 0;
        int y = 0;
        float alarmMin = 0f;
        float alarmMax = 0f;
        bool alarmOn = false;

        // A missing key reads as 0, so when nothing has been saved the loop does not run and no
        // dials are created.
        numberOfDials = PlayerPrefs.GetInt("dialNum");
        for(int i = 0; i < numberOfDials; i++)
        {
            id = PlayerPrefs.GetInt("dial" + i);
            x = PlayerPrefs.GetInt("x" + i);
            y = PlayerPrefs.GetInt("y" + i);

            alarmMin = PlayerPrefs.GetFloat("min" + i);
            alarmMax = PlayerPrefs.GetFloat("max" + i);
            alarmOn = (PlayerPrefs.GetInt("on" + i) == 1);

            Dial newDial = CreateDial(x, y, false, id);
            newDial.SetAlarmMin(alarmMin);
            newDial.SetAlarmMax(alarmMax);
            newDial.SetAlarmEnabled(alarmOn);
            Debug.Log("Loading dial: " + i);
        }
    }

	public static void SavePrefs()
	{
        // Deletes every key written by the previous save first, so no entries beyond the new count
        // remain when fewer dials are saved now.
        int numberOfDials = PlayerPrefs.GetInt("dialNum");
        for (int i = 0; i < numberOfDials; i++)
        {
            PlayerPrefs.DeleteKey("dial" + i);
            PlayerPrefs.DeleteKey("x" + i);
            PlayerPrefs.DeleteKey("y" + i);
            PlayerPrefs.DeleteKey("min" + i);
            PlayerPrefs.DeleteKey("max" + i);
            PlayerPrefs.DeleteKey("on" + i);
        }

        PlayerPrefs.SetInt("dialNum", mlDialList.Count);
        for (int i = 0; i < mlDialList.Count; i++)
        {
            PlayerPrefs.SetInt("dial" + i, mlDialList[i].GetID());
            PlayerPrefs.SetInt("x" + i, mlDialList[i].GetX());
            PlayerPrefs.SetInt("y" + i, mlDialList[i].GetY());

            PlayerPrefs.SetFloat("min" + i, mlDialList[i].GetAlarmMin());
            PlayerPrefs.SetFloat("max" + i, mlDialList[i].GetAlarmMax());
            PlayerPrefs.SetInt("on" + i, mlDialList[i].GetAlarmEnabled()?1:0);
        }

		Debug.Log("Dial_SavePrefs()");
	}
	
	public static void RemoveDial(Dial dial)
	{
		// Unity destroys the object at the end of the frame, but the list entry is removed at
		// once.
		Object.Destroy(dial.gameObject);
		mlDialList.Remove(dial);
	}

	public static void RemoveAllDials()
	{
		for(int i = 0; i < mlDialList.Count; i++)
			{
			Object.Destroy(mlDialList[i].gameObject);
		}
		mlDialList.Clear();
		Debug.Log("Dial_RemoveAllDials()");
	}

	public static void HideAll()
	{
        RemoveAllDials();
		Debug.Log("Dial_HideAll()");
	}
}
