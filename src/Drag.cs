/*
 * A point marker that tints its own renderer to show selection, lock and hover states, and keeps a
 * set of text labels placed beside it. normalColor holds the colour that MouseOutColour puts back
 * after the blue hover tint, so Select, Deselect and Lock each set it together with the material.
 * setTextMesh registers each label once with an anchor string, and UpdateTextMesh later moves the
 * registered labels to follow this object's transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class Drag : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares one value, and each instance's Start overwrites it with
    /// that instance's starting material colour.
    /// </summary>
    public static Color originalColor;
    public Color normalColor;
    public bool selected;
    public int id;
    public int x;
    public int y;
    /// <summary>
    /// textMesh and anchorStrings are parallel lists: the anchor at index i belongs to the label at
    /// index i, so they must always be added to together.
    /// </summary>
    public List<TextMesh> textMesh = new List<TextMesh>();
    public List<string> anchorStrings = new List<string>();

    // Use this for initialization
    void Start()
    {
        selected = false;
        originalColor = normalColor = GetComponent<Renderer>().material.color;
    }
    public void setTextMesh(TextMesh newTextMesh, string anchor)
    {
        bool alreadyPresent = false;
        // Labels are compared by reference, and the loop stops at the first match; a label that is
        // already present is skipped, and its stored anchor is left unchanged.
        for(int i = 0; !alreadyPresent && i < textMesh.Count; i++ )
        {
            if(textMesh[i] == newTextMesh)
            {
                alreadyPresent = true;
            }
        }
        if(!alreadyPresent)
        {
            textMesh.Add(newTextMesh);
            anchorStrings.Add(anchor);
        }
    }

    /// <summary>
    /// Pass "x", "z" or "all" to pick the axes to realign. Any other value, including the default
    /// empty string, only sets each label's height to match this object.
    /// </summary>
    public void UpdateTextMesh(string updatingAxis = "")
    {
       
        for (int i = 0; i < textMesh.Count; i++)
        {
            // Unity's == treats destroyed objects as null, so labels whose objects were destroyed
            // are skipped and their slots stay in the list.
            if (textMesh[i] != null)
            {
                Vector3 pos = textMesh[i].transform.position;
                if(updatingAxis == "x" || updatingAxis == "all")
                {
                    if(anchorStrings[i] == "x")
                    {
                        // This sets which side the label goes on. Example: with the transform at x
                        // 5, a point with x 0 puts its label at 3, and any other x puts it at 7.
                        if(this.x == 0)
                        {
                            pos.x = transform.position.x - 2;
                        }
                        else
                        {
                            pos.x = transform.position.x + 2;
                        }
                    }
                    else
                    {
                        // Labels anchored to the other axis just line up with this object on x,
                        // with no offset.
                        pos.x = transform.position.x;
                    }
                }
                if(updatingAxis == "z" || updatingAxis == "all")
                {
                    if(anchorStrings[i] == "z")
                    {
                        if(this.y == 0)
                        {
                            pos.z = transform.position.z - 2;
                        }
                        else
                        {
                            pos.z = transform.position.z + 2;
                        }
                    }
                    else
                    {
                        pos.z = transform.position.z;
                    }
                }
                pos.y = transform.position.y;
                textMesh[i].transform.position = pos;
            }
        }
    }

    public void Select(bool isPointLocked)
    {
        selected = true;
        if (isPointLocked == true)
        {
            // The colour goes into normalColor as well, so after a hover the point returns to
            // yellow or green, not to its starting colour.
            GetComponent<Renderer>().material.color = normalColor = Color.yellow;
        }
        else
        {
            GetComponent<Renderer>().material.color = normalColor = Color.green;
        }
    }

    public void Deselect()
    {
        selected = false;
        GetComponent<Renderer>().material.color = normalColor = originalColor;
    }

    /// <summary>
    /// Only the colour and normalColor change here: red when locked, green otherwise. selected is
    /// left as it is.
    /// </summary>
    public void Lock(bool isPointLocked)
    {
        if (isPointLocked == true)
        {
            GetComponent<Renderer>().material.color = normalColor = Color.red;
        }
        else
        {
            GetComponent<Renderer>().material.color = normalColor = Color.green;
        }
    }

    public void MouseOverColour()
    {
        // normalColor is not changed here, which lets MouseOutColour restore the state colour.
        GetComponent<Renderer>().material.color = Color.blue;
    }

    public void MouseOutColour()
    {
        GetComponent<Renderer>().material.color = normalColor;
    }
}
