/*
 * Every three seconds, shows the sprite only while the world engine finds no block at the marker's
 * position, and hides it otherwise.
 */
namespace ylands
{
	using System.Collections;
	using TerrainEngine;
	using UnityEngine;

	public class CYlandMark : MonoBehaviour 
	{
		public UnityEngine.Transform m_Transform;
		public GameObject m_SpriteGO;

		void Awake()
		{
			m_Transform = transform;
			StartCoroutine( UpdateCoro() );
		}

		IEnumerator UpdateCoro()
		{
			while( true )
			{
				var show = g.World.Engine.GetBlockFromWorldPosition( m_Transform.position ) == null;
				m_SpriteGO.SetActive( show );
				yield return YieldersUtil.WaitForSeconds( 3f );
			}
		}
	}
}
