/*
 * Wanders within radius of the start position on the XZ plane. An async loop repeatedly waits a
 * random interval and picks a new target. Update moves toward the target at speed and fires
 * onMoved on every frame it actually moves.
 */
using UnityEngine.Splines;
using UnityEngine.Events;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

public class RandomMovementInXZ : MonoBehaviour
{
    public float radius;
    public float waitIntervalMin, waitIntervalMax;
    public float speed;

    Vector3 startPos;
    Vector3 targetPos;

    public UnityEvent onMoved;

    // Start is called before the first frame update
    void Start()
    {
        startPos = transform.position;
        targetPos = startPos;

        _ = WaitAndMove();
    }

    public async Awaitable WaitAndMove()
    {
        await Awaitable.WaitForSecondsAsync(UnityEngine.Random.Range(waitIntervalMin, waitIntervalMax));
        
        // insideUnitCircle has length up to 1, scaled by 0 to radius. For example, (0.5,0.2) times
        // 4 gives an offset of (2,0.8).
        targetPos = UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(0, radius);
        // The circle's y becomes the z offset, and height stays at the start position's y.
        targetPos = startPos + new Vector3(targetPos.x, 0, targetPos.y);

        // a destroyed object stops moving
        if (this)
        {
            _ = WaitAndMove();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // MoveTowards lands exactly on the target, so this equality test stops motion and the
        // onMoved calls.
        if (transform.position == targetPos)
            return;

        transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);
        onMoved.Invoke();
    }
}
