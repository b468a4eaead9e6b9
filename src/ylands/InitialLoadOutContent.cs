/*
 * Looks up the starting equipment list of a player role in a scenario's settings. GetRoleEquip
 * first uses the private GetRoleForCurrentId to check the settings, the role array, the index and
 * the role entry. Any failed check logs an error and yields an empty array.
 */
using UnityEngine;

namespace ylands
{
    public static class InitialLoadOutContent
    {
        //=== static utility queries ==============================================================

        private static bool GetRoleForCurrentId(ScenarioSettings settings, int roleId, out PlayerRole role)
        {
            role = null;
            if (settings == null)
            {
                Debug.LogError("scenario not set");
                return false;
            }

            var roles = settings.PlayerRoles;
            if (roles == null)
            {
                Debug.LogError("scenario roles set");
                return false;
            }

            // Valid ids run from 0 to Length-1, so with 3 roles the ids -1 and 3 are both
            // rejected.
            if (roleId < 0 || roleId >= roles.Length)
            {
                Debug.LogErrorFormat("invalid role id for current scenario {0} vs {1}", roleId, roles.Length);
                return false;
            }

            role = settings.PlayerRoles[roleId];
            if (role == null)
            {
                Debug.LogErrorFormat("scenario role {0} is null", roleId);
                return false;
            }

            return true;
        }

        //=== initial equipment =======================================================================================

        public static EntityVariantId[] GetRoleEquip(ScenarioSettings settings, int roleId)
        {
            PlayerRole role;
            if (!GetRoleForCurrentId(settings, roleId, out role))
            {
                // An empty array rather than null lets callers loop over the result without
                // checking it.
                return EmptyArray<EntityVariantId>.Instance;
            }

            if (role.PlayerLoadout.Equipment == null)
            {
                Debug.LogErrorFormat("equipment in role {0} is unspecified", roleId);
                return EmptyArray<EntityVariantId>.Instance;
            }

            return role.PlayerLoadout.Equipment;
        }
    }
}
