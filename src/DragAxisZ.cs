/*
 * A Z-axis handle that follows the mouse along world z only, and passes its step to GridManager on
 * press, on each drag frame and on release.
 */
using UnityEngine;

public class DragAxisZ : DragAxis {
    void OnMouseDrag() {
        Vector3 screenSpace = Camera.main.WorldToScreenPoint(transform.position);
        // The mouse is projected at the handle's own screen depth. The difference from the
        // handle's position is the offset, and only its z part is applied.
        Vector3 curPosition = transform.position - Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenSpace.z));
        transform.position = transform.position - new Vector3(0, 0, curPosition.z);
        GridManager.HandleDragZ(step);
    }

    void OnMouseDown() {
        GridManager.HandleAxisZ(step, true);
        MouseDownColour();
    }

    void OnMouseUp() {
        GridManager.HandleAxisZ(step, false);
        MouseUpColour();
    }
}
