/*
 * Handles collisions for one ragdoll part. On the master, a hard enough hit damages the player as
 * a fall and can show a score.
 */
using UnityEngine;

namespace ylands
{
	public class RagdollBodyPart : MonoBehaviour
	{
		RagdollHelper _helper;
		Player _player;

		public void SetPlayer(Player player)
		{
			_player = player;
		}

		void Awake()
		{
			_helper = GetComponentInParent<RagdollHelper>();
		}

		/// <summary>
		/// Works only if the player's ShowScore is set. The score is added to the helper's total,
		/// and a copy of its text template is placed one unit above this part.
		/// </summary>
		void ShowScore(int score)
		{
			if (_player.ShowScore)
			{
				_helper.Score += score;
				GameObject go = Instantiate(_helper.ScoreTextTemplate);
				go.GetComponent<TextMesh>().text = score.ToString();
				go.transform.position = transform.position;
				go.transform.Translate(0, 1, 0);
			}
		}

		void OnCollisionEnter(Collision collision)
		{
			if(gameObject.name == "Hips")
			{
				// The hips ignore contacts with their own hierarchy and need a relative speed
				// above 5. Other parts need a speed above 3 and deal a fixed 3 damage.
				if (transform.root != collision.transform.root && collision.relativeVelocity.magnitude > 5f && _helper.CanHarm && _player.IsAlive)
				{
					// The score is 100 times the rounded speed: a speed of 7.4 rounds to 7 and
					// gives 700.
					int score = 100 * Mathf.RoundToInt(collision.relativeVelocity.magnitude);

					// Deal Damage
					if(g.IsMaster)
					{
						Vector3 relVelocity = collision.relativeVelocity;
						relVelocity.y *= -1;
						float damage = PlayerMotor.CalculateFallDamage(relVelocity, false);
						_player.UReceiveDamage(damage, (Entity)null, DamageCause.FALL, DamageType._BEGIN);
						
						ShowScore(score);
						_helper.CheckEndOfMovement = g.IsMaster;
					}
				}
			}
			else if (collision.relativeVelocity.magnitude > 3f && _helper.CanHarm && _player.IsAlive)
			{
				int score = 100 * Mathf.RoundToInt(collision.relativeVelocity.magnitude);

				// Deal Damage
				if (g.IsMaster)
				{
					_player.UReceiveDamage(3f, (Entity)null, DamageCause.FALL, DamageType._BEGIN);
					ShowScore(score);
					_helper.CheckEndOfMovement = g.IsMaster;
				}
			}
		}
	}
}
