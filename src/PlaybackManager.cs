/*
 * Plots up to three live data streams as scrolling line graphs, one LineRenderer and one colour
 * per channel. Awake builds the renderers and GUI styles. Start sizes the plot from the main
 * camera and restores the saved channel choices through LoadPrefs, which binds streams with
 * CreatePlayback. Each frame Update reads arrow and letter keys to change the time window and plot
 * size, then redraws every bound channel from its newest samples, while OnGUI draws channel
 * buttons, a stream picker and value and range labels. SavePrefs stores the bound stream names,
 * and ReleasePlaybackData hides the lines without unbinding them.
 */
using UnityEngine;

public class PlaybackManager : MonoBehaviour
{
	private LineRenderer[] mpLineRenderers;
	private VelroTroLiveDataStream_001[] mpDataStreams;

	private float xStep = 0;
	/// <summary>
	/// Seconds the current arrow key has been held, shared by both arrows; Update uses it to tell a
	/// tap from a hold.
	/// </summary>
	private float mfTapTimer = 0;

	/// <summary>
	/// Screen-space points of the plot from SetScreenWorld, used by OnGUI to place the value and
	/// range labels.
	/// </summary>
	private Vector3 mScreenMin;
	private Vector3 mScreenMax;

	private float maxHeight = 40;
	private float maxWidth = 100;

	/// <summary>
	/// Span of sample time shown, counted back from the newest sample; the up arrow never takes it
	/// below 1.
	/// </summary>
	private float mfTimeWidth = 6;
	private Vector2 scrollViewVector = Vector2.zero;
	private int dropDownGridInt = -1;     // The actively selected grid within the dropDown
	private int lastSelection = -1;     // The previous selection within the dropDown
	/// <summary>
	/// Placeholder picker entries; LoadPrefs replaces them with None followed by every stream name.
	/// </summary>
	protected static string[] dropDownStrings = { "none", "a", "b", "c", "d" };
	/// <summary>
	/// Set by MenuManager before this screen is shown, since OnEnable hides the ortho screen.
	/// </summary>
	public bool orthoWasOpen;

	private void Awake()
	{
		// The channel count comes from this array's length, and every per-channel array below is
		// sized from it.
		mpDataStreams = new VelroTroLiveDataStream_001[3];
		mpLineRenderers = new LineRenderer[mpDataStreams.Length];
		mpRangeStyles = new GUIStyle[mpDataStreams.Length];
		mpValueStyles = new GUIStyle[mpDataStreams.Length];
		mpSwatchStyles = new GUIStyle[mpDataStreams.Length];
		
		for (int i = 0; i < mpLineRenderers.Length; ++i)
		{
			GameObject lineObject = new GameObject( string.Format("LineRenderer_{0}", i) );
			LineRenderer lineRenderer = lineObject.AddComponent<LineRenderer>();
			lineRenderer.startWidth = 0.2f;
			lineRenderer.endWidth = 0.2f;
			
			mpLineRenderers[i] = lineRenderer;
			try
			{
				lineRenderer.material = new Material(Shader.Find("Particles/Additive"));
			}
			catch 
			{
				GridFlags.message = true;
				GridFlags.messageText = "Failed to find shader";
				// If the shader is missing, the renderer stays without a material and Awake goes on,
				// so the later renderers and all styles are still set.
				continue;
			}
		}

		// Each channel gets its colour on a right-aligned range style, a left-aligned value style
		// and a one-pixel texture used as a solid swatch.
		for (int i = 0; i < mpRangeStyles.Length; ++i)
		{
			mpRangeStyles[i] = new GUIStyle();
			mpRangeStyles[i].normal.textColor = pChannelColours[i];
			mpRangeStyles[i].fontSize = 20;
			mpRangeStyles[i].alignment = TextAnchor.MiddleRight;

			mpValueStyles[i] = new GUIStyle();
			mpValueStyles[i].normal.textColor = pChannelColours[i];
			mpValueStyles[i].fontSize = 20;
			mpValueStyles[i].alignment = TextAnchor.MiddleLeft;

			Texture2D background = new Texture2D(1, 1);
			background.SetPixel(0, 0, pChannelColours[i]);
			background.Apply();
			
			mpSwatchStyles[i] = new GUIStyle();
			mpSwatchStyles[i].normal.background = background;
			mpSwatchStyles[i].alignment = TextAnchor.MiddleLeft;
		}
	}

