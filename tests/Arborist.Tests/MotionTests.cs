/*
 * Checks two tweening helpers by stepping EngineHost. Move carries a transform through waypoints
 * in a set total time. LerpBetweenPoints runs back and forth between two transforms.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MotionTests : World
{
    [Fact]
    public void MoveThroughPointsReachesTheLastPointAndFinishes()
    {
        var mover = new GameObject("Mover").AddComponent<SharedInt>();
        var points = new[] { Vector3.zero, new Vector3(1, 0, 0), new Vector3(1, 0, 2) };
        // The path is 1 + 2 = 3 units long over one second. At 0.5 seconds the position is 1.5
        // units along, which is (1, 0, 0.5), so progress follows distance rather than time per
        // segment.
        var tween = mover.Move(mover.transform, points, 1);
        bool finished = false;
        tween.onFinished += () => finished = true;
        tween.Start();
        EngineHost.Seconds(0.5f);
        Assert.True(Vector3.Distance(new Vector3(1, 0, 0.5f), mover.transform.position) < 0.05f);
        EngineHost.Seconds(1);
        Assert.True(finished);
        Assert.Equal(points[2], mover.transform.position);
    }

    [Fact]
    public void LerpBetweenPointsGoesBackAndForthWithoutAJump()
    {
        var a = new GameObject("A").transform;
        var b = new GameObject("B").transform;
        b.position = new Vector3(4, 0, 0);
        var lerpObject = new GameObject("Lerp");
        // Kept inactive until points, duration and easing are set, so the lerp only starts with
        // its configuration in place.
        lerpObject.SetActive(false);
        var lerp = lerpObject.AddComponent<LerpBetweenPoints>();
        lerp.points.Add(a);
        lerp.points.Add(b);
        lerp.duration = 1;
        lerp.easing = lerpObject.AddComponent<SharedAnimCurve>();
        lerp.easing.curve = AnimationCurve.Linear(0, 0, 1, 1);
        lerpObject.SetActive(true);

        float previous = 0, biggestStep = 0;
        // Over 300 frames, each frame's change in x must stay under 0.2, so turning at either end
        // never snaps back to the start.
        for (int frame = 0; frame < 300; frame++)
        {
            EngineHost.Frame();
            float x = lerpObject.transform.position.x;
            biggestStep = Mathf.Max(biggestStep, Mathf.Abs(x - previous));
            previous = x;
        }
        Assert.True(biggestStep < 0.2f, "jumped " + biggestStep);
    }
}
