using System.Collections.Generic;
using ylands.persistence;

namespace ylands
{
    public class AnimalPrototype : UnitPrototype
    {
		[DictionaryEditor(CanEditValues = true)]
		[ReferenceEditor(Target = RAT.Key)]
		[SerializeAsReference(Target = RAT.Key)]
		public Dictionary<ItemPrototype, int> DomesticationTreats;
		
		[DictionaryEditor(CanEditValues = true, Group = "Sounds")]
		[AudioReferenceEditor(Target = RAT.Value, EditType = true)]
		public Dictionary<YFSM.States, AudioReference> AiStateSounds;

        public string BehaviourClassName;

		#region Combat
		/// <summary>
		/// Amount of damage the animal does with each attack
		/// </summary>
		public int[] AttackDmg;

		/// <summary>
		/// damage type of its attack
		/// </summary>
		public DamageType[] AttackType;

		/// <summary>
		/// status effects of its attack (besides the damage type)
		/// </summary>
		public UnitStatusEffect[] AttackStatusEffects;
		#endregion

		#region Food
		public enum ConsumptionClasification
		{
			Herbivore,
			Omnivore,
			Carnivore
		}
		[Editor(Group = "Food")]
		public ConsumptionClasification ConsumptionClass; 

		[Editor(Group = "Food")]
		public TagSet EdibleClasses;
		#endregion

		#region Motion
		[Editor(Group = "Motion")]
		public bool CanDive;

		[Editor(Group = "Motion")]
		public bool CanSwim;

		[Editor(Group = "Motion")]
		public bool CanWalk;

		[Editor(Group = "Motion")]
		public float WaterWalkDepth;

		[Editor(Group = "Motion")]
		public bool CanFly;

		[Editor(Group = "Motion")]
		public string FlyingBodyPartName;

		/// <summary>
		/// IdleSpeedRatio scales MaxMoveSpeed for idle wandering, e.g. 10 * 0.3 = 3.
		/// </summary>
		public float MaxMoveSpeed = 10;
		public float IdleSpeedRatio = 0.3f;
		public float MaxAngularSpeed = 480;

		/// <summary>
		/// Jump height for jumps;
		/// When <= 0, the animal doesn't jump.
		/// </summary>
		public float JumpHeight = 1;

		public AnimalReactionTime ReactionTime = AnimalReactionTime.NORMAL;

		[Editor(Group = "Motion")]
		public bool AlignWithTerrain = true;
		#endregion

		/// <summary>
		/// each animal behaviour is "global" which means that all the branches of the behaviour are defined at once.
		/// there are "modules" of animal behaviour, these can be just on or off
		///
		/// at the moment need make for each animal its own behaviour - like sheep, goat, etc
		/// not reusal at the moment.
		///
		/// propably each behaviour will need its own update function, because conditions of how it should be alternated
		/// are different
		/// </summary>
	    [Editor(Name = "Behaviour")]
	    public AnimalBehaviourData Behaviour;

        protected override int PropertyCount
        {
            get { return 3; }
        }

		/// <summary>
		/// Assumes WorldPrefabs holds at least one entry.
		/// </summary>
		public PrefabReference prefab
		{
			get { return WorldPrefabs[0];}
		}

	    public override void OnAfterRegister ()
	    {
	    	base.OnAfterRegister ();

		    // Reads AttackDmg.Length, so AttackDmg must be non-null here; a mismatched or missing
		    // AttackType is replaced with a fresh array of the same length.
		    if (AttackType == null || AttackType.Length != AttackDmg.Length)
		    {
			    // Every element of the new array starts as the DamageType default value.
			    AttackType = new DamageType[AttackDmg.Length];
		    }
	    }

	    /// <summary>
	    /// Weird hack so we don't have to add inheritance annotations to extractor tool.
	    /// </summary>
		private static XmlCodec GetCustomXmlCodec()
		{
			return BuildEntityXmlCodec(typeof(AnimalPrototype));
		}

        /// <summary>
        /// Every AnimalPrototype produces an Animal entity.
        /// </summary>
        public override Entity New()
        {
            return new Animal();
        }
    }
}
