namespace ylands
{
	[DataVersion (0)]
	public class StatePercentage
	{
		/// <summary>
		/// Percentage defaults to 1, so an entry without an explicit value carries the full weight.
		/// </summary>
		public YFSM.States state;
		public float percentage = 1;
	}
	
	[DataVersion (0)]
	public class IdleBehaviour
	{
		public float walkingRadius;
		public float stayingTimeMin;
		public float stayingTimeMax;

		/// <summary>
		/// Sleep runs from sunset to sunrise by default, each with zero offset relative to the sun
		/// phase.
		/// </summary>
		public YSunRelativeTime startingSleep = new YSunRelativeTime( YSunRelativeTime.SunPhase.Sunset, 0);
		public YSunRelativeTime endingSleep = new YSunRelativeTime( YSunRelativeTime.SunPhase.Sunrise, 0);
	}
	
	[DataVersion (0)]
	public class AnimalBehaviourData
	{
		/// <summary>
		/// these contain the object with the animal tries to meet
		/// typical behaviour is to "meet" different animal of the same species and try to play together
		/// </summary>
		public MeetingHumanCloseContact	MeetingHumanCloseContact;
		public MeetingHumanFarContact	MeetingHumanFarContact;

		public IdleBehaviour            Idle;

		public FuriousAttackBehaviour   Attack;

		public HuntingBehaviour Hunting;
		public ReproductionBehaviour Reproduction;
		public AggressivityBehaviour Aggressivity;
		public FireBehaviour Fire;
		public DomesticationBehaviour Domestication;

		public bool CanDigInGround;
		public bool AttacksOnlyWhenCantFlee;
		/// <summary>
		/// States in which the animal moves with others of its group.
		/// </summary>
		public YFSM.States[] FlockingStates;
	}
}
