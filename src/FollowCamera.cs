/*
 * Follows the player's x and y after movement each frame, adding verticalOffset and keeping its
 * own z, until the player dies.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public GameObject player;
    public float verticalOffset;

    // Update is called once per frame
    void LateUpdate()
    {
        if (player.GetComponent<PlayerController>().isDead) return;

        transform.position = new Vector3(player.transform.position.x, player.transform.position.y + verticalOffset, transform.position.z);
    }
}
