/*
 * Holds the sprite renderer of the off-screen pointer that DialogueDisplay places, rotates, scales
 * and toggles.
 */
using UnityEngine;

public class DialogueDirectionArrow : MonoBehaviour{
	public SpriteRenderer appearance;
}
