/*
 * Data definitions for workstations and their installable upgrades. A Workstation lists its
 * upgrades, mutex groups that limit which upgrades may coexist, the GUI panel type opened on
 * interaction, and recipes to learn. Each Upgrade names its item, OR-groups of prerequisite
 * upgrades, and per-piece placement offsets and rotations. Workstation also supplies one
 * translatable name under a key built from its ID, falling back to the plain name.
 */
using ylands.persistence;
using System;
using UnityEngine;

namespace ylands
{
    [DataVersion(0)]
    public sealed class PrerequisiteOr
    {
        [Editor(Description = "At least one from this upgrades set must be installed.")]
        [SerializeAsReference(Target = RAT.PREFAB)]
        [ReferenceEditor(Target = RAT.PREFAB)]
        public ItemPrototype[] Upgrades;
    }
    [DataVersion(0)]
    public sealed class UpgradeMutex
    {
		[Editor(Description = "Which upgrades can not be installed together.")]
        [ReferenceEditor(Target = RAT.PREFAB)]
		[SerializeAsReference(Target = RAT.PREFAB)]
        public ItemPrototype[] MutexUpgrades;
		[Editor(Description = "How many upgrades from this group can be installed on one workstation.")]
        public int MaxUpgradeCount = 1;
    }

    [DataVersion(0)]
    public sealed class Upgrade
    {
        [SerializeAsReference]
        [ReferenceEditor]
        public ItemPrototype UpgradeItem;
		[Editor(Description = "At least one item from each subset must be installed.")]
        public PrerequisiteOr[] PrerequisiteUpgrades;
        public Vector3[] TransitionOffset;
        public Vector3[] RotationEulerAngles;
		[Editor(Description = "How many pieces of this upgrade can be installed on one workstation.")]
        public int MaxUpgradeCount = 1;

        /// <summary>
        /// Indexed by how many pieces are already installed. Counts past the end reuse the last
        /// entry, and an empty array gives no rotation. Example: with two angles, count 5 returns
        /// the second one.
        /// </summary>
        internal Quaternion GetRotation(int count)
        {
            if (RotationEulerAngles.Length == 0)
                return Quaternion.identity;
            if (count >= RotationEulerAngles.Length)
                return Quaternion.Euler(RotationEulerAngles[RotationEulerAngles.Length - 1]);
            return Quaternion.Euler(RotationEulerAngles[count]);
        }

        /// <summary>
        /// Uses the same clamping as GetRotation, and an empty array gives a zero offset.
        /// </summary>
        internal Vector3 GetTransitionOffset(int count)
        {
            if (TransitionOffset.Length == 0)
                return Vector3.zero;
            if (count >= TransitionOffset.Length)
                return TransitionOffset[TransitionOffset.Length - 1];
            return TransitionOffset[count];
        }
    }

	[DataVersion(0)]
	[AlternateTypeNames("ylands.YWorkstation")]
	public sealed class Workstation : DataDefinition, ITranslatableDataDefinition
	{
		public enum GUIType
		{
			Default = 0,
			PotionMaking = 1,
			ColorDying = 2,
		}

		[Editor(Description = "Which GUI panel will be used after interaction.")]
        public GUIType GuiType;

        /// <summary>These items must be installed on the workstation in order to have it function in the way described by this definition.</summary>
        public Upgrade[]						Upgrades;
		public UpgradeMutex[]     Mutexes;

        [ReferenceEditor(Target = RAT.PREFAB)]
        [SerializeAsReference(Target = RAT.PREFAB)]
        public Recipe[] RecipesToLearnIfEncounteredRecipeUsingThisWorkstation;

        #region overrides

        /// <summary>
        /// Only reference bindings have a codec; any other binding attribute throws.
        /// </summary>
        private static XmlCodec GetCustomXmlCodec(SerializationBindingAttribute pa)
        {
            if (pa is SerializeAsReferenceAttribute) return MakeReferenceXmlCodec(DataDefinitionType.WORKSTATION);
            throw new Exception("no codec for binding of type {0}".Fmt(pa.GetType()));
        }

        public sealed override DataDefinitionType Type { get { return DataDefinitionType.WORKSTATION; } }

		public string						NameTr
		{
			get
			{
				bool success;
				// Falls back to the untranslated Name whenever the lookup reports failure.
				string translated = g.LangManager.GetEntityTr(GetTranslatableID((int)TranslatableStringID.Name), out success);
				return success ? translated : Name;
			}
		}

		public enum TranslatableStringID
		{
			Name = 0,
		}

		public int GetTranslatableStringCount()
		{
			return 1;
		}

		public string GetTranslatableString(int stringID)
		{
			// Returns the uppercased Name whatever stringID is, matching the single string counted
			// above.
			return Name.ToUpper();
		}

		public string GetTranslatableID(int stringID)
		{
			// The key ignores stringID, which holds because only one translatable string exists.
			return "YWorkstation=" + ID;
		}

		#endregion
    }
}
