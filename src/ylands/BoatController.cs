/*
 * Simulates a boat as a Rigidbody floating on the water heightfield. FixedUpdate runs
 * UpdateBoatPhysics with zero power while nobody controls the boat. ExecuteCommand runs it after
 * ProcessInput has turned the command's flags into a steering angle and power. Each pass
 * stabilizes, applies thrust, steering, speed cap and side drag, emits wake waves, then adds
 * per-buoy buoyancy. Speed, speed ratio and the reversing flag from handling feed the later steps
 * and the next ProcessInput.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using UnityEngine;
using ylands.mp;

namespace ylands
{
    public class BoatController : VehicleController {
        [Header("Floating")]
        public GameObject Buoys;
        /// <summary>
        /// Downward offset of every buoy sample point; UpdateHandling lerps it from WaterLevelIdle
        /// to WaterLevelFullSpeed by speed ratio.
        /// </summary>
        private float _waterLevel = 0;
        public float WaterLevelIdle = 1.0f;
        public float WaterLevelFullSpeed = 1.0f;
        public float Buoyancy = 3.0f;
        public float BuoyancyDamping = 0.5f;

        public float LinearDamping = 1.0f;
        public float AngularDamping = 1.0f;
        public float SideDrag = 6.0f;

        public float WaveScale = 1.0f;

        public bool OverrideCenterOfMass = false;
        public Vector3 CenterOfMassOverride = Vector3.zero;


        [Header("Wave Generator")] 
        public GameObject WaveGenerator;
        public float WaveGeneratorSpeedThreshold = 1.0f;
        public float WaveGeneratorDistanceThreshold = 0.5f;
        /// <summary>
        /// Position of the last emitted wake wave; a new wave needs the generator to have moved
        /// farther than WaveGeneratorDistanceThreshold from here.
        /// </summary>
        private Vector3 _lastWavePosition = new Vector3(1000, 1000, 1000);
        public int WaveRadius = 2;
        public int WaveForce = 15;
        /// <summary>
        /// Set when the generator was found above the surface. The next submerged check then emits
        /// an impact wave scaled by velocity instead of a normal wake.
        /// </summary>
        bool _waterImpact = false;
        public int ImpactWaveForce = 15;

        /// <summary>
        /// Scales wave heights in buoyancy: 0 while anchored, so the boat floats on a flat plane;
        /// otherwise WaveScale.
        /// </summary>
        private float _currentWaveScale = 1.0f;

        public bool WindPowered;
        /// <summary>
        /// Recomputed only for wind-powered boats, yet it always caps speed in UpdateHandling, so
        /// other boats keep 1.
        /// </summary>
        public float _windFactor = 1;

        public GameObject Propulsion;
        [Header("Handling")] 
        public float MaxEnginePower = 100f;
        public float MaxBrakingPower = 50f;
        public float MaxSteeringAngle = 30f;
        public GameObject Steering;
        public float SteeringForce = 1f;
        public float MaxSpeed = 10f;
        public GameObject Drag;
        private float _currentSteeringAngle = 0f;
        private float _currentPower = 0f;
        private float _speed;
        private float _speedRatio;
        /// <summary>
        /// Stepped power level, clamped to -2..2 after ProcessInput and mapped to
        /// SpeedCategoryIndex 0..4.
        /// </summary>
        private int _powerType = 0;

        [Header("Debug")] 
        public float DebugSphereRadius = 0.1f;
        public float DebugForceScale = 1f;
        public bool DebugMode = true;

        private List<Buoy> _samplePoints;
        private Rigidbody _rigidBody;

        private bool _reversing = false;
        
        /// <summary>
        /// Power multipliers for sailing straight into the wind and straight with it.
        /// </summary>
        private const float _upwindPowerFactor = 0.66f;
        private const float _downwindPowerFactor = 1.0f;
        private bool _isSinking;

        /// <summary>
        /// Collects only children that carry a Buoy and makes this controller their owner. It then
        /// lines up Drag (x, z) and Propulsion (x) with the center of mass, so their forces add no
        /// sideways lever arm.
        /// </summary>
        private void Start() {
            _rigidBody = GetComponent<Rigidbody>();
            _samplePoints = new List<Buoy>(Buoys.transform.childCount);
            for (int i = 0; i < Buoys.transform.childCount; i++) {
                Buoy buoy = Buoys.transform.GetChild(i).GetComponent<Buoy>();
                if (buoy != null) {
                    buoy.Owner = this;
                    _samplePoints.Add(buoy);
                }
            }

            _currentWaveScale = WaveScale;

            // Must precede the alignment below, which reads the center of mass.
            if (OverrideCenterOfMass) {
                _rigidBody.centerOfMass = CenterOfMassOverride;
            }

            if (Drag) {
                Vector3 p = Drag.transform.localPosition;
                p.x = _rigidBody.centerOfMass.x;
                p.z = _rigidBody.centerOfMass.z;
                Drag.transform.localPosition = p;
            }

            if (Propulsion) {
                Vector3 p = Propulsion.transform.localPosition;
                p.x = _rigidBody.centerOfMass.x;
                Propulsion.transform.localPosition = p;
            }
        }

        private void FixedUpdate() {
            // A controlled boat is stepped by ExecuteCommand instead. Uncontrolled it drifts with
            // zero power, though its last steering angle still applies.
            if (entity.isControlled) {
                return;
            }
            _currentPower = 0;
            _powerType = 0;
            UpdateBoatPhysics(CSingleton<WaterSimulationTime>.Instance.CurrentTime);
        }

        /// <summary>
        /// The result is filled before simulating, so it holds the pre-step state. The input token
        /// must be a CmdOnlyMotion, or the field access throws.
        /// </summary>
        public override void ExecuteCommand(Bolt.Command cmd, bool resetState) {
            global::VehicleCommand command         = (global::VehicleCommand) cmd;
            FillCommandResult(command.Result, _vehicle, _vehicle);
            CmdOnlyMotion    commandMotion = command.Input.Token as CmdOnlyMotion;
            
            float simTime;
            // Uses the shared water clock when bypassing; otherwise it uses the wave time carried
            // by the command, so replays sample the same waves.
            if (CSingleton<WaterSimulationTime>.Instance.BypassMovementInstructionTime) {
                simTime = CSingleton<WaterSimulationTime>.Instance.CurrentTime;
            } else {
                simTime = commandMotion.MovementInput.WaveSimulationTime;   
            }

            
            ProcessInput(commandMotion.MovementInput);
            UpdateBoatPhysics(simTime);
            

            // Only on first execution, so replays do not reapply aim.
            if (command.IsFirstExecution && _vehicle.ControllingPlayer != null) {
                Player player = _vehicle.ControllingPlayer;
                global::IPlayerState playerState = player.BoltScript ? player.BoltScript.GetState<global::IPlayerState>() : null;
                PlayerController.SetAimVectorFromInput(ref commandMotion.MovementInput, _vehicle.ControllingPlayer, playerState);
            }
            
            // On master, an invalid post-step position rolls the vehicle back to the pre-step
            // result and stops. An exception in the check is logged and the position counts as
            // valid.
            if (g.IsMaster) {
                bool validPosition = true;
                try {
                    validPosition = PlayerController.IsValidPosition(_vehicle, command.Result.Position, true);
                } catch (Exception e) {
                    Debug.LogError("Exception in ExecutePlayerCommand.ClampPosition");
                    Debug.LogException(e);
                }
                if (!validPosition) {
                    ApplyCommandResult(_vehicle, command.Result);
                    return;
                }
            }

            _vehicle._LoadDataFromTransform();
            FillCommandResult(command.Result, _vehicle, _vehicle);
        }

        

        /// <summary>
        /// Holding LEFT adds MaxSteeringAngle*dt*6, e.g. 30*0.02*6 = 3.6 degrees per call; RIGHT
        /// subtracts the same. With neither key held, the angle shrinks by 5% per call and snaps to
        /// 0 below 1 degree. Facing x becomes -angle/max, so full left gives -1.
        /// </summary>
        private void ProcessInput(MovementInstructions movementInstructions) {

            SailBoatScript   script = _vehicle.Script as SailBoatScript;
            Boat boat = _vehicle as Boat;
            if (movementInstructions[MovementFlag.LEFT]) {
                _currentSteeringAngle += MaxSteeringAngle * movementInstructions.TimeDelta * 6f;
            } else {
                if (movementInstructions[MovementFlag.RIGHT]) {
                    _currentSteeringAngle -= MaxSteeringAngle * movementInstructions.TimeDelta * 6f;
                } else {
                    _currentSteeringAngle *= 0.95f;
                    if (Mathf.Abs(_currentSteeringAngle) < 1f) {
                        _currentSteeringAngle = 0;
                    }
                }
            }

            boat.ControllingPlayer.FacingRelativeTravelVelocity.x = boat.FacingDirection.x = -1 * (_currentSteeringAngle / MaxSteeringAngle);

            bool stateHasChanged = false;

            // Without a rudder object, power follows held keys directly: FORWARD gives 2, BACK -2,
            // none 0, and the state counts as changed on every call. With a rudder, _powerType
            // persists and only MOUNT_FASTER/MOUNT_SLOWER step it.
            if (Steering == null) {
                _powerType = 0;
                stateHasChanged = true;
                if (movementInstructions[MovementFlag.FORWARD]) {
                    _powerType = 2;
                } else if (movementInstructions[MovementFlag.BACK]) {
                    _powerType = -2;
                }
            }
            
            // FASTER is checked first, so it wins when both flags arrive. Stepping 0→1 raises the
            // sails and 1→0 lowers them. Stepping happens before the clamp, so at 2 a FASTER press
            // gives 3, index 4, and is then clamped back to 2.
            if (movementInstructions[MovementFlag.MOUNT_FASTER]) {
                _powerType++;
                if (_powerType == 1) {
                    if (script) {
                        script.SetSails(true);
                    }
                }

                stateHasChanged = true;
            } else {
                if (movementInstructions[MovementFlag.MOUNT_SLOWER]) {
                    _powerType--;
                    if (_powerType == 0) {
                        if (script) {
                            script.SetSails(false);
                        }
                    }
                    stateHasChanged = true;
                }
            }

            if (stateHasChanged) {
                _vehicle.Script.Motion.SpeedCategoryIndex = Mathf.Clamp(_powerType, -2, 2) + 2;
                (_vehicle as Boat).OnSailSpeedChange();
            }

            _powerType = Mathf.Clamp(_powerType, -2 , 2);
            _currentPower = 0;
            // While anchored, power stays 0 but steering still updates.
            if (!boat.IsAnchored) {
                if (_powerType > 0) {
                    // With MaxEnginePower 100, level 1 gives 50 and level 2 gives 100; with
                    // MaxBrakingPower 50, level -1 gives -25.
                    _currentPower = _powerType * MaxEnginePower / 2;
                }
                if (_powerType < 0) {
                    _currentPower = _powerType * MaxBrakingPower / 2;
                }
                _currentPower = Mathf.Clamp(_currentPower, -MaxBrakingPower, MaxEnginePower);
                _currentPower = UpdateMastCountPowerAffection(boat, _currentPower);
            }

            _currentSteeringAngle = Mathf.Clamp(_currentSteeringAngle, -MaxSteeringAngle, MaxSteeringAngle);
            boat.ControllingPlayer.FacingRelativeTravelVelocity.y = _powerType;
        }

        /// <summary>
        /// Mast scaling applies when the dictionary is non-empty and the prototype's limit is
        /// non-zero. It then needs a MAST key, or the indexer throws. Power is multiplied by
        /// min(masts, limit)/limit: 2 masts, limit 3, power 100 gives about 66.7.
        /// </summary>
        private float UpdateMastCountPowerAffection(Boat boat, float power) {
            if (boat.MandatoryParts != null && boat.MandatoryParts.Count > 0 &&
                boat.Prototype.MaxMastCountAffectingSpeed != 0) {
                int mastCount = boat.MandatoryParts[BoatPrototype.Boat_Part.MAST];
                mastCount = Mathf.Min(mastCount, boat.Prototype.MaxMastCountAffectingSpeed);
                mastCount = Mathf.Max(0, mastCount);
                power *= (float) mastCount / boat.Prototype.MaxMastCountAffectingSpeed;
            }

            if (WindPowered) {
                Vector2 heading = new Vector2(transform.forward.x, transform.forward.z);
                // The dot product of wind and heading (-1..1) maps to 0..1, then lerps to 0.66..1.
                // A crosswind gives 0.5 and then 0.83. _reversing and _currentPower come from the
                // previous step here, because _currentPower is assigned only after this returns.
                _windFactor = Vector2.Dot(CSingleton<WindManager>.Instance.Direction, heading.normalized) * 0.5f + 0.5f;
                //Always full power backwards
                if (_reversing && _currentPower < 0) {
                    _windFactor = 1;
                }

                _windFactor = Mathf.Lerp(_upwindPowerFactor, _downwindPowerFactor, _windFactor);
                power *= _windFactor;
            }

            return power;
        }

        /// <summary>
        /// Emits no wake while reversing. Emission needs speed above the threshold and enough
        /// distance since the last wave. A submerged generator emits a wake of
        /// (speedRatio+0.0001)^2*WaveForce, e.g. ratio 0.5 and force 15 give about 3.75. An emerged
        /// generator only sets the impact flag and keeps the old position, so the check repeats
        /// next step.
        /// </summary>
        private void UpdateWaveGenerator(float waterSimTime) {

            if (WaveGenerator == null) {
                return;
            }

            if (_reversing) {
                return;
            }

            if (_rigidBody.velocity.magnitude > WaveGeneratorSpeedThreshold) {
                float d = (WaveGenerator.transform.position - _lastWavePosition).magnitude;
                if (d > WaveGeneratorDistanceThreshold) {
                    float h = WaterManager.Instance.GetWaveHeight(WaveGenerator.transform.position, waterSimTime);
                    if (h > WaveGenerator.transform.position.y) {
                        if (_waterImpact) {
                            WaterManager.Instance.AddExternalForce(transform.position + _rigidBody.centerOfMass, WaveRadius, ImpactWaveForce * _rigidBody.velocity.magnitude);
                        } else {
                            WaterManager.Instance.AddExternalForce(WaveGenerator.transform.position, WaveRadius, (float) Math.Pow(_speedRatio + 0.0001f, 2) * WaveForce);
                        }
                        _lastWavePosition = WaveGenerator.transform.position;
                        _waterImpact = false;
                    } else {
                        _waterImpact = true;
                    }
                }
            }
        }

        private void UpdateHandling(float waterSimTime) {

            _rigidBody.drag = LinearDamping;
            _rigidBody.angularDrag = AngularDamping;

            Vector3 currentDirection = new Vector3(transform.forward.x, 0f, transform.forward.z).normalized;
            Vector3 projectedVelocity = new Vector3(_rigidBody.velocity.x, 0f, _rigidBody.velocity.z);

            // Update speed and speed ratio
            _speed = projectedVelocity.magnitude;
            _speedRatio = Mathf.Clamp01(_speed / MaxSpeed);

            // Check if we're driving forward or reversing
            _reversing = (Vector3.Dot(currentDirection, projectedVelocity) < 0f) ? true : false;

            // Forward force
            Vector3 force = currentDirection * _currentPower;
            if (Propulsion) {
                _rigidBody.AddForceAtPosition(force, Propulsion.transform.position);
            } else {
                _rigidBody.AddForce(force);
            }

            // Steering force
            if (Steering) {
                // Below speed 0.3 the rudder exerts nothing. Above it, the rudder turns to the
                // steering angle, and the force is the velocity component along the rudder's right
                // axis, pushed along the boat's left at the rudder.
                if (_speed > 0.3f) {
                    Steering.transform.localEulerAngles = new Vector3(0, _currentSteeringAngle, 0);
                    Vector3 steeringDirection = new Vector3(Steering.transform.right.x, 0, Steering.transform.right.z).normalized;
                    float dotSteering = Vector3.Dot(steeringDirection, projectedVelocity);
                    Vector3 sforce = dotSteering * -transform.right * SteeringForce;
                    _rigidBody.AddForceAtPosition(sforce, Steering.transform.position);
                }
            } else {
                // Without a rudder, yaw torque is used, its sign flipped while reversing under
                // negative power.
                if (_reversing && _currentPower < 0) {
                    _rigidBody.AddRelativeTorque(0f, SteeringForce * _currentSteeringAngle, 0f);
                } else {
                    _rigidBody.AddRelativeTorque(0f, -SteeringForce * _currentSteeringAngle, 0f);
                }
            }

            // Limit the boat speed
            _rigidBody.velocity = Mathf.Min(_rigidBody.velocity.magnitude, MaxSpeed * _windFactor) * _rigidBody.velocity.normalized;

            // Plow water
            if (WaveGenerator != null && WaterManager.Instance.GetWaveHeight(WaveGenerator.transform.position, waterSimTime) > WaveGenerator.transform.position.y) {
                float dotSide = Vector3.Dot(transform.right, _rigidBody.velocity.normalized);
                Vector3 smoothSpeed = Vector3.Lerp(-transform.right * _rigidBody.velocity.magnitude * dotSide, -_rigidBody.velocity * Mathf.Abs(dotSide), 0.5f);
                Vector3 sideForce = smoothSpeed * SideDrag;
                _rigidBody.AddForceAtPosition(sideForce, Drag.transform.position);
            }

            // Calculate water level and move objects
            _waterLevel = Mathf.Lerp(WaterLevelIdle, WaterLevelFullSpeed, _speedRatio);
            // Motion state for the script: counted as moving above speed 0.7.
            _vehicle.Script.Motion.bMoving = _speed > 0.7;
            _vehicle.Script.Motion.Velocity = _rigidBody.velocity;
            _vehicle._LoadDataFromTransform();
        }

        private void UpdateBuoyancy (float waterSimTime) {
            // Each buoy gets 1/N of the force, so the total does not grow with buoy count. With no
            // buoys the loop never runs.
            float forceFactor = 1.0f / _samplePoints.Count;
            for (int i = 0; i < _samplePoints.Count; i++) {
                Vector3 up = Vector3.up;
                Vector3 actionPoint = _samplePoints[i].transform.position;
                Vector3 pos = actionPoint;
                pos.y -= _waterLevel;
                Vector3 upPosition = pos;
                Vector3 upNormal = Vector3.up;

                //Heightfield
                float waterHeight = WaterManager.Instance.GetWaveHeight(pos, waterSimTime);
                // The wave height is taken relative to the water plane, scaled, then re-offset. At
                // scale 0 (anchored) the surface is the flat plane.
                waterHeight = waterHeight - WaterManager.Instance.WaterPlaneOffset;
                upPosition.y = (float)waterHeight * _currentWaveScale + WaterManager.Instance.WaterPlaneOffset;

                //Compute the buoy height
                float waveHeight = Vector3.Dot(up, upPosition - pos);
                Vector3 buoyantForce = Buoyancy * waveHeight * upNormal * _samplePoints[i].BuoyancyScale;

                //Compute the velocity using position deltas
                Vector3 velocity = _samplePoints[i].GetVelocityAndUpdatePosition();
                Vector3 dampingForce = -velocity * BuoyancyDamping;
                Vector3 buoyantForce2 = Vector3.zero;

                //Apply forces, or nothing
                bool submerged = true;
                // Only submerged buoys get lift plus velocity damping; emerged ones get no force.
                if (upPosition.y > pos.y) {
                    buoyantForce += dampingForce + buoyantForce2;
                } else {
                    submerged = false;
                    buoyantForce = buoyantForce2;
                }

                buoyantForce = buoyantForce * forceFactor;
                _rigidBody.AddForceAtPosition(buoyantForce, actionPoint);

                //Update particles
                _samplePoints[i].UpdateParticleSystem(submerged, _speed, _speedRatio, _reversing);
            }
        }

        /// <summary>
        /// Stabilizing runs first so buoyancy sees the current wave scale. Handling runs before the
        /// wave generator so _reversing and _speedRatio are fresh.
        /// </summary>
        private void UpdateBoatPhysics(float waterSimTime) {
            Boat b = _vehicle as Boat;
            StabilizeShip(b.IsAnchored);
            UpdateHandling(waterSimTime);
            UpdateWaveGenerator(waterSimTime);
            UpdateBuoyancy(waterSimTime);
            
            if (b.HP == 0) {
                Sink();
            }
            b._LoadDataFromTransform();
        }

        public void StabilizeShip(bool stabilize) {
            if (stabilize) {
                _currentWaveScale = 0f;
            }
            else {
                _currentWaveScale = WaveScale;
            }
        }

        public void Sink() {
            // The flag keeps the coroutine single while UpdateBoatPhysics keeps calling Sink each
            // step at zero HP.
            if (!_isSinking) {
                _isSinking = true;
                StartCoroutine(UpdateSinking());                
            }
        }

        /// <summary>
        /// The first two buoys sink at a random rate of 0.01–0.05, the rest at 0.03–0.04. Every
        /// buoy updates each frame for 120 seconds of unpaused real time; then the boat becomes a
        /// wreck.
        /// </summary>
        private IEnumerator UpdateSinking() {
            for (int i = 0; i < _samplePoints.Count; i++) {
                if (i == 0 || i == 1) {
                    _samplePoints[i].StartSinking(UnityEngine.Random.Range(0.01f, 0.05f));
                }
                else {
                    _samplePoints[i].StartSinking(UnityEngine.Random.Range(0.03f, 0.04f));
                }
            }

            float startTime = YTime.UnpausedReal;
            while (YTime.UnpausedReal <= startTime + 120f) {
                for (int i = 0; i < _samplePoints.Count; i++) {
                    _samplePoints[i].UpdateSinking();
                }
                yield return null;
            }

            Boat b = _vehicle as Boat;
            b.ExchangeForShipWreck();
        }

        /// <summary>
        /// Zeroes thrust only until the next ProcessInput or FixedUpdate sets it again.
        /// </summary>
        internal void Stop() {
            _currentPower = 0;
        }
    }
}
