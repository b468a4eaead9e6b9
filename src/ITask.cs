/// <summary>
/// A job run by TaskExecutor on one of its worker threads, which it is handed.
/// </summary>
public interface ITask
{
	void Execute(TaskThread thread);
}
