/*
 * Declares attribute types that mark script classes and fields. None has methods, and the few with
 * public fields (Name and Description, a Vector3Type, an Out flag, a callback name, a filter name)
 * only hold values for whatever reads them by reflection. Each one forbids being applied twice to
 * the same target.
 */
using System;
using System.Linq;
using ylands;
using ylands.scripts;

namespace ylands {
    /// <summary>
    /// AttributeTargets.All lets this go on any element, while most other attributes here are
    /// limited to fields or to classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class ScriptAttribute : Attribute {
        public string Name;
        public string Description;
    }

    
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class UseClassNameInsteadOfFieldNameAttribute : Attribute {
    }

    
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class DefaultClassAttribute : Attribute {
    }

    
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class NullReferenceAllowedAttribute : Attribute {
    }

    
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class Vector3TypeAttribute : Attribute {
        public Vector3Type Type;
    }

    
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class HaveTargetAttribute : Attribute {
    }

    
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class EditorObjectRelationAttribute : Attribute {
        public bool Out;
    }

    
    /// <summary>
    /// The class name has no Attribute suffix, so it is written in full as [RefreshGUI]; the same
    /// holds for DataDefinitionFilter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class RefreshGUI : Attribute {
    }

    
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class HandleAsSealedScriptAttribute : Attribute {
    }

    
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class OnFieldChangedCallbackAttribute : Attribute {
        public string CallbackName;
    }

    
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class DataDefinitionFilter : Attribute {
        public string FilterName;
    }
}
