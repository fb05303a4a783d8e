/*
 * Drives the player's 2D body from mouse input. Left button jumps on the ground and spins in the
 * air, and right button glides by draining a UI slider and recolouring the trail. Floor collisions
 * set touchingFloor, which splits Update and FixedUpdate into ground and air branches. FixedUpdate
 * adds up spin to detect backflips, and the next landing turns a flip into a timed boost and a
 * glide refill through coroutines. KillPlayer and Win set flags that make every frame and
 * collision handler return early, and they show the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public bool enableManualBoosting;
    public Vector3 rotationVector;
    public Vector3 airCorrectionRotationVector;
    public float backflipBoostDuration;
    public float backflipGlideGain;
    public float glideUsagePerTick;
    public float minimumSpeed;
    public Color glideScarfColor;

    [Header("Scene Refs")]
    public GameObject playerSprite;
    public GameObject UIGlideBar;
    public GameObject UIMenu;

    [Header("Forces")]
    public float jumpForceMagnitude;
    public float glideForceMagnitude;
    public float downwardForce;
    public float speedBoostForce;
    public float minimumSpeedBoostForce;

    [Header("Debug")]
    public bool isDead;
    public bool hasWon;

    [SerializeField] bool touchingFloor;
    [SerializeField] float zRotation;
    /// <summary>
    /// totalZRotation holds the degrees spun since takeoff, and zRotation holds the angle sampled
    /// on the last fixed step.
    /// </summary>
    [SerializeField] float totalZRotation;
    [SerializeField] bool hasFlipped;
    [SerializeField] bool isBoosting;
    [SerializeField] float currentSpeed;
    /// <summary>
    /// Start copies the inspector glide force here because GlideForceRampUp overwrites
    /// glideForceMagnitude and needs the original as its target.
    /// </summary>
    float maxGlideForce;

    // Start is called before the first frame update
    void Start()
    {
        zRotation = transform.eulerAngles.z;
        maxGlideForce = glideForceMagnitude;
    }

    // Update is called once per frame
    void Update()
    {
        if (isDead || hasWon) return;

        if (!touchingFloor)
        {
            if (Input.GetMouseButton(0)) {
                transform.Rotate(rotationVector);
            }

            // On a right press the bar fades in at once. If glide remains, the upward force
            // restarts at -2 and the trail takes the glide colour.
            if (Input.GetMouseButtonDown(1))
            {
                StartCoroutine(ShowGlideBar(true, 0f));
                if (UIGlideBar.GetComponent<Slider>().value > 0f)
                {
                    StartCoroutine(GlideForceRampUp(-2f, maxGlideForce));
                    playerSprite.GetComponent<TrailRenderer>().startColor = glideScarfColor;
                    playerSprite.GetComponent<TrailRenderer>().endColor = glideScarfColor;
                }
            }

            if (Input.GetMouseButton(1))
            {
                if (UIGlideBar.GetComponent<Slider>().value > 0f)
                {
                    // Force and slider drain happen once per rendered frame while the button is
                    // held. An empty slider turns the trail white.
                    GetComponent<Rigidbody2D>().AddForce(Vector3.up * glideForceMagnitude);
                    UIGlideBar.GetComponent<Slider>().value -= glideUsagePerTick;
                }
                else
                {
                    playerSprite.GetComponent<TrailRenderer>().startColor = Color.white;
                    playerSprite.GetComponent<TrailRenderer>().endColor = Color.white;
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                GetComponent<Rigidbody2D>().AddForce(transform.up * jumpForceMagnitude);
            }
        }

        // This check sits outside the floor branch, so a release on the ground still fades the bar
        // and resets the trail.
        if (Input.GetMouseButtonUp(1))
        {
            // The fade-out waits one second, and ShowGlideBar drops it if the button is held again
            // by then.
            StartCoroutine(ShowGlideBar(false, 1f));
            playerSprite.GetComponent<TrailRenderer>().startColor = Color.white;
            playerSprite.GetComponent<TrailRenderer>().endColor = Color.white;
        }
    }

    private void FixedUpdate()
    {
        if (isDead || hasWon) return;

        if (!touchingFloor)
        {
            // Backflip calculations
            if (Input.GetMouseButton(0))
            {
                // Only rises in the angle are counted. Going from 30 to 45 adds 15, but a wrap
                // from 359 to 1 reads as a drop and is ignored.
                if (transform.eulerAngles.z > zRotation && zRotation > 0f) totalZRotation += Mathf.Abs(transform.eulerAngles.z - zRotation);

                // The first flip counts at 180 degrees. Subtracting 360 means the next needs 360
                // more: 190 becomes -170 and needs 350.
                if (totalZRotation >= 180f)
                {
                    BackFlipDetected();
                    totalZRotation -= 360f;
                }

                zRotation = transform.eulerAngles.z;
            }

            // Align to ground calculations
            if (!Input.GetMouseButton(0))
            {
                RaycastHit2D hit = Physics2D.Raycast(transform.position, -Vector3.up, 100f);

                // Components are rounded to one decimal, and correction runs only when both x and
                // y differ. For example, normal (0.34, 0.94) gives (0.3, 0.9) against an upright
                // (0, 1).
                if (hit.collider && hit.collider.CompareTag("Floor") && Mathf.Round(hit.normal.x * 10f) / 10f != Mathf.Round(transform.up.x * 10f) / 10f && Mathf.Round(hit.normal.y * 10f) / 10f != Mathf.Round(transform.up.y * 10f) / 10f)
                {
                    // Rotates by the negative vector when the rounded normal x is at least the
                    // body's up x, and by the positive vector otherwise.
                    if (Mathf.Round(hit.normal.x * 10f) / 10f >= Mathf.Round(transform.up.x * 10f) / 10f)
                    {
                        transform.Rotate(-airCorrectionRotationVector);
                    } else
                    {
                        transform.Rotate(airCorrectionRotationVector);
                    }
                }
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (isDead || hasWon) return;

        if (collision.gameObject.CompareTag("Floor")) {
            touchingFloor = true;
            // A flip pays out once on landing, and the flag is cleared on every floor touch.
            if (hasFlipped)
            {
                StartCoroutine(BoostTimer(backflipBoostDuration));
                // The target is the current slider value plus backflipGlideGain, reached in steps
                // of 0.1 per frame.
                StartCoroutine(ChangeGlideAmount(UIGlideBar.GetComponent<Slider>().value + backflipGlideGain));
            }
            hasFlipped = false;
        }
    }

    void OnCollisionStay2D(Collision2D collision)
    {
        if (isDead || hasWon) return;

        if (collision.gameObject.CompareTag("Floor"))
        {
            currentSpeed = GetComponent<Rigidbody2D>().velocity.magnitude;

            // Unless left is held, the body is pushed into the surface along the contact normal so
            // it stays on slopes.
            if (!Input.GetMouseButton(0)) GetComponent<Rigidbody2D>().AddForce(-collision.GetContact(0).normal * downwardForce);

            if (GetComponent<Rigidbody2D>().velocity.magnitude < minimumSpeed && !Input.GetMouseButton(0))
            {
                // (n.y, -n.x) turns the normal 90 degrees clockwise, so a flat floor normal (0, 1)
                // pushes along (1, 0).
                Vector2 perp = new Vector2(collision.GetContact(0).normal.y, -collision.GetContact(0).normal.x);
                GetComponent<Rigidbody2D>().AddForce(perp * minimumSpeedBoostForce);
            }

            // The timed boost and the manual boost below can both add force in the same step.
            if (isBoosting)
            {
                Vector2 perp = new Vector2(collision.GetContact(0).normal.y, -collision.GetContact(0).normal.x);
                GetComponent<Rigidbody2D>().AddForce(perp * speedBoostForce);
            }

            if (Input.GetMouseButton(1) && enableManualBoosting)
            {
                Vector2 perp = new Vector2(collision.GetContact(0).normal.y, -collision.GetContact(0).normal.x);
                GetComponent<Rigidbody2D>().AddForce(perp * speedBoostForce);
            }
        }
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        if (isDead || hasWon) return;

        if (collision.gameObject.CompareTag("Floor"))
        {
            // Counting restarts from the takeoff angle so ground rotation never counts toward a
            // flip.
            touchingFloor = false;
            totalZRotation = 0f;
            zRotation = transform.eulerAngles.z;
        }
    }

    public void BackFlipDetected()
    {
        hasFlipped = true;
        Debug.Log("Backflipped.");
    }

    public IEnumerator BoostTimer(float duration)
    {
        isBoosting = true;
        // GetComponentInChildren takes the first ParticleSystem on this object or its children,
        // which plays for the boost duration.
        ParticleSystem pm = GetComponentInChildren<ParticleSystem>();
        pm.Play();
        yield return new WaitForSeconds(duration);
        pm.Stop();
        isBoosting = false;
    }

    public IEnumerator GlideForceRampUp(float from, float to)
    {
        // The force steps 0.05 per frame from -2, so a glide first pushes down. Ramping to 10
        // takes about 240 frames.
        for (float i = from; i <= to; i += 0.05f)
        {
            glideForceMagnitude = i;

            yield return null;
        }
    }

    public IEnumerator ChangeGlideAmount(float newValue)
    {
        StartCoroutine(ShowGlideBar(true, 0f));
        // This steps up from the current value. If newValue is lower, the loop never runs and only
        // the fades happen.
        for (float i = UIGlideBar.GetComponent<Slider>().value; i <= newValue; i += 0.1f)
        {
            UIGlideBar.GetComponent<Slider>().value = i;

            yield return null;
        }

        StartCoroutine(ShowGlideBar(false, 2f));
    }

    public IEnumerator ShowGlideBar(bool state, float waitFor)
    {
        yield return new WaitForSeconds(waitFor);

        // After the wait, a fade-out is abandoned while the right button is held, which keeps the
        // bar visible during a glide.
        if (Input.GetMouseButton(1) && !state) yield break;

        if (state)
        {
            // Alpha moves 0.01 per frame, so a full fade takes about 100 frames.
            for (float i = UIGlideBar.GetComponent<CanvasGroup>().alpha; i <= 1f; i += 0.01f)
            {
                UIGlideBar.GetComponent<CanvasGroup>().alpha = i;

                yield return null;
            }
        } else
        {
            for (float i = UIGlideBar.GetComponent<CanvasGroup>().alpha; i >= 0f; i -= 0.01f)
            {
                UIGlideBar.GetComponent<CanvasGroup>().alpha = i;

                yield return null;
            }
        }
    }

    public void KillPlayer()
    {
        isBoosting = false;
        isDead = true;
        // The sprite is detached and given its own Rigidbody2D, so it falls apart from this body.
        playerSprite.transform.SetParent(null);
        playerSprite.AddComponent<Rigidbody2D>();
        UIMenu.SetActive(true);
        // The menu's first child Text shows the outcome. Win writes the same place.
        UIMenu.transform.GetChild(0).GetComponent<Text>().text = "You Died";
    }

    public void Win()
    {
        hasWon = true;

        UIMenu.SetActive(true);
        UIMenu.transform.GetChild(0).GetComponent<Text>().text = "YOU WIN!";
    }

    public void ReloadScene()
    {
        // Reloading the active scene by name restarts the level from its saved state.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void QuitGame()
    {
        Application.Quit();
    }
}