	private void Start()
	{
		Vector3 screenMin = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
		Vector3 screenMax = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
		
		// The plot spans 85 percent of the visible world width and half its height, so it scales
		// with the camera and screen size.
		maxWidth = (screenMax.x - screenMin.x) * 0.85f;
		maxHeight = (screenMax.y - screenMin.y) * 0.5f;
					
		SetScreenWorld();
				
		LoadPrefs();
	}

	/// <summary>
	/// Awake has already filled the arrays by now; lines hidden by ReleasePlaybackData come back
	/// only for channels that still hold a stream.
	/// </summary>
	private void OnEnable()
	{
		if( MenuManager.instance != null )
			MenuManager.instance.orthoScreen.gameObject.SetActive(false);
		
		for (int i = 0; i < mpDataStreams.Length; ++i)
		{
			if (mpDataStreams[i] != null)
			{
				mpLineRenderers[i].gameObject.SetActive(true);
			}
		}
	}

	private void SetScreenWorld()
	{
		// mScreenMax takes the bottom-right corner of the plot and mScreenMin a left point at the
		// fixed world y of 20.
		mScreenMax = Camera.main.WorldToScreenPoint(new Vector3(maxWidth * 0.5f, -maxHeight * 0.5f , 0));
		mScreenMin = Camera.main.WorldToScreenPoint(new Vector3(-maxWidth * 0.5f, 20, 0));
	}

	private void Update()
	{
		// A release within 0.3 s counts as a tap and narrows the window by 5. Held longer, it
		// shrinks at 2 per second, and after 1.3 s at (held time minus 0.5) times 2 per second,
		// e.g. 3 per second at 2 s; the window stays at 1 or more.
		if (Input.GetKeyUp(KeyCode.UpArrow))
		{
			if (mfTapTimer < 0.3f)
			{
				mfTimeWidth -= 5;
			}
			if (mfTimeWidth < 1)
			{
				mfTimeWidth = 1;
			}
		}
		else if (Input.GetKeyDown(KeyCode.UpArrow))
		{
			mfTapTimer = 0;
		}
		else if (Input.GetKey(KeyCode.UpArrow))
		{
			mfTapTimer += Time.deltaTime;

			if (mfTapTimer > 1.3f)
			{
				mfTimeWidth -= (mfTapTimer - 0.5f) * 2 * Time.deltaTime;
			}
			else if (mfTapTimer > 0.3f)
			{
				mfTimeWidth -= 2 * Time.deltaTime;
			}
			if (mfTimeWidth < 1)
			{
				mfTimeWidth = 1;
			}
		}

		// The down arrow mirrors the up arrow but widens the window, with no upper limit.
		if (Input.GetKeyUp(KeyCode.DownArrow))
		{
			if (mfTapTimer < 0.3f)
			{
				mfTimeWidth += 5;
			}
		}
		else if (Input.GetKeyDown(KeyCode.DownArrow))
		{
			mfTapTimer = 0;
		}
		else if (Input.GetKey(KeyCode.DownArrow))
		{
			mfTapTimer += Time.deltaTime;

			if (mfTapTimer > 1.3f)
			{
				mfTimeWidth += (mfTapTimer - 0.5f) * 2 * Time.deltaTime;
			}
			else if (mfTapTimer > 0.3f)
			{
				mfTimeWidth += 2 * Time.deltaTime;
			}
		}
		
		// X and Z widen and narrow the plot, Q and A raise and lower its height, by 5 world units
		// each with a floor of 1; the screen points are recomputed after each change.
		if (Input.GetKeyDown(KeyCode.X))
		{
			maxWidth += 5;
			SetScreenWorld();
		}
		if (Input.GetKeyDown(KeyCode.Z))
		{
			maxWidth -= 5;
			if (maxWidth < 1)
			{
				maxWidth = 1;
			}
			SetScreenWorld();
		}

		if (Input.GetKeyDown(KeyCode.Q))
		{
			maxHeight += 5;
			SetScreenWorld();
		}
		if (Input.GetKeyDown(KeyCode.A))
		{
			maxHeight -= 5;
			if (maxHeight < 1)
			{
				maxHeight = 1;
			}
			SetScreenWorld();
		}

		for (int i = 0; i < mpDataStreams.Length; ++i)
		{
			if (mpDataStreams[i] == null)
				continue;
				
			LineRenderer lineRenderer = mpLineRenderers[i];
			VelroTroLiveDataStream_001 streamData = mpDataStreams[i];
			int dataLen = streamData.streamItems.Count;
			
			// A channel needs two samples to draw; with fewer, its line keeps its last positions.
			if (streamData.streamItems.Count <= 1)
				continue;

			// The scale fits the whole history to the plot width until that history is longer than
			// mfTimeWidth, and then fits only mfTimeWidth.
			float totalTime = streamData.streamItems[dataLen - 1].timeFromStartMs - streamData.streamItems[0].timeFromStartMs;
			if (totalTime > mfTimeWidth)
			{
				totalTime = mfTimeWidth;
			}
			
			float widthPerSec = maxWidth / totalTime;
			int showSamples = 0;
			int startOffset = dataLen - 1;
			float pxWidth = 0;
			
			// Walks back from the newest sample until the span exceeds the plot width, or down to
			// sample 0 when the whole history fits.
			for (; startOffset >= 0; --startOffset)
			{
				// With samples at times 0, 2, ..., 12, mfTimeWidth 6 and maxWidth 100, widthPerSec
				// is about 16.7. Walking back from time 12 gives 0, 33, 67, 100, then 133 at time
				// 4, which breaks with startOffset 2 and showSamples 5, so samples 2 to 6 are
				// drawn.
				pxWidth = (streamData.streamItems[dataLen - 1].timeFromStartMs - streamData.streamItems[startOffset].timeFromStartMs) * widthPerSec;
				showSamples++;
				if (pxWidth > maxWidth)
				{
					break;
				}
			}
			// A walk that ran past sample 0 leaves -1 here; the clamp makes the drawn range start
			// at sample 0 with every sample shown.
			startOffset = Mathf.Max(startOffset, 0);

			lineRenderer.positionCount = showSamples;
			for (int s = 0; s < showSamples; ++s)
			{
				// The oldest drawn sample sits at the left edge, and later ones are placed to its
				// right by their time since it.
				float xPos = -(maxWidth * 0.5f);

				if (s != 0)
				{
					xPos += (streamData.streamItems[startOffset + s].timeFromStartMs - streamData.streamItems[startOffset].timeFromStartMs) * widthPerSec;
				}

				// Values are scaled between the stream's min and max to the plot height and
				// shifted down by 20, so min maps to -20 and max to maxHeight - 20.
				float yPos = ((streamData.streamItems[startOffset + s].liveDataValue - streamData.min) / (streamData.max - streamData.min) * maxHeight) - 20;

				lineRenderer.SetPosition(s, new Vector3(xPos, yPos, 0));
			}
		}
	}

