/*
 * Seventeen sound kinds valued 0 to 16 without gaps. Several come as plain, Quiet and Loud
 * variants, which are separate values.
 */
namespace ylands
{
	public enum ESoundType
	{
		GeneralSFX = 0,
		ObjectSound = 1,
		ObjectSoundQuiet = 2,
		ObjectSoundLoud = 3,
		ObjectFallSound = 4,
		StepSoundCreature = 5,
		StepSoundCreatureQuiet = 6,
		StepSoundCreatureLoud = 7,
		StepSoundsPlayer = 8,
		CreatureSound = 9,
		CreatureSoundQuiet = 10,
		CreatureSoundLoud = 11,
		ImpactSound = 12,
		PlayerVOSound = 13,
		PlayerSFXSound = 14,
		AmbientSound = 15,
		Music = 16
	}
}
