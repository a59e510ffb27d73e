/*
 * Draws a connection icon in the top-right corner and a logo in the bottom-right corner. The
 * connected icon is always drawn first. A cross is laid over it while no serial port is open, and
 * while the port is open a syncing icon blinks over it as packets arrive.
 */
using UnityEngine;

public class MenuIcons : MonoBehaviour {
    public Texture2D logoImg;

    //ECU icon
    public Texture2D ecuConnected;

    public Texture2D ecuSyncronising;
    public Texture2D ecuSyncronised;

    public Texture2D ecuDisconnected;
    public Texture2D ecuDisconnected2;

    long flashTimer = 0L;
    private int flashTimeMs = 300;
    private bool flashOn = false;
    private uint lastPacketCount = 0;

    void Start () {
	    // Loaded from a Resources asset at start, replacing any texture assigned to this field.
	    ecuDisconnected2 = Resources.Load("cross") as Texture2D;
	}

    void OnGUI()
    {
        GUI.depth = 0;
        GUI.DrawTexture(new Rect(Screen.width - 48, 0, 48, 48), ecuConnected);
        if ((VelrotroConfigDataHandler.serialHandler == null) || (!VelrotroConfigDataHandler.serialHandler.SerialPortIsOpen))
        {
            GUI.DrawTexture(new Rect(Screen.width - 48, 0, 48, 48), ecuDisconnected2);
        }
        else if ((VelrotroConfigDataHandler.serialHandler != null) && VelrotroConfigDataHandler.serialHandler.SerialPortIsOpen)
        {
            System.DateTime date = System.DateTime.Now;

            // The flash steps every flashTimeMs, 300 ms.
            if((date.Ticks - flashTimer) > (System.TimeSpan.TicksPerMillisecond * flashTimeMs))
            {
                flashTimer = System.DateTime.Now.Ticks;
                flashOn = !flashOn;
                // With no new packets since the last step, flashOn is forced off, so a stalled
                // link shows a steady connected icon. Each step with new packets flips it, giving
                // on and off phases of 300 ms (3,000,000 ticks).
                if(lastPacketCount == VelrotroConfigDataHandler.serialHandler.GetPacketCount)
                {
                    flashOn = false;
                }
                else
                {
                    lastPacketCount = VelrotroConfigDataHandler.serialHandler.GetPacketCount;
                }
                
            }
            if(flashOn == true)
            {
                GUI.DrawTexture(new Rect(Screen.width - 48, 0, 48, 48), ecuSyncronising);
            }
            
        }
        GUI.DrawTexture(new Rect(Screen.width - 196, Screen.height - 74, 196, 74), logoImg);
    }
}
