/*
 * Base for game-logic objects placed in the world; these always show their position and
 * orientation in the editor GUI.
 */
namespace ylands.scripts {
    public abstract class EditWorldGameLogicObject : EditGameLogicObject {
        protected EditWorldGameLogicObject() {
        }

        public override bool ShowPositionAndOrientationInGUI() {
            return true;
        }
    }
}
