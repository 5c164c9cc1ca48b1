/*
 * When the player character dependency fires, moves the player's character to the location
 * registered at this object's position.
 */
using UnityEngine;

public class StartAtLoc : MonoBehaviour
{
    public Event playerCharInitDependency;
    
    private void Start()
    {
        playerCharInitDependency.AddTemporaryObserver(() =>
        {
            Player.current.character.MoveTo(Location.list[transform.position]);
        });
    }
}
