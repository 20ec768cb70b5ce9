/*
 * Tracks an enemy's hit points on a UI slider. Each trigger hit from an object named Sword or
 * Blade that is moving fast enough costs one point, and so does each hit from an object named
 * FireBall or on layer 14. A hit that arrives once health is already zero adds killScore to the
 * shared score and destroys the enemy.
 */
using UnityEngine;
using UnityEngine.UI;

public class BadGuyCol : MonoBehaviour
{

    public int health;
    public Slider slider;
    public int killScore;

    void Start()
    {
        slider.maxValue = health;
        slider.minValue = 0;
        slider.value = health;
    }
    private void OnTriggerEnter(Collider col)
    {
        if (col.name == "Sword" || col.name == "Blade")
        {
            // Reaching zero does not kill; the next hit does, so an enemy starting with 3 health
            // dies on the fourth hit.
            if (health <= 0)
            {
                Score.playerScore += killScore;
                Destroy(this.gameObject);
            }
            else if (health > 0)
            {
                // The hit counts only if some axis of the shared sword velocity has a magnitude of
                // at least 1; for example, (0.5, -1.2, 0) passes because of its y value.
                if(Sword.swordVel.y >= 1 || -Sword.swordVel.y >= 1 || Sword.swordVel.x >= 1 || -Sword.swordVel.x >= 1 || Sword.swordVel.z >= 1 || -Sword.swordVel.z >= 1)
                {
                    health = health - 1;
                    slider.value = health;
                }
            }
        }
        if(col.name == "FireBall" || col.gameObject.layer == 14)
        {
            if (health <= 0)
            {
                Score.playerScore += killScore;
                Destroy(this.gameObject);
            }
            else if (health > 0)
            {
                health = health - 1;
                slider.value = health;
            }
        }
    }

}
