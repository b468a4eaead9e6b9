/// <summary>
/// What an updater reports to BudgetedFrameUpdate. UpdateDone ends the updater: it is removed.
/// Every other value keeps it for the next frames; Pending and CantFinishTaskYet say it stopped
/// with work left, the others that it did all it could this frame.
/// </summary>
public enum BudgetedUpdateStatus
{
	KeepRunning,
	Done,
	DoneWaiting,
	Pending,
	CantFinishTaskYet,
	UpdateDone,
}
