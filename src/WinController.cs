/*
 * Stops a Player-tagged collider that hits this object and calls its Win, which ends further
 * player control.
 */
using UnityEngine;

public class WinController : MonoBehaviour
{
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Player"))
        {
            collision.collider.GetComponent<Rigidbody2D>().velocity = Vector3.zero;
            collision.collider.GetComponent<PlayerController>().Win();
        }
    }
}
