/*
 * A base handle for dragging along one axis. It is black at rest, blue under the mouse and green
 * while pressed. MouseDownColour and MouseUpColour set and clear selected, which keeps the handle
 * green through hover and exit events during a drag.
 */
using UnityEngine;

public class DragAxis : MonoBehaviour
{
    bool selected;
    /// <summary>
    /// Static and shared by all handles; every Start sets it to black.
    /// </summary>
    public static Color originalColor;
    public int step;
    

    // Use this for initialization
    void Start()
    {
        GetComponent<Renderer>().material.color = originalColor = Color.black;
    }


    public void MouseDownColour()
    {
        selected = true;
        GetComponent<Renderer>().material.color = Color.green;
    }

    public void MouseUpColour()
    {
        selected = false;
        GetComponent<Renderer>().material.color = originalColor;
    }

    void OnMouseOver()
    {
        if (selected == false)
        {
            GetComponent<Renderer>().material.color = Color.blue;
        }
        else
        {
            GetComponent<Renderer>().material.color = Color.green;
        }
    }

    void OnMouseExit()
    {
        if (selected == false)
        {
            GetComponent<Renderer>().material.color = originalColor;
        }
        else
        {
            GetComponent<Renderer>().material.color = Color.green;
        }
    }
}
