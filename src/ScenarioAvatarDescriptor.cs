/*
 * Plain data holder pairing a role id and name with a character body.
 */
using ylands;


public class ScenarioAvatarDescriptor
{
	public Suid RoleId;
	public string Name;
	public CharacterBodyDescriptor Character;
}