	private void OnGUI()
	{
		GUI.depth = 1000;

		for (int i = 0; i < mpDataStreams.Length; ++i)
		{
			if (mpDataStreams[i] == null)
			{
				// Each channel button opens or closes the picker for that channel and resets the
				// selection to -1, so whichever entry is then picked counts as a change.
				if (GUI.Button(new Rect(100, 80 + (i * 40), 200, 20), "-"))
				{
					bShowing = !bShowing;
					nPlayback = i;
					dropDownGridInt = -1;
				}

				GUI.Box(new Rect(102, 80+(i*40)+2, 16, 16), string.Empty, mpSwatchStyles[i]);
			}
			else
			{
				// Labels appear only once the stream has a latest item: the current value to the
				// right of the plot, and min and max to its left, each set offset 25 pixels per
				// channel.
				if (VelroTroLiveDataManager_001.GetLatestDataItemFromStream(mpDataStreams[i]) != null)
				{
					GUI.Label(new Rect(mScreenMax.x + 10, (i * 25) + ((mScreenMax.y + mScreenMin.y) * 0.5f), 100, 20), VelroTroLiveDataManager_001.GetLatestDataItemFromStream(mpDataStreams[i]).liveDataValue.ToString() + " " + mpDataStreams[i].streamUnitString, mpValueStyles[i]);
					
					GUI.Label(new Rect(mScreenMin.x - 110, (i * 25) + mScreenMin.y - ((mpDataStreams.Length - 1) * 25), 100, 20), mpDataStreams[i].min.ToString() + " " + mpDataStreams[i].streamUnitString, mpRangeStyles[i]);
					GUI.Label(new Rect(mScreenMin.x - 110, (i * 25) + mScreenMax.y, 100, 20), mpDataStreams[i].max.ToString() + " " + mpDataStreams[i].streamUnitString, mpRangeStyles[i]);
				}

				if (GUI.Button(new Rect(100, 80 + (i * 40), 200, 20), mpDataStreams[i].streamName))
				{
					bShowing = !bShowing;
					nPlayback = i;
					dropDownGridInt = -1;
				}

				GUI.Box(new Rect(102, 80+(i*40)+2, 16, 16), string.Empty, mpSwatchStyles[i]);
			}
		}

		if (bShowing)
		{
			// Content height is 30 pixels per entry plus 10, so the scroll bar is needed once the
			// stream list outgrows the 200-pixel view.
			scrollViewVector = GUI.BeginScrollView(new Rect(300, 100, 200, 200), scrollViewVector, new Rect(0, 0, 180, 30 * dropDownStrings.Length + 10), false, true);
			
			lastSelection = dropDownGridInt;
			// A change of selection is found by comparing against the value from the previous
			// frame, which a channel button resets to none. Entry 0 clears the channel; entry n
			// picks data stream n - 1.
			dropDownGridInt = GUI.SelectionGrid(new Rect(0, 0, 170, 30 * dropDownStrings.Length), dropDownGridInt, dropDownStrings, 1);
			if (dropDownGridInt != lastSelection)
			{
				if (dropDownGridInt == 0)
				{
					ReleasePlaybackChannelData(nPlayback);
					bShowing = false;
				}
				else
				{
					// The picker stays open when CreatePlayback refuses a stream that is already
					// bound to a channel.
					if (CreatePlayback(VelroTroLiveDataManager_001.dataStreams[dropDownGridInt - 1], nPlayback, pChannelColours[nPlayback]))
					{
						bShowing = false;
					}
				}
			}

			GUI.EndScrollView();
		}
	}
	/// <summary>
	/// Four colours for three channels; LoadPrefs cycles through them.
	/// </summary>
	protected static Color[] pChannelColours = { Color.red, Color.green, Color.cyan, Color.white };
	protected static GUIStyle[] mpRangeStyles;
	protected static GUIStyle[] mpValueStyles;
	protected static GUIStyle[] mpSwatchStyles;

