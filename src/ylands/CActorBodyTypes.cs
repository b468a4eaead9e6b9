/*
 * Maps the integer body types 0 and 1 to a gender, an internal name and a display text key, all
 * indexed in the same order. Body-part prefab paths are rewritten by swapping in the body type's
 * name, and every body type loads the same unisex character prefab.
 */
using UnityEngine;

namespace ylands
{
    public class CActorBodyTypes
    {
        public enum EGender
        {
            MALE,
            FEMALE,
        }

        /// <summary>
        /// Index order matches Genders and BodyDisplayNames: 0 is male and 1 is female.
        /// </summary>
        static string[] BodyNames = new string[] { "Bob", "Pam" };

        //makes appropriate language topics
        static string[] BodyDisplayNames = new string[] { "gui.ingame.characterPanel.charType.male", "gui.ingame.characterPanel.charType.female" };

        //male should be chosen by default for types 0 to (NUM_BODY_TYPES - 1) / 2
        //female should be chosen by default for types (NUM_BODY_TYPES - 1 / 2 + 1 to (NUM_BODY_TYPES - 1)
        static EGender[] Genders = new EGender[] { EGender.MALE, EGender.FEMALE };

        #region Public methods

        /// <summary>
        /// Indexes Genders directly, so any idx other than 0 or 1 throws.
        /// </summary>
        public static EGender GenderFromBodyType(int idx)
        {
            return Genders[idx];
        }

        /// <summary>
        /// Returns the same unisex resource prefab whatever bodyType is passed.
        /// </summary>
        public static PrefabReference GetCharacterPrefab(PrefabRegistry prefabs, int bodyType = 0)
        {
            return prefabs.AddResourcePrefab("Actors/Actor_Unisex", true);
        }

        /// <summary>
        /// Replaces every case-sensitive occurrence of Bob, or of bob when Bob is absent. For
        /// example, Hair_Bob_01 with type 1 gives Hair_Pam_01, and hair_bob with type 1 gives
        /// hair_Pam.
        /// </summary>
        public static string PatchBodyPartPrefabPath(string basePath, int bodyType)
        {
            string nameToReplace = "bob";
            if (basePath.Contains("Bob")) nameToReplace = "Bob";
            return basePath.Replace(nameToReplace, BodyNames[bodyType]);
        }

        #endregion

        #region Public members

        /// <summary>
        /// Fixed at 2, the length of each lookup table.
        /// </summary>
        public static int BodyTypesCount
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Looks up the localized text for the body type's key in BodyDisplayNames.
        /// </summary>
        public static string GetBodyTypeDisplayName(int idx)
        {
            return LanguageManager.Instance.GetTextValue(BodyDisplayNames[idx], false);
        }
        #endregion

        #region Private members

        #endregion
    }
}
