/*
 * Scrolls background layers against the player's horizontal velocity to fake parallax. It finds
 * the player through the FollowCamera on this object or a parent, and stops once the player dies
 * or wins.
 */
using UnityEngine;

public class BackgroundController : MonoBehaviour
{
    public float parallaxMagnitude;

    private GameObject player;

    // Start is called before the first frame update
    void Start()
    {
        player = GetComponentInParent<FollowCamera>().player;
    }

    // Update is called once per frame
    void Update()
    {
        if (player.GetComponent<PlayerController>().isDead || player.GetComponent<PlayerController>().hasWon) return;

        foreach (Transform child in transform)
        {
            // Moon and Sky are skipped, so they keep their place relative to this object.
            if (child.name == "Moon" || child.name == "Sky") continue;
            // The shift is velocity times parallaxMagnitude over |sortingOrder × 10000|: velocity
            // 5, magnitude 2 and order -3 move a layer 10/30000 left.
            float newPosition = child.transform.position.x - (player.GetComponent<Rigidbody2D>().velocity.x * parallaxMagnitude) / Mathf.Abs(child.GetComponent<SpriteRenderer>().sortingOrder * 10000);
            child.transform.position = new Vector3(newPosition, child.transform.position.y, child.transform.position.z);
        }
    }
}
