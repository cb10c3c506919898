/*
 * Chooses between a default and an interact cursor each frame. It hit-tests the pointer against 2D
 * colliders and asks whether the object hit would respond to a click right now. The check reads
 * the same GameManager flags and box fields as the click handlers, so the cursor follows them as
 * they change. A cached state keeps Cursor.SetCursor from being called every frame; the cache is
 * bypassed at start and whenever the window regains focus.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorManager : MonoBehaviour
{
    public static CursorManager instance;

    [Header("Cursor Textures")]
    public Texture2D defaultCursor;
    public Texture2D interactCursor;

    [Header("Hotspots")]
    public Vector2 defaultHotspot = new Vector2(2, 30);
    public Vector2 interactHotspot = new Vector2(16, 4);

    [Header("References")]
    public Camera mainCamera;

    private enum CursorState
    {
        Default,
        Interact
    }

    private CursorState currentState = CursorState.Default;

    void Awake()
    {
        // A later instance destroys its own object, so the first one stays the instance.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
    }

    void Start()
    {
        ForceDefaultCursor();
    }

    void Update()
    {
        RefreshCursor();
    }

    public void RefreshCursor()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        // With no camera there is nothing to hit-test, so the default cursor is shown.
        if (mainCamera == null)
        {
            SetDefaultCursor();
            return;
        }

        if (IsPointerBlockedByUI())
        {
            SetDefaultCursor();
            return;
        }

        Collider2D hit = Physics2D.OverlapPoint(mainCamera.ScreenToWorldPoint(Input.mousePosition));
        if (hit == null)
        {
            SetDefaultCursor();
            return;
        }

        if (ShouldShowInteractCursor(hit.gameObject))
        {
            SetInteractCursor();
        }
        else
        {
            SetDefaultCursor();
        }
    }

    private bool IsPointerBlockedByUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    private bool ShouldShowInteractCursor(GameObject hitObject)
    {
        if (hitObject == null || GameManager.instance == null)
        {
            return false;
        }

        PhoneInteraction phone = hitObject.GetComponent<PhoneInteraction>();
        if (phone != null)
        {
            return !phone.IsPhoneOpen;
        }

        // GetComponentInParent finds the controller on the hit object or an ancestor; the idle
        // branch checks the same conditions in the same order as HandleIdleClick.
        BoxInteraction box = hitObject.GetComponentInParent<BoxInteraction>();
        if (box != null)
        {
            bool isBoxIdle = hitObject == box.boxIdle;
            bool isBoxOpen = hitObject == box.boxOpen;

            if (isBoxIdle)
            {
                if (GameManager.instance.boxOpened)
                {
                    return false;
                }

                if (GameManager.instance.boxCanBeOpened)
                {
                    return true;
                }

                if (box.canInteract && !box.isTurned)
                {
                    return true;
                }

                return false;
            }

            if (isBoxOpen)
            {
                // Matches HandleOpenClick: the open box counts as clickable only after opening has
                // finished and before the reward is shown.
                return GameManager.instance.boxOpened &&
                       GameManager.instance.boxFinishedOpening &&
                       !GameManager.instance.rewardShown;
            }

            return false;
        }

        FigureInteraction figure = hitObject.GetComponent<FigureInteraction>();
        if (figure != null)
        {
            return GameManager.instance.figureCanBeGivenAway;
        }

        LampInteraction lamp = hitObject.GetComponent<LampInteraction>();
        if (lamp != null)
        {
            return true;
        }

        CoffeeInteraction coffee = hitObject.GetComponent<CoffeeInteraction>();
        if (coffee != null)
        {
            return true;
        }

        WindowInteraction window = hitObject.GetComponent<WindowInteraction>();
        if (window != null)
        {
            return true;
        }

        return false;
    }

    public void SetDefaultCursor()
    {
        if (currentState == CursorState.Default)
        {
            return;
        }

        ForceDefaultCursor();
    }

    /// <summary>
    /// If interactCursor is unassigned the state still changes and the current cursor stays on
    /// screen.
    /// </summary>
    public void SetInteractCursor()
    {
        if (currentState == CursorState.Interact)
        {
            return;
        }

        if (interactCursor != null)
        {
            Cursor.SetCursor(interactCursor, interactHotspot, CursorMode.Auto);
        }

        currentState = CursorState.Interact;
    }

    private void ForceDefaultCursor()
    {
        if (defaultCursor != null)
        {
            Cursor.SetCursor(defaultCursor, defaultHotspot, CursorMode.Auto);
        }

        currentState = CursorState.Default;
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Regaining focus reapplies the default whatever the cached state; the next Update
        // switches back to the interact cursor if the pointer is over something clickable.
        if (hasFocus)
        {
            ForceDefaultCursor();
        }
    }
}
