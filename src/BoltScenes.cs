using System.Collections.Generic;

/// <summary>
/// The auto generated list of the scenes Bolt can load, by name and by index.
/// </summary>
public static class BoltScenes {
  internal static readonly Dictionary<string, int> nameLookup = new Dictionary<string, int>();
  internal static readonly Dictionary<int, string> indexLookup = new Dictionary<int, string>();

  static BoltScenes() {
    Add(Starter, 0);
    Add(Ylands, 1);
    Add(EmptyScene, 2);
  }

  static void Add(string name, int index) {
    nameLookup.Add(name, index);
    indexLookup.Add(index, name);
  }

  public const string Starter = "Starter";
  public const string Ylands = "Ylands";
  public const string EmptyScene = "EmptyScene";
}