	/// <summary>
	/// Channel whose button last opened the picker; the picker's choice is applied to it.
	/// </summary>
	private int nPlayback = 0;

	private bool bShowing = false;

	/// <summary>
	/// Returns false and changes nothing when the stream is already bound to any channel, pos
	/// included. Otherwise it binds the stream, shows the line in color, and returns true even with
	/// one or no samples.
	/// </summary>
	public bool CreatePlayback(VelroTroLiveDataStream_001 liveDataStream, int pos, Color color)
	{
		for (int i = 0; i < mpDataStreams.Length; ++i)
		{
			if (liveDataStream == mpDataStreams[i])
			{
				return false;
			}
		}
		LineRenderer lineRenderer = mpLineRenderers[pos];
		lineRenderer.gameObject.SetActive(true);
		lineRenderer.startColor = color;
		lineRenderer.endColor = color;
		mpDataStreams[pos] = liveDataStream;

		int dataLen = liveDataStream.streamItems.Count;

		// These initial points are replaced by Update on the next frame in which the channel has
		// two or more samples.
		if (liveDataStream.streamItems.Count <= 1)
			return true;

		float totalTime = liveDataStream.streamItems[dataLen - 1].timeFromStartMs - liveDataStream.streamItems[0].timeFromStartMs;
		// The time span is floored at 10 before the scale is taken.
		if (totalTime < 10)
		{
			totalTime = 10;
		}
		
		float widthPerSec = maxWidth / totalTime;
		int showSamples = 0;
		int startOffset = dataLen - 1;
		float pxWidth = 0;
		
		for (; startOffset > -1; --startOffset)
		{
			pxWidth = (liveDataStream.streamItems[dataLen - 1].timeFromStartMs - liveDataStream.streamItems[startOffset].timeFromStartMs) * widthPerSec;

			if (pxWidth < maxWidth)
			{
				break;
			}

			showSamples++;
		}

		lineRenderer.positionCount = showSamples;
		for (int s = 0; s < showSamples; ++s)
		{
			float xPos = maxWidth / 2;

			if (s != 0)
			{
				xPos += (liveDataStream.streamItems[startOffset + s].timeFromStartMs - liveDataStream.streamItems[startOffset].timeFromStartMs) * widthPerSec;
			}

			float yPos = ((liveDataStream.streamItems[s].liveDataValue - liveDataStream.min) / (liveDataStream.max - liveDataStream.min) * 20) - 10;

			lineRenderer.SetPosition(s, new Vector3(xPos, yPos, 0));
		}
		return true;
	}

