using UnityEngine;

// Marks the gift bag's buy button, which GiftBagPanel finds; no code turns it over.
public class IP2DAnimFlip : MonoBehaviour
{
}
