/*
 * Shows aiming aids on a scene object named Trajectory: a laser dot with a spring-smoothed
 * reticle, and a bow's predicted landing point. On first use, the Show calls find that object and
 * cache its BowHitPoint and LaserHitPoint children. Each Show call adds a ProjectileTrajectory
 * component if it is missing and starts a per-frame coroutine on it. The Hide calls hide the
 * markers, stop the coroutines and destroy the component. The Hide methods use the cached object
 * without a null check, so a Show call must run first.
 */
using System;
using System.Collections;
using ylands.gui;
using static ylands.gui.g;
using UnityEngine;

namespace ylands
{
    public class ProjectileTrajectory : MonoBehaviour
    {
        /// <summary>
        /// Cached on the first Show and shared by every static method.
        /// </summary>
        static GameObject s_trajectoryGameObject = null;
        static GameObject s_bowHitPointGameObject;
        static GameObject s_laserHitPointGameObject;


        public static void ShowLaserPoint(Item item, Func<Ray> GetRay, bool bWithProjector)
        {
            if( s_trajectoryGameObject == null)
            {
                s_trajectoryGameObject = GameObject.Find("Trajectory");
                SetHitPointObjects(s_trajectoryGameObject);
            }

            // The item's attack override payload must be a YDestroyAllInSpherePayload; its
            // sphere-cast range limits the laser raycast.
            var payload = (YDestroyAllInSpherePayload)item.Prototype.AttackOverrideAction.Payload;
            var pt= s_trajectoryGameObject.GetComponent<ProjectileTrajectory>();
			if (pt == null)
            {
                pt = s_trajectoryGameObject.AddComponent(typeof(ProjectileTrajectory)) as ProjectileTrajectory;
            }

            pt.StartCoroutine(pt.ShowLaserPointCor(GetRay, payload.SphereCastRange, bWithProjector));
            s_laserHitPointGameObject.SetActive(true);

            YCanvasGUI.ResetReticlePosition();
            YCanvasGUI.ReticleShown = !CGameModeManager.Instance.IsCursorForced();
        }

        /// <summary>
        /// Afterwards the reticle is shown only with the FPS camera, and its colour returns to
        /// white.
        /// </summary>
        public static void HideLaserPoint()
        {
            var pt = s_trajectoryGameObject.GetComponent<ProjectileTrajectory>();
            s_laserHitPointGameObject.SetActive(false);
            s_bowHitPointGameObject.SetActive(false);

            if (pt != null)
            {
                pt.StopAllCoroutines();
                Destroy(pt);
            }

            YCanvasGUI.ReticleShown = g.CameraMgr.activeCameraType == CCameraManager.ECameraType.FPS;
            YCanvasGUI.ResetReticlePosition();
            YCanvasGUI.ReticleColor = Color.white;
        }

		/// <summary>
		/// Each frame, raycasts along the caller's ray. On a hit, the reticle springs towards the
		/// hit's viewport point and turns red over objects with a CEntityScript. If requested, the
		/// projector sits one unit off the surface along the normal, looking back at it. A miss
		/// hides the reticle. The loop runs until the component's coroutines are stopped.
		/// </summary>
		private IEnumerator ShowLaserPointCor(Func<Ray> GetRay, float range, bool bWithProjector)
        {
            var ycanvas = YCanvasGUI;
            Vector2 origin = ycanvas.ReticlePositon;
            var spring = new Spring2d(origin, origin, Vector2.zero, 1.0f, 20f, 7f);

		    while (true)
		    {
                RaycastHit hitInfo;
                if (Physics.Raycast(GetRay(), out hitInfo, range))
                {
                    var viewportPoint = CCameraManager.Instance.activeCamera.GetCamera().WorldToViewportPoint(hitInfo.point);

                    spring.Target = viewportPoint;
                    spring.Update(Time.deltaTime);

                    ycanvas.ReticlePositon = spring.Position;
                    ycanvas.ReticleShown = !CGameModeManager.Instance.IsCursorForced();
                    ycanvas.ReticleColor = (hitInfo.collider.GetComponent<CEntityScript>()) ? Color.red : Color.white;

                    Projector projector = s_laserHitPointGameObject.GetComponent<Projector>();
                    if( bWithProjector )
                    {
                        projector.enabled = true;
                        projector.transform.position = hitInfo.point + hitInfo.normal;
                        projector.transform.rotation = Quaternion.LookRotation(-hitInfo.normal);
                    }
                    else
                    {
                        projector.enabled = false;
                    }
                }
                else
                {
                     ycanvas.ReticleShown = false;
                }

                yield return YieldersUtil.EndOfFrame;
		    }
        }


