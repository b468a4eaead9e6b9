using System;

/// <summary>
/// Marks a member as part of the API offered to scripts.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class PublicAPIAttribute : Attribute
{
}
