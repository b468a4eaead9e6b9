/*
 * Field-only attribute that carries one alternative name string, set at construction.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class FieldNameAliasAttribute : Attribute {
  public readonly string Name;

  public FieldNameAliasAttribute(string name) {
    this.Name = name;
  }
}