        /// <summary>
        /// Takes the first direct child with each name; deeper descendants are not searched.
        /// </summary>
        private static void SetHitPointObjects(GameObject trajectory )
        {
            foreach( Transform t in trajectory.transform)
            {
                if( t.gameObject.name == "BowHitPoint" )
                {
                    s_bowHitPointGameObject = t.gameObject;
                    break;
                }
            }

            foreach (Transform t in trajectory.transform)
            {
                if (t.gameObject.name == "LaserHitPoint")
                {
                    s_laserHitPointGameObject = t.gameObject;
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing while the player has a firearm active, which leaves the markers and reticle
        /// as they are.
        /// </summary>
        public static void HideTrajectory()
        {
            if(g.Player.HasFireArmActive) return;

            var pt = s_trajectoryGameObject.GetComponent<ProjectileTrajectory>();
            s_bowHitPointGameObject.SetActive(false);
            s_laserHitPointGameObject.SetActive(false);

            if (pt != null)
            {
                pt.StopAllCoroutines();
                Destroy(pt);
            }

            YCanvasGUI.ReticleShown = true;
		}

        public static void ShowTrajectory(Unit attacker, BowFacet weapon, float startTime)
        {
            if (s_trajectoryGameObject == null)
            {
                s_trajectoryGameObject = GameObject.Find("Trajectory");
                SetHitPointObjects(s_trajectoryGameObject);
            }

            var pt = s_trajectoryGameObject.GetComponent<ProjectileTrajectory>();
            if (pt == null)
            {
                pt = s_trajectoryGameObject.AddComponent(typeof(ProjectileTrajectory)) as ProjectileTrajectory;
            }

            pt.StartCoroutine(pt.ShowTrajectoryCor(attacker, weapon, startTime, s_bowHitPointGameObject));
            s_bowHitPointGameObject.SetActive(true);

            YCanvasGUI.ReticleShown = false;
        }

		/// <summary>
		/// Bows scale speed by draw time clamped to 0.2..DrawTime: ProjectileSpeed 30 and DrawTime
		/// 1 give 15 after 0.5 s, 30 after 3 s and 6 after 0.1 s. Other weapons lose one unit of
		/// speed per unit of timeDifference.
		/// </summary>
		public static float ComputeProjectileSpeed(RangedWeaponFacet weapon, float timeDifference)
        {
            if (weapon is BowFacet)
            {
                BowFacet bow = weapon as BowFacet;
                return bow.ProjectileSpeed * Mathf.Clamp(timeDifference, 0.2f, bow.DrawTime);
            }

            return weapon.ProjectileSpeed - timeDifference;
        }


		/// <summary>
		/// Returns the ray origin as given; the player argument is not read.
		/// </summary>
		public static Vector3 AdjustOriginOfProjectileFiredByPlayer(Ray ray, Player player)
        {
            return ray.origin;
        }

        /// <summary>
        /// Each frame, walks the bow arc from the camera's shooting ray using the same formula as
        /// ProjectileHandler.FixedUpdate, for up to 5 s of flight. Steps are 0.02 s below 1 s and
        /// 0.1 s after. Each step raycasts from the previous point to the next one, limited to the
        /// segment length. The first hit places the projector one unit off the surface, facing it;
        /// if nothing is hit, the projector stays where it was.
        /// </summary>
        private IEnumerator ShowTrajectoryCor(Unit owner, BowFacet archeryweapon, float startTime, GameObject hitPointObject)
        {
            while (true)
            {
                var ray = g.CameraMgr.activeCamera.GetShootingRay();
                float TTL = 5;
                float t = 0f;
                var origin = ProjectileTrajectory.AdjustOriginOfProjectileFiredByPlayer(ray, owner as Player);
                Vector3 dir = ray.direction;
                var G = new Vector3(0, -UnityEngine.Physics.gravity.magnitude, 0);
                int i = 0;
                while (t < TTL)
                {
                    t += t < 1f ? 0.02f : 0.1f;
                    i++;
                }

                t = 0f;
                i = 0;

                var segmentRay = new Ray(origin, dir);
                var previousPoint = origin;
                while (t < TTL)
                {
                    // Speed depends on how long the bow has been drawn, in real time since
                    // startTime, so the predicted arc lengthens as the draw continues.
                    var speed = ProjectileTrajectory.ComputeProjectileSpeed(archeryweapon, YTime.Real - startTime);
                    var lastPoint = origin + dir * speed * t + 0.5f * t * t * G;
                    segmentRay.origin = previousPoint;
                    var segment = lastPoint - previousPoint;
                    segmentRay.direction = segment;

                    RaycastHit hit;
					if (Physics.Raycast(segmentRay, out hit, segment.magnitude))
                    {
						Projector projector = hitPointObject.GetComponent<Projector>();
						projector.transform.position = hit.point + hit.normal;
                        projector.transform.rotation = Quaternion.LookRotation(-hit.normal);
                        break;
                    }

                    previousPoint = lastPoint;
                    t += t < 1f ? 0.02f : 0.1f;
                    i++;
                }

                yield return YieldersUtil.EndOfFrame;
            }
        }
    }
}
