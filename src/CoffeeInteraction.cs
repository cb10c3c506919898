/*
 * Handles clicks on the coffee cup. Every click plays the sip sound, but only the first swaps the
 * full-cup background for the empty one and tells the steam to fade out.
 */
using UnityEngine;

public class CoffeeInteraction : MonoBehaviour
{
    [Header("Background Layers")]
    public GameObject bgCoffee;
    public GameObject bgCoffeeEmpty;

    [Header("References")]
    public SteamController steamController;

    /// <summary>
    /// Once set it is never cleared, so the cup stays empty and the steam is faded only once.
    /// </summary>
    private bool coffeeAlreadySipped = false;

    void Start()
    {
        if (bgCoffee != null)
        {
            bgCoffee.SetActive(true);
        }

        if (bgCoffeeEmpty != null)
        {
            bgCoffeeEmpty.SetActive(false);
        }
    }

    void OnMouseDown()
    {
        if (UnityEngine.EventSystems.EventSystem.current != null &&
            UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            return;

        if (AudioManager.instance != null)
            AudioManager.instance.PlayCoffeeSip();

        if (!coffeeAlreadySipped)
        {
            coffeeAlreadySipped = true;

            if (bgCoffee != null)
            {
                bgCoffee.SetActive(false);
            }

            if (bgCoffeeEmpty != null)
            {
                bgCoffeeEmpty.SetActive(true);
            }

            if (steamController != null)
            {
                steamController.StartFadeOutNow();
            }
        }
    }
}
