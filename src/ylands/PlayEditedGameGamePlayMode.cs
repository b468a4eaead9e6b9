/*
 * Sets up hosted play of an edited save, using a scenario avatar descriptor.
 */
using UnityEngine;

namespace ylands
{
    public class PlayEditedGameGamePlayMode : HostGamePlayMode
    {
        public PlayEditedGameGamePlayMode(YlandSaveData data)
            : base(data, new global::ScenarioAvatarDescriptor())
        {}
    }
}
