/// <summary>
/// Work that BudgetedFrameUpdate runs on the game thread each frame, within the frame's budget.
/// </summary>
public interface IBudgetedFrameUpdater
{
	BudgetedUpdateStatus Update(FrameUpdateBudget budget);
}
