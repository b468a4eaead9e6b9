/*
 * Kind of editor object; IEditorObject.Type returns one of these.
 */
using UnityEngine;

namespace ylands.scripts
{
    public enum EditorObjectType
    {
        Entity,
        GameLogic,
        Group
    }
}
