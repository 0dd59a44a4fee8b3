/*
 * Extends the HUD text with a replace operation that removes the last entry of its list before
 * adding a new one.
 */
using UnityEngine;

public class MyHUDText : HUDText 
{
    public void Replace(object obj, Color c, float stayDuration)
    {
        // With an empty list, nothing is deleted and the entry is just added.
        if (mList.Count > 0)
        {
            Delete(mList[mList.Count - 1]);
        }
        Add(obj, c, stayDuration);
    }
}
