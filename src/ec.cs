/// <summary>
/// The error codes every action's check returns: SUCCESS (0, as YAction's EcSuccess) or a failure.
/// Actions number their own specific failures from 1; GENERIC_ERROR lies outside that range.
/// </summary>
public static class ec
{
	public const int SUCCESS = 0;
	public const int GENERIC_ERROR = -1;
}
