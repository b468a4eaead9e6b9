/*
 * Exposes the facing-water flag as a read-only CanDrink property.
 */
using UnityEngine;

namespace ylands
{
	public class CDrinkHandler : MonoBehaviour
	{
		public bool CanDrink
		{
			get
			{
				return this.m_IsFacingWater;
			}
		}

		private float sealevel;

		private Transform CTransform;

		private bool m_IsFacingWater;
	}
}
