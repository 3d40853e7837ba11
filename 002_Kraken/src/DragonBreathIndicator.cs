/*
 * Tints a sprite and spins it about the Z axis at 10 degrees per second, scaled by frame time;
 * Awake applies red and clockwise as defaults.
 */
using UnityEngine;

public class DragonBreathIndicator : MonoBehaviour {

    SpriteRenderer spriteRenderer = null;
    float direction = -10.0f;

    void Awake() {
        spriteRenderer = GetComponent<SpriteRenderer>();
        Setup(Color.red, true);
    }

    /// <summary>
    /// Call only after Awake has run, because that is where the renderer used here is fetched.
    /// </summary>
    public void Setup(Color color, bool clockwise) {
        spriteRenderer.color = color;
        // A negative angle about Vector3.forward turns clockwise as seen by a camera looking along
        // +Z.
        direction = clockwise ? -10 : 10;
    }

    void Update() {
        transform.Rotate(Vector3.forward, direction * Time.deltaTime);
    }
}
