/*
 * Drives a camera that sits on a controlled machine's camera-position transform and, instead of
 * turning itself, turns the machine's own X and Y transforms within a limit around a reference
 * rotation. Activate captures that reference, Rotate clamps against it, and Deactivate saves the
 * offset from it back on the machine so the next Activate rebuilds the same reference. Every
 * LateUpdate hides entities lying between the machine and the camera. Unless the sky view is up,
 * it then decides whether first-person mode must be forced and snaps the camera to the machine's
 * transform. The shared _lookAtSky flag makes LateUpdate and Rotate skip their work while the sky
 * view is up.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using ExitGames.Client.Photon;
using g = ylands.gui.g;
using LitJson;
using ylands;
using ylands.gui;
using static ylands.gui.g;
using Ionic.Zlib;
using TerrainEngine;

namespace ylands
{
    public class CCameraRotation : CCamera
    {
        /// <summary>
        /// Almost every member dereferences this without a null check, so it must be assigned
        /// before activation or any frame update.
        /// </summary>
        Machine _controlledMachine;

        /// <summary>
        /// Pitch is written to the X transform and yaw to the Y transform; each is read only when
        /// the machine's facet allows that axis.
        /// </summary>
        Transform _xTransformToRotate;
        Transform _yTransformToRotate;

        /// <summary>
        /// References the clamp window is centred on, built in Activate from the current rotation
        /// plus the machine's stored modifier.
        /// </summary>
        Quaternion _xOriginalRotation;
        Quaternion _yOriginalRotation;

        public Transform XTransformToRotate { get { return _xTransformToRotate; } set { _xTransformToRotate = value; } }
        public Transform YTransformToRotate { get { return _yTransformToRotate; } set { _yTransformToRotate = value; } }
        public Machine ControlledMachine { get { return _controlledMachine; } set { _controlledMachine = value; } }

        Vector3 _prevPosition;
        Quaternion _prevRotation;

        public override bool ShowReticle
        {
            get
            {
                // Reticle visibility is decided by the machine, not by this camera.
                return _controlledMachine.ShowReticle;
            }
        }

        public override void RefreshReticle()
        {
            gui.g.YCanvasGUI.ReticleShown = ShowReticle;
        }

        public override CCameraManager.ECameraType GetCameraType()
        {
            return CCameraManager.ECameraType.Rotation;
        }

        protected void LateUpdate()
        {
            base.LateUpdate();

            // Visibility runs before the sky check, so hidden entities are cleared and re-hidden
            // every frame even in the sky view.
            CheckVisibility();

            if (_lookAtSky)
            {
                return;
            }

            ForceFPSModeIfNeeded();

            // The camera keeps no pose of its own here; each frame it is overwritten from the
            // machine's camera-position transform.
            transform.position = ControlledMachine.GetCameraPositionTransform(false).position;
            transform.rotation = ControlledMachine.GetCameraPositionTransform(false).rotation;
        }

        void ForceFPSModeIfNeeded()
        {
            WorldEngine engine = g.World.Engine;

            VoxelRaycastHit voxelRaycastHit = new VoxelRaycastHit();
            // Short 0.5-unit terrain probes to the left and right of the camera position; terrain
            // that close on either side forces first-person mode.
            if (!TerrainRaycaster.Raycast(engine, ControlledMachine.GetCameraPositionTransform(true).position, -ControlledMachine.GetCameraPositionTransform(true).right, 0.5f, ref voxelRaycastHit, 0.2f, false, -1f) &&
                !TerrainRaycaster.Raycast(engine, ControlledMachine.GetCameraPositionTransform(true).position, ControlledMachine.GetCameraPositionTransform(true).right, 0.5f, ref voxelRaycastHit, 0.2f, false, -1f))
            {
                // No nearby terrain, so start unforced and test the line of sight from just above
                // the machine's origin to the camera.
                g.MachineOperatingMode.ForceFPS = false;
				           
                RaycastHit hit;
				// When the first hit is the machine's own object, its layer is moved to
				// LayerDefault for a second linecast, whose result alone decides ForceFPS; the
				// original layer is restored right after.
				if (Physics.Linecast ((ControlledMachine.Entity.Transform.position + Vector3.up * 0.5f), (ControlledMachine.GetCameraPositionTransform (true).position), out hit, g.Constant.LayerTerrainOrBuildingMask) && hit.collider.gameObject && hit.collider.gameObject == ControlledMachine.Entity.Transform.gameObject) {
					int originalLayer = ControlledMachine.Entity.Transform.gameObject.layer;
					ControlledMachine.Entity.Transform.gameObject.layer = g.Constant.LayerDefault;
                	if (Physics.Linecast((ControlledMachine.Entity.Transform.position + Vector3.up * 0.5f), (ControlledMachine.GetCameraPositionTransform(true).position), out hit, g.Constant.LayerTerrainOrBuildingMask))
					{
						g.MachineOperatingMode.ForceFPS = true;
					} else {
						g.MachineOperatingMode.ForceFPS = false;
								
					}
					ControlledMachine.Entity.Transform.gameObject.layer = originalLayer;
				} else if (hit.collider != null) {
					g.MachineOperatingMode.ForceFPS = true;
				}
            }
            else
            {
                g.MachineOperatingMode.ForceFPS = true;
            }
        }

        void CheckVisibility()
        {
            ClearHiddenObjects();
            List<Entity> dontHideEntitiesList = ControlledMachine.DontHideEntitiesList();

            // A 2-unit-radius sphere is swept from the machine toward the camera for a fixed 20
            // units, with terrain and building layers masked out.
            RaycastHit[] hit = Physics.SphereCastAll(_controlledMachine.Entity.GO.transform.position, 2f, transform.position - _controlledMachine.Entity.GO.transform.position, 20f, ~g.Constant.LayerTerrainOrBuildingMask);

            foreach (RaycastHit rh in hit)
            {
                // Hits on the player's hierarchy, on this camera and on the machine's own
                // hierarchy are never hidden; nothing is hidden while g.Player is null.
                if (g.Player != null && rh.transform != null && !rh.transform.IsChildOf(g.Player.Transform) && rh.transform != m_Transform && !rh.transform.IsChildOf(ControlledMachine.Entity.Transform))
                {
                    // Entities the machine asks to keep visible are exempt; the component lookup
                    // is skipped when that list is empty.
                    if (dontHideEntitiesList.Count > 0)
                    {
                        CEntityScript entityScript = rh.transform.GetComponent<CEntityScript>();

                        if (entityScript != null && dontHideEntitiesList.Contains(entityScript.Entity))
                        {
                            continue;
                        }
                    }

                    HideEntity(rh);
                }
            }
        }

        /// <summary>
        /// Vertical input (angleDelta.y) pitches the X transform and horizontal input
        /// (angleDelta.x) yaws the Y transform, each scaled by 0.2 and clamped around the reference
        /// from Activate.
        /// </summary>
        public override void Rotate(Vector3 angleDelta, bool isUserInput = true, bool ignoreCameraInvert = false)
        {
            if (_lookAtSky)
            {
                return;
            }

            if (angleDelta != Vector3.zero)
            {                
                base.Rotate(angleDelta, isUserInput, ignoreCameraInvert);

                // The vertical sign is flipped unless the FPS invert setting is on, and always
                // flipped when ignoreCameraInvert is true.
                if (!CGameSettings.ControlsCameraInvertFPS || ignoreCameraInvert)
                {
                    angleDelta.y = angleDelta.y * -1;
                }
                
                if (_controlledMachine.Facet.CanBeXRotated)
                {
                    Quaternion currentRot = XTransformToRotate.rotation;
                    // eulerAngles gives 0..360; the added step can push the sum just outside that
                    // range before clamping.
                    Vector3 result = currentRot.eulerAngles + new Vector3(angleDelta.y * 0.2f, 0, 0);
                    result = new Vector3(GetClampedRotation(result.x, _controlledMachine.Facet.xRotationLimit, _xOriginalRotation.eulerAngles.x) , result.y, result.z);                    
                    XTransformToRotate.rotation = Quaternion.Euler(result);
                }

                if (_controlledMachine.Facet.CanBeYRotated)
                {
                    Quaternion currentRot = YTransformToRotate.rotation;
                    Vector3 result = currentRot.eulerAngles + new Vector3(0, angleDelta.x * 0.2f, 0);
                    result = new Vector3(result.x, GetClampedRotation(result.y, _controlledMachine.Facet.yRotationLimit, _yOriginalRotation.eulerAngles.y), result.z);
                    YTransformToRotate.rotation = Quaternion.Euler(result);
                }
            }
        }


        /// <summary>
        /// Builds the window original±rotationLimit and wraps its ends into 0..360; a min of
        /// exactly 0 becomes 360. For example, original 10 with limit 30 gives min -20→340 and max
        /// 40, so min exceeds max and the range is flagged as wrapped.
        /// </summary>
        float GetClampedRotation(float angle, float rotationLimit, float original)
        {
            float min = original - rotationLimit;
            float max = original + rotationLimit;
            bool isTranslationNecessary = false;

            if (min <= 0)
            {
                min = min + 360;
            }

            if (max >= 360)
            {
                max = max - 360;
            }

            if (min > max)
            {
                isTranslationNecessary = true;
            }

            return ClampAngle(angle, min, max, isTranslationNecessary);

        }

        /// <summary>
        /// Plain case holds the angle to [min, max]: with min 60 and max 120, angle 50 returns 60.
        /// Wrapped case treats only angles strictly between max and min as outside and snaps them
        /// to the nearer bound: with min 340 and max 40, angle 100 compares 240 with 60 and returns
        /// 40, while angle 300 compares 40 with 260 and returns 340.
        /// </summary>
        float ClampAngle(float angle, float min, float max, bool isTranslationNecessary)
        {
            if (isTranslationNecessary == false)
            {
                if (angle < min)
                {
                    return min;
                }
                else if (angle > max)
                {
                    return max;
                }
            }
            else
            {
                if (angle > max && angle < min)
                {
                    if (min - angle > angle - max)
                    {
                        return max;
                    }
                    else
                    {
                        return min;
                    }
                }
            }

            return angle;
        }

        public override void Activate(bool forceInit = false)
        {
            // forceInit is not passed on; the base is always activated with false.
            base.Activate(false);

            transform.position = Manager.TrackedTransform.position;
            Vector3 viewRot = Manager.TrackedTransform.rotation.eulerAngles;
            // Position, pitch and yaw come from the tracked transform, while roll is carried over
            // from the currently active camera.
            viewRot.z = g.CameraMgr.activeCamera.transform.rotation.eulerAngles.z;
            transform.rotation = Quaternion.Euler(viewRot);

            if (_controlledMachine.Facet.CanBeXRotated)
            {
                // Adding the modifier saved by Deactivate keeps the reference stable across
                // sessions: reference 0 and a turn to 20 store -20 on exit, so the next Activate
                // reads 20 and rebuilds 0.
                _xOriginalRotation = XTransformToRotate.rotation;
                Vector3 result = XTransformToRotate.rotation.eulerAngles;
                result.x += ControlledMachine.CurrentXRotationModifier;
                _xOriginalRotation = Quaternion.Euler(result);
            }

            if (_controlledMachine.Facet.CanBeYRotated)
            {
                _yOriginalRotation = YTransformToRotate.rotation;
                Vector3 result = YTransformToRotate.rotation.eulerAngles;
                result.y += ControlledMachine.CurrentYRotationModifier;
                _yOriginalRotation = Quaternion.Euler(result);
            }

            // Run once here so ForceFPS is already set before the first LateUpdate.
            ForceFPSModeIfNeeded();

            // Cleared after base activation so an earlier sky view no longer suspends following
            // and rotation.
            _lookAtSky = false;
        }

        public override void Deactivate()
        {
            // Roll is zeroed here, since Activate copies the active camera's roll.
            transform.rotation = Quaternion.Euler(new Vector3(transform.eulerAngles.x, transform.eulerAngles.y, 0));

            if (_controlledMachine.Facet.CanBeXRotated)
            {
                // Stores the reference minus the current angle, which Activate adds back.
                ControlledMachine.CurrentXRotationModifier = -(XTransformToRotate.eulerAngles.x - _xOriginalRotation.eulerAngles.x);
            }

            if (_controlledMachine.Facet.CanBeYRotated)
            {
                ControlledMachine.CurrentYRotationModifier = -(YTransformToRotate.eulerAngles.y - _yOriginalRotation.eulerAngles.y);
            }

            // Per-frame side effects, the hidden entities and forced first-person, are undone
            // before the base deactivation.
            ClearHiddenObjects();

            g.MachineOperatingMode.ForceFPS = false;

            base.Deactivate();
        }

        protected override void EnableListener(bool enable)
        {
			transform.GetComponent<AudioListener>().enabled = enable;
        }

        /// <summary>
        /// Places the camera high above the world origin pitched straight up; while _lookAtSky
        /// holds, LateUpdate and Rotate return early and leave this pose alone.
        /// </summary>
        public override void LookAtSky()
        {
            base.LookAtSky();
            transform.position = new Vector3(0, 550, 0);
            transform.eulerAngles = new Vector3(-90, 0, 0);
        }
    }
}
