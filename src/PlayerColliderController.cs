/*
 * Kills the player through the parent's PlayerController when this collider touches a Floor-tagged
 * object.
 */
using UnityEngine;

public class PlayerColliderController : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Floor") && transform.parent)
        {
            transform.parent.GetComponent<PlayerController>().KillPlayer();
        }
    }
}
