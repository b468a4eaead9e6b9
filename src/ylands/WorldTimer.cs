/*
 * Holds the data a world timer carries when it fires and reads a saved timer priority queue back
 * from binary. TimerCompletionData stores either an event name with a target entity id or a
 * callback object with an int, and Complete dispatches it. ReadTimerQueue rebuilds a
 * FloatPriorityQueue from a length-prefixed block, reading heap entries in heap order, filling
 * each handle's data and recording which handles are used before handing the arrays to the queue.
 * Event names go through a shared string table whose codes the reader must assign in the same
 * order the writer did. A console command switches dumping of the queue's internals on and off.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using ylands.persistence;
using ylands;

namespace ylands
{

public struct TimerHandle
{
    public int Value;
    
    public bool IsValid
    {
        get
        {
            // Only 0, the default and Empty value, counts as no timer.
            return Value != 0;
        }
    }
    
    public static readonly TimerHandle Empty = default(TimerHandle);

}

public struct TimerCompletionData
{
    public TimerCompletionAction CompletionAction;
    /// <summary>
    /// _payload1 holds the event name or the callback object, depending on CompletionAction;
    /// _payload2 holds the target entity id or the callback's int.
    /// </summary>
    public object _payload1;
    public int _payload2;
    
    public static TimerCompletionData FromEventAndTarget(Yuid entityTarget, string eventData)
    {
        if (!entityTarget.IsValid)
            Debug.LogError("registering invalid event target");

        var timerData = new TimerCompletionData();
        timerData.CompletionAction = TimerCompletionAction.SendEvent;
        timerData._payload1 = eventData;
        // Complete rebuilds the Yuid from this int by casting it to uint.
        timerData._payload2 = (int)(entityTarget.Value);
        return timerData;
    }
    
    public static TimerCompletionData FromGenericCallbackAndPayload(ITimerCompletionCallback callback, int payload)
    {
        var timerData = new TimerCompletionData();
        timerData.CompletionAction = TimerCompletionAction.InvokeGenericCallback;
        timerData._payload1 = callback;
        timerData._payload2 = payload;
        return timerData;
    }
    
    /// <summary>
    /// Any action other than SendEvent is treated as a generic callback; an event whose target
    /// entity no longer exists is logged and dropped.
    /// </summary>
    public static void Complete(ref TimerCompletionData data)
    {
        if (data.CompletionAction == TimerCompletionAction.SendEvent)
        {
            Yuid targetEntity = new Yuid((uint)data._payload2);
            
            Entity entity = g.World.GetEntity(targetEntity);
            
            if (entity != null)
                entity.HandleEvent((string)data._payload1, null);
            else
                Debug.LogErrorFormat("dispatching event to invalid entity {0} {1}", targetEntity, data._payload1);
        }
        else
        {
            var callback = (ITimerCompletionCallback)data._payload1;
            callback.Execute(data._payload2);
        }
    }
}

public static class WorldTimer
{
    /// <summary>
    /// Set by the logtimers console command below.
    /// </summary>
    static bool debugDumpQueue = false;
    
    public static bool DebugDumpQueue
    {
        get { return debugDumpQueue; }
        private set { debugDumpQueue = value; }
    }

    /// <summary>
    /// Logs the count, free-handle state, handle-to-heap table and heap entries as handle/key
    /// pairs, and does nothing while logging is off.
    /// </summary>
    public static void DebugDumpQueueData(FloatPriorityQueue<TimerCompletionData> queue, string prefix)
    {
        if (!DebugDumpQueue)
            return;

        int count = queue.Count;
        int freeIndex = queue._freeHandleIndex;
        int freeListHead = queue._freeHandleListHead;
        var h2h = queue._handleToHeapIndex;
        var h = queue._heap;
        
        // The handle table is printed only up to the free index, or to the array's end if that
        // comes first.
        var hmax = Mathf.Min(h2h.Length, freeIndex);

        Debug.LogFormat("{0} count={1} freeIndex={2} listHead={3}", prefix, count, freeIndex, freeListHead);
        Debug.LogFormat("{0} Handle2Heap: {1}", prefix, String.Join(",", h2h.Select(x => x.ToString()).ToArray(), 0, hmax));
        Debug.LogFormat("{0} Heap/Handle: {1}", prefix, String.Join(",", h.Select(x => String.Empty + x.HandleIndex + "/" + x.Key).ToArray(), 0, count));
    }
    
    /// <summary>
    /// Expects a length counted from the start of that length field, then the entry count, the
    /// stored capacity when the count is above zero or when replicating, and one record per heap
    /// entry: key, handle, action byte, int payload, and either an encoded event string or a type
    /// id followed by the callback object's own fields.
    /// </summary>
    public static FloatPriorityQueue<TimerCompletionData> ReadTimerQueue(BinaryDeserializer ds, ObjectReadContext context, List<string> codeToString)
    {
        int offset = ds.Position;
        
        offset += ds.ReadInt();
        
        int count = ds.ReadInt();
        
        var ret = new FloatPriorityQueue<TimerCompletionData>();
        if (count > 0 || context.IsMpReplicate)
        {
            // The arrays get one slot more than the stored value; a stored 0 yields 1, which skips
            // the setup below and returns a fresh empty queue.
            int capacity = ds.ReadInt() + 1;
            if (count < 0 || capacity < 1 || count > capacity)
                throw new Exception("deserializing timer queue with invalid count " + count + " or capacity " + capacity);
            if (capacity > 1)
            {
                int[] handleToHeapIndex = new int[capacity];
                // -1 marks a handle with no heap entry, which is also how a repeated handle is
                // detected below.
                ArrayUtility.Fill(handleToHeapIndex, -1);
                var heap = new FloatPriorityQueueCommon.HeapEntry[capacity];
                var handles = new TimerCompletionData[capacity];
                
                // Records come in heap order, so entry i fills heap slot i and its handle's table
                // slot records i.
                for (int i = 0; i < count; i++)
                {
                    heap[i].Key = ds.ReadFloat();
                    int handleIndex = heap[i].HandleIndex = ds.ReadInt();
                    if (handleIndex < 0 || handleIndex >= handles.Length)
                    {
                        Debug.LogFormat("wtf {0} {1} {2}", i, handleIndex, handles.Length);
                        throw new Exception("deserializing timer with out of range handle " + handleIndex);
                    }
                    if (handleToHeapIndex[handleIndex] != -1)
                        throw new Exception("deserializing timer with duplicate handle " + handleIndex);

                    handles[handleIndex].CompletionAction = (TimerCompletionAction)ds.ReadByte();
                    handles[handleIndex]._payload2 = ds.ReadInt();
                    
                    if (handles[handleIndex].CompletionAction == TimerCompletionAction.SendEvent)
                    {
                        string data = DecodeTimerQueueString(codeToString, ds);
                        handles[handleIndex]._payload1 = data;
                    }
                    else
                    {
                        int typeId = ds.ReadInt();
                        var ti = context.TypeMap[typeId];
                        // The callback type is looked up in the context's type map and created
                        // through its parameterless constructor, and it then reads its own fields
                        // using that type's format version.
                        var instance = (IBinarySerializable)System.Activator.CreateInstance(ti.Type);
                        instance.DeserializeFromBinary(ds, context, ti.BinaryFormatVersion);
                        handles[handleIndex]._payload1 = instance;
                    }
                    
                    handleToHeapIndex[handleIndex] = i;
                }
                
                int freeListHead = FloatPriorityQueueCommon.BuildCanonicalFreeListFromNegativeElements(handleToHeapIndex, capacity);
                
                // Slot 0 is set after the free list is built; handle value 0 is the one
                // TimerHandle treats as invalid.
                handleToHeapIndex[0] = 0;
                
                ret._Setup(handleToHeapIndex, heap, handles, count, capacity, freeListHead);
                
                DebugDumpQueueData(ret, "R");
            }
        }

        // Comparing with the length prefix shows whether the reader consumed exactly the bytes the
        // writer wrote; a mismatch is only logged.
        if (offset != ds.Position)
            Debug.LogError("timer queue serialization missmatch");

        return ret;
    }
    
    /// <summary>
    /// Writes each distinct string in full only once, after a code 0 marker, and later writes only
    /// its code. Codes start at 1 in first-seen order, so the third new string gets code 3.
    /// </summary>
    static void EncodeTimerQueueString(
        string data, 
        Dictionary<string, int> stringToCode, 
        BinarySerializer serializer)
    {
        if (data == null)
            throw new ArgumentException("can't serialize null strings");
        
        int code;
        if (!stringToCode.TryGetValue(data, out code))
        {
            code = stringToCode.Count + 1;
            stringToCode[data] = code;
            serializer.Write((ushort) 0);
            serializer.Write(data);
        }
        else
            serializer.Write((ushort)code);
    }
    
    /// <summary>
    /// Mirrors EncodeTimerQueueString: a 0 appends the following string to the list, so list index
    /// code minus 1 matches the writer's code, and code 2 returns the second string seen.
    /// </summary>
    static string DecodeTimerQueueString(List<string> codeToString, BinaryDeserializer deserializer)
    {
        int code = deserializer.ReadUShort();
        if (code == 0)
        {
            string ret = deserializer.ReadString();
            codeToString.Add(ret);
            return ret;
        }
        else if (code > codeToString.Count)
            throw new Exception("deserializing string with out of range code " + code);
        else
            return codeToString[code - 1];
    }
    
    /// <summary>
    /// Console command logtimers: 1 turns queue dumping on, 0 turns it off, and anything else
    /// prints usage and leaves the setting unchanged.
    /// </summary>
    private class CCLogTimers : ConsoleCommand
    {
        public CCLogTimers() : base("logtimers", "enable/disable debug logging for timers")
        {}
        
        public override void Process(ExecutionContext context)
        {
            if (context.Input.Trim() == "0")
                debugDumpQueue = false;
            else if (context.Input.Trim() == "1")
                debugDumpQueue = true;
            else
            {
                context.WarningMessage("usage: /logtimers 1|0 to enable/disable timer logging");
                return;
            }
            
            context.SystemMessage("timer logging: " + (debugDumpQueue ? "on" : "off"));
        }
    }
}

}
