/*
 * Plain data holders for user-defined variables. Each variable has a name, a type and a default
 * value, and separate global and per-player lists are exposed as properties that start null.
 */
using System.Collections.Generic;
using ylands.scripts;
using ylands.persistence;

namespace ylands.scripts {
    public class EditUserVariable {
        public string name;
        public UserVariableType type;
        public object defaultValue;
    }
    public class EditUserDefinedVariables {
        private List<EditUserVariable> _global;
        private List<EditUserVariable> _player;

        public List<EditUserVariable> Global { get { return this._global; } set { this._global = value; } }
        public List<EditUserVariable> Player { get { return this._player; } set { this._player = value; } }
    }
}
