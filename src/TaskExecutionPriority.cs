/// <summary>
/// TaskExecutor's queues, served in this order.
/// </summary>
public enum TaskExecutionPriority
{
	HIGH_PRIORITY,
	WithFrameUpdate,
	Default,
	Normal,
}
