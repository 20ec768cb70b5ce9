/*
 * Each interaction flips isOpen and plays the spell book's open or close clip to match the new
 * state.
 */
using UnityEngine;

public class BookInteraction : Moveable
{
    public Animation bookAnimation;
    public bool isOpen;

    public override void Interaction(Hand hand)
    {
        isOpen = !isOpen;
        if (isOpen)
        {
            bookAnimation.Play("SpellBookOpen");
        }
        else
        {
            bookAnimation.Play("SpellBookClose");
        }
    }
}
