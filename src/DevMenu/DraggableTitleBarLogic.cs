using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevMenu {

/// <summary>
/// Drags a window by its title bar, keeps it on screen, and saves its position in PlayerPrefs once
/// one second has passed without mouse movement.
/// </summary>
public class DraggableTitleBarLogic : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    public Button draggableButton;
    public RectTransform draggableRectTransform;
    
    /// <summary>
    /// An empty key turns off saving and restoring the position.
    /// </summary>
    public string playerPrefsKey = string.Empty;
    
    private Canvas parentCanvas;
    private bool dragging;
    
    private Vector2 mouseDragStart;
    private Vector3 rectDragStart;
    private Vector3 rectDragTarget;
    private int[] lastMousePosition = new int[] {-1, -1};
    private float timeSinceLastDrag = 9999f;	// amount of time since the last drag movement
    private const float savePositionDelay = 1f;	// how long should we wait before saving the position in PlayerPrefs

    private Vector2 defaultRectPosition;
    
    private void Start() {
        parentCanvas = draggableRectTransform.gameObject.FindInParents<Canvas>();
        defaultRectPosition = draggableRectTransform.localPosition;
        
        string ppKey = WindowPositionPPKey;
        if (!StringUtility.NullOrEmpty(ppKey)) {
            // Check for position in playerprefs
            string windowPosStr = PlayerPrefs.GetString(ppKey);
            if (!StringUtility.NullOrEmpty(windowPosStr)) {
                // We found the position of the window saved in playerprefs!
                string[] posStrs = windowPosStr.Split(','); // parse the position string
                if (posStrs.Length == 2) {
                    // float.Parse uses the current culture. The saved string is written with the
                    // same culture in Update.
                    float x = float.Parse(posStrs[0]);
                    float y = float.Parse(posStrs[1]);
                    draggableRectTransform.localPosition = new Vector3(x, y, 0f);  // update our position
                }
            }
        }
    }

    string WindowPositionPPKey {
        get {
            return (!StringUtility.NullOrEmpty(playerPrefsKey)) ? "WindowPosition/" + playerPrefsKey : null;
        }
    }
    
    public void OnPointerDown(PointerEventData eventData) {
        if(eventData.button == PointerEventData.InputButton.Left) {
            dragging = true;
            mouseDragStart = eventData.position;	// capture mouse position
            // The drag uses screen-space offsets. World position is captured because it matches
            // screen pixels for a screen-space canvas.
            rectDragStart = draggableRectTransform.position;	// capture rect position when drag starts
            
            draggableRectTransform.SetAsLastSibling();	// ensures that this window is in front of all other windows

        }
    }
    
    public void OnPointerUp(PointerEventData eventData) {
        if(eventData.button == PointerEventData.InputButton.Left) {
            dragging = false;
        }
    }
    
    private void Update() {
        if(dragging) {
            Vector2 distance = Input.mousePosition.ToVec2() - mouseDragStart;	// how much the mouse moved from when we started dragging
            
            int mouseX = Mathf.FloorToInt(Input.mousePosition.x);
            int mouseY = Mathf.FloorToInt(Input.mousePosition.y);
            
            // update the rect position based on mouse drag distance
            rectDragTarget = rectDragStart + distance.ToVec3();
            draggableRectTransform.position = rectDragTarget;


            // if the mouse moved this frame, then reset the timer for saving the window position
            if (mouseX != lastMousePosition[0] || mouseY != lastMousePosition[1]) {
                lastMousePosition[0] = mouseX;
                lastMousePosition[1] = mouseY;
                timeSinceLastDrag = 0f;
            }
        }
        
        // clamp the draggable panel to be within bounds of the screen
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        // This is the distance from the pivot to the edge, scaled to pixels. Example: width 400,
        // pivot 0.5, scale 2 gives 400 pixels each side.
        Vector2 panelSize = Vector2.Scale(draggableRectTransform.sizeDelta, draggableRectTransform.pivot) * parentCanvas.scaleFactor;
        
        // The clamp is skipped when the panel is wider than the screen, since it could not fit on
        // both sides.
        if(panelSize.x * 2f <= screenSize.x) { // make sure dimension will fit
            bool atLeftEdge = draggableRectTransform.position.x - panelSize.x < 0f;
            bool atRightEdge = draggableRectTransform.position.x + panelSize.x > screenSize.x;
            
            // If both edges overflow, the panel is left where it is, because no single slide would
            // fix it.
            if (atLeftEdge ^ atRightEdge) {	// use "^" for exclusive or. this means if we're on one side but not the other
                // slide it to fir within the screen bounds
                if (atLeftEdge)
                    draggableRectTransform.SetWorldX(panelSize.x);
                else
                    draggableRectTransform.SetWorldX(screenSize.x - panelSize.x);
            }
        }
        
        if(panelSize.y * 2f <= screenSize.y) {	// make sure dimension will fit
            bool atBottomEdge = draggableRectTransform.position.y - panelSize.y < 0f;
            bool atTopEdge = draggableRectTransform.position.y + panelSize.y > screenSize.y;
            
            if (atBottomEdge ^ atTopEdge) {	// use "^" for exclusive or. this means if we're on one side but not the other
                // slide it to fir within the screen bounds
                if (atBottomEdge)
                    draggableRectTransform.SetWorldY(panelSize.y);
                else
                    draggableRectTransform.SetWorldY(screenSize.y - panelSize.y);
            }
        }
        
        // The position is saved once per drag. timeSinceLastDrag stays at or above the delay until
        // the mouse moves again.
        if (!StringUtility.NullOrEmpty(playerPrefsKey) && timeSinceLastDrag < savePositionDelay) {
            timeSinceLastDrag += Time.deltaTime;
            if (timeSinceLastDrag >= savePositionDelay) {
                PlayerPrefs.SetString(WindowPositionPPKey, draggableRectTransform.localPosition.x + "," + draggableRectTransform.localPosition.y);
                PlayerPrefs.Save();
            }
        }
    }
}

}
