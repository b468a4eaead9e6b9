/// <summary>
/// How an editor shows a subtree when it first appears.
/// </summary>
public enum ExpandState
{
	Collapsed,
	Expanded,
	ExpandAndCenter,
}
