/*
 * Declares an editor binding attribute with no members of its own.
 */
namespace ylands
{
  using scripts;
  using UnityEngine;

  public class TrendingTagEditorAttribute : EditorBindingAttribute { }
}