	/// <summary>
	/// Unbinds one channel and hides its line; SavePrefs then stores no name for it.
	/// </summary>
	public void ReleasePlaybackChannelData(int i)
	{
		mpLineRenderers[i].gameObject.SetActive(false);
		mpDataStreams[i] = null;
	}

	public void ReleasePlaybackData()
	{
		// Prefs are saved while the streams are still bound; the bindings are kept, so OnEnable
		// can show the same lines again.
		SavePrefs();
		for (int i = 0; i < mpLineRenderers.Length; ++i)
		{
			mpLineRenderers[i].gameObject.SetActive(false);
		}
	}

	public void LoadPrefs()
	{
		// Entry n + 1 names dataStreams[n], the offset that OnGUI undoes when it subtracts 1 from
		// the picked entry.
		dropDownStrings = new string[VelroTroLiveDataManager_001.dataStreams.Count + 1];
		dropDownStrings[0] = "None";
		for (int o = 0; o < VelroTroLiveDataManager_001.dataStreams.Count; ++o)
		{
			dropDownStrings[o + 1] = VelroTroLiveDataManager_001.dataStreams[o].streamName;
		}

		// At least one slot is tried even when nothing was saved, and each saved slot i is bound
		// to channel i.
		int streamCount = PlayerPrefs.GetInt("playbackNum");
		Debug.Log("Loading " + streamCount + " streams");
		if (streamCount < 1)
		{
			streamCount = 1;
		}
		int c = 0;

		for (int i = 0; i < streamCount; ++i)
		{
			VelroTroLiveDataStream_001 streamData;
			string name;
			try
			{
				name = PlayerPrefs.GetString("playbackname" + i);
				streamData = VelroTroLiveDataManager_001.GetStreamFromName(name);
			}
			catch (System.Exception)
			{
				// Any exception while reading a name or binding a stream sets the on-screen
				// message and stops loading the remaining slots.
				GridFlags.message = true;
				GridFlags.messageText = "Error fecthicn playbackname";
				break;
			}
			if (streamData != null)
			{
				Debug.Log("Create stream " + i + "  " + name);
				//setup stream
				try
				{
					// Colours cycle through the four-entry table by channel index.
					CreatePlayback(streamData, i, pChannelColours[i % pChannelColours.Length]);
				}
				catch (System.Exception)
				{
					GridFlags.message = true;
					GridFlags.messageText = "Error creating playback";
					break;
				}
				c++;
			}
			else
			{
				// A saved name with no matching stream leaves that channel empty.
				Debug.Log("Cannot find stream " + i + "  " + name);
			}
		}
	}

	public void SavePrefs()
	{
		Debug.Log("*************************************");
		// Keys from the previous save are deleted first, including colour keys that this class
		// never writes.
		int savedCount = PlayerPrefs.GetInt("playbackNum");
		for (int i = 0; i < savedCount; ++i)
		{
			PlayerPrefs.DeleteKey("playbackname" + i);
			PlayerPrefs.DeleteKey("playbackred" + i);
			PlayerPrefs.DeleteKey("playbackgreen" + i);
			PlayerPrefs.DeleteKey("playbackblue" + i);
		}

		// The count is always the channel count and only bound channels get a name key, so empty
		// channels are stored as gaps.
		PlayerPrefs.SetInt("playbackNum", mpDataStreams.Length);
		Debug.Log("Saving " + mpDataStreams.Length + " streams");

		for (int i = 0; i < mpDataStreams.Length; ++i)
		{
			if (mpDataStreams[i] != null)
			{
				Debug.Log("Saving stream " + i + "  " + mpDataStreams[i].streamName);
				PlayerPrefs.SetString("playbackname" + i, mpDataStreams[i].streamName);
			}
		}
	}
}
