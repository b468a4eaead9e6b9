/*
 * Action that allows only unspecified targets and overrides no world change.
 */
namespace ylands {
public class YPutWireAction : YAction {
	public YPutWireAction () {}
	
	public override ActionTargetFlags AllowedTargets {
		get {
			return ActionTargetFlags.UNSPECIFIED;
		}
	}
}
}
