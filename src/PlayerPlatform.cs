/*
 * Moves its object back and forth between two points forever, pausing waitTime seconds at each
 * end; nothing moves until Initialize sets the points and starts the loop.
 */
using UnityEngine;
using System.Collections;

public class PlayerPlatform : MonoBehaviour
{
    private Vector3 startPos, endPos;
    private float speed, waitTime;
    private bool movingToEnd = true;

    public void Initialize(Vector3 start, Vector3 end, float moveSpeed, float wait)
    {
        startPos = start;
        endPos   = end;
        speed    = moveSpeed;
        waitTime = wait;

        transform.position = startPos;
        StartCoroutine(MoveRoutine());
    }

    private IEnumerator MoveRoutine()
    {
        while (true)
        {
            Vector3 target = movingToEnd ? endPos : startPos;

            // 목표 지점까지 이동
            while (Vector3.Distance(transform.position, target) > 0.01f)
            {
                // MoveTowards never overshoots, so each frame advances at most speed × deltaTime
                // until the object is within 0.01 of the target.
                transform.position = Vector3.MoveTowards(
                    transform.position, target, speed * Time.deltaTime
                );
                yield return null;
            }

            // 반대 방향으로 전환
            movingToEnd = !movingToEnd;
            yield return new WaitForSeconds(waitTime);
        }
    }
}
