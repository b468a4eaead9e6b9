using UnityEngine;

namespace ylands
{
	public class SegmentParticleRayScript
	{
		public Vector3 From { get; set; }
		public Vector3 To { get; set; }
		public EnergyNetworkConnection Connection { get; set; }

		public EnergyNetworkPort PortFrom { get; set; }
		public EnergyNetworkPort PortTo { get; set; }

		public void UpdateMe()
		{
			if (PortFrom != null && PortTo != null)
			{
				// recalc connection positions in the unlikely case the ports changed position (if parent motor moved for example)
				if (Vector3.Distance(PortFrom.Transform.position, From) > 0.025f ||
				    Vector3.Distance(PortTo.Transform.position, To) > 0.025f)
				{
					Connection.UpdateVisualPosition();
				}
			}
		}
	}
}
