/*
 * Checks the fly-through command parser and its path legs. ParseCommand builds instructions from
 * view numbers over a table of stored views. After Start, each instruction's Update moves toward
 * its next view and returns the time it did not use, which the following instruction then
 * consumes.
 */
using UnityEngine;
using Xunit;
using ylands;

public class CameraPathTests
{
    [Fact]
    public void FlyThroughCommandMovesTheCameraAlongTheStoredViewsAtItsSpeed()
    {
        var views = new Tuple<Vector3, Quaternion>[10];
        views[1] = Tuple.Create(new Vector3(0, 10, 0), Quaternion.identity);
        views[2] = Tuple.Create(new Vector3(30, 10, 0), Quaternion.identity);
        views[3] = Tuple.Create(new Vector3(30, 10, 30), Quaternion.identity);

        // Views 1 to 3 give two legs: view 1 to view 2, then view 2 to view 3.
        var path = MovementInstruction.ParseCommand(new[] { "1", "3" }, views, out bool ok, out string error);
        Assert.True(ok, error);
        Assert.Equal(2, path.Count);

        Vector3 position;
        Quaternion rotation;
        path[0].Start();
        Assert.Equal(0f, path[0].Update(1f, out position, out rotation));
        Assert.Equal(15f, position.x, 3);
        // After 2.5 s in all, the 30-unit first leg (2 s at 15 units per second) is done and 0.5 s
        // is left. At that speed the leftover carries the second leg 7.5 units along z.
        float left = path[0].Update(1.5f, out position, out rotation);
        Assert.Equal(0.5f, left, 3);
        path[1].Start();
        path[1].Update(left, out position, out rotation);
        Assert.Equal(new Vector3(30, 10, 7.5f).ToString(), position.ToString());

        // The table has ten slots, so view 12 lies outside 1-9 and parsing fails.
        MovementInstruction.ParseCommand(new[] { "1", "12" }, views, out ok, out error);
        Assert.False(ok);
        Assert.Equal("Wrong view #12. View # are 1-9", error);
    }
}
