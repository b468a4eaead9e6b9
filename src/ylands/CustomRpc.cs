/*
 * Action target values are single bits from 1 to 4; execution modes are master, local prediction
 * and proxy.
 */
namespace ylands {
public enum ActionTargetFlags {
	UNSPECIFIED = (1 << 0),
	ENTITY = (1 << 1),
	PRECISE = (1 << 2)
}
	
public enum ActionExecutionMode {
	Master,
	LocalPrediction,
	Proxy
}
}
