/*
 * Hides its own GameObject while the user is premium and shows it otherwise, polling the premium
 * flag each frame and reapplying visibility only when that flag changes.
 */
using UnityEngine;

public class cameraTogglePremiumButton : MonoBehaviour
{
    private bool wasPremium;

    private void Awake()
    {
        wasPremium = User.isPremium();
    }

    private void Start()
    {
        refresh();
    }

    private void Update()
    {
        if (User.isPremium() != wasPremium)
        {
            wasPremium = User.isPremium();
            refresh();
        }
    }

    private void refresh()
    {
        if (User.isPremium())
            gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
    }
}
