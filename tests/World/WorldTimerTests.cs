/*
 * Checks that each world timer completes only once the clock of its own time unit reaches its due
 * time, and that a cancelled timer never completes. Record is the completion callback: it appends
 * each payload it is executed with, so the test can read which timers fired and in what order.
 */
using System.Collections.Generic;
using ylands;
using ylands.persistence;
using Xunit;

public class WorldTimerTests
{
    class Record : ITimerCompletionCallback
    {
        public readonly List<int> Fired = new List<int>();
        public void Execute(int payload) { Fired.Add(payload); }
        public void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context, int formatVersion) { }
        public void SerializeToBinary(BinarySerializer bu, ObjectWriteContext ctx) { }
    }

    [Fact]
    public void TimersFireWhenTheirClockReachesThemUnlessCancelled()
    {
        var world = new WorldData(new YlandSettings());
        world.RealTimeSeconds = 10f;
        world.GameTimeSeconds = 0f;
        var record = new Record();

        // Due at real time 12, because it starts at 10 with a 2 second duration.
        world.StartTimer(2f, TimeUnit.RealSeconds, TimerCompletionData.FromGenericCallbackAndPayload(record, 1));
        var cancelled = world.StartTimer(1f, TimeUnit.RealSeconds, TimerCompletionData.FromGenericCallbackAndPayload(record, 2));
        // Runs on game time: one game hour from 0 falls due at 3600 game seconds.
        world.StartTimer(1f, TimeUnit.GameHours, TimerCompletionData.FromGenericCallbackAndPayload(record, 3));
        Assert.True(world.CancelTimer(cancelled));

        // Each frame WorldSimulation.Simulate completes the timers that are due.
        world.RealTimeSeconds = 11.5f;
        // Both clocks stop just short of the due times, since 11.5 < 12 and 3599 < 3600.
        world.GameTimeSeconds = 3599f;
        world._CompleteTimers();
        // Payload 2 was due at 11, so an empty list also shows that its cancellation held.
        Assert.Empty(record.Fired);

        world.RealTimeSeconds = 12f;
        world.GameTimeSeconds = 3600f;
        world._CompleteTimers();
        Assert.Equal(new[] { 1, 3 }, record.Fired);
    }
}
