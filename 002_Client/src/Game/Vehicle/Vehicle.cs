/*
 * Wraps one pooled vehicle object loaded from the Suv prefab. The constructor finds its parts,
 * sounds, seats and body pieces once, and Reset reuses the same object for each new id. Update
 * runs every frame and turns the packed Controls into motor, brake and steering values on each
 * wheel pair. Seat 1 is the driver: when it is empty and the vehicle stands still, the vehicle is
 * frozen as kinematic with its wheel colliders off. Harder collisions are reported to the
 * VehicleManager, and while this client simulates the vehicle it deals periodic crush damage
 * around its damage points.
 */
using Client.Game.Buffs;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Vehicle
{
	internal class Vehicle
	{
		private readonly VehicleManager vehicleManager;

		internal readonly GameObject gameObject;
		internal readonly Rigidbody rigidBody;
		internal readonly Transform center;
		internal readonly Transform[] damagePoints;
		private readonly VehicleWheelPair[] wheelPairs;
		internal readonly GameObject headlights;
		
		private readonly Seat[] seats;

		private readonly AudioSource engineAudioSource;
		private readonly AudioSource enterAudioSource;
		private readonly AudioSource exitAudioSource;
		private readonly AudioSource collisionAudioSource;

		public int MaxHealth {get; private set;}
		
		internal int Id { get; private set; }
		
		/// <summary>
		/// The setter only touches the rigidbody when the value changes; false makes the body
		/// kinematic so local physics no longer moves it.
		/// </summary>
		private bool isEnabledLocalSimulation = true;
		internal bool IsEnabledLocalSimulation
		{
			set
			{
				if (isEnabledLocalSimulation == value)
					return;
				isEnabledLocalSimulation = value;
				rigidBody.isKinematic = !isEnabledLocalSimulation;
			}
		}
		/// <summary>
		/// Update clears this after the vehicle has stood driverless and still for over two
		/// seconds; while false the rigidbody is kinematic, the wheel colliders are off and the
		/// wheel meshes are not repositioned.
		/// </summary>
		private bool collisionEnabled = true;

		internal int health;
		/// <summary>
		/// Seat 1 sits at index 0, so this is the same seat Update reads through GetSeat(1); zero
		/// means the seat is empty.
		/// </summary>
		internal int DriverId => seats[0].avatarId;
		internal bool Destroyed => health <= 0;
		
		private const float MaxMotorTorque = 1600f;
		private const float MaxBrakeTorque = 320000f;
		private const float Acceleration = 1000f;
		private const float Deceleration = 12000f;
		private const float MaxSteerAngle = 45f;
		private const float SteerSpeed = 155f;
		
		internal Controls controls;

		internal float motor;
		internal float steering;
		/// <summary>
		/// Collects frame time between crush-damage ticks; the interval is subtracted rather than
		/// zeroed so leftover time carries over.
		/// </summary>
		private float botCrushTimer;
		/// <summary>
		/// Holds the previous frame's driver id, which Update compares against to play the enter or
		/// exit sound once per change.
		/// </summary>
		private int lastDriverId;
		private float inactiveTime;
		private readonly VehicleBodyCreator[] bodies;

		internal Vehicle(VehicleManager vehicleManager)
		{
			this.vehicleManager = vehicleManager;
			var vehiclePrefab = Resources.Load<GameObject>("Prefabs/Vehicles/Suv");
			gameObject = Object.Instantiate(vehiclePrefab);

			engineAudioSource = gameObject.transform.Find<AudioSource>("EngineSound");
			enterAudioSource = gameObject.transform.Find<AudioSource>("EnterSound");
			exitAudioSource = gameObject.transform.Find<AudioSource>("ExitSound");
			collisionAudioSource = gameObject.transform.Find<AudioSource>("CollisionSound");

			rigidBody = gameObject.GetComponent<Rigidbody>();
			rigidBody.centerOfMass = gameObject.transform.Find("CenterOfMass").localPosition;
			
			center = gameObject.transform.Find("Center");

			var damagesTF = gameObject.transform.Find("DamagePoints");
			damagePoints = new Transform[damagesTF.childCount];
			for (var i = 0; i < damagePoints.Length; i++)
				damagePoints[i] = damagesTF.GetChild(i);

			wheelPairs = gameObject.GetComponents<VehicleWheelPair>();

			// Seats are found by name as Seat1, Seat2 and so on until the first missing number, so
			// the numbering must be contiguous. Seat ids start at 1, and GetSeat subtracts one to
			// index the array. A missing ExitN child leaves that seat's exitTransform null.
			var seatsList = new System.Collections.Generic.List<Seat>();
			var id = 1;
			Transform seatTransform;
			while ((seatTransform = gameObject.transform.Find(string.Format("Seat{0}", id))) != null)
			{
				seatsList.Add(new Seat(id, seatTransform, gameObject.transform.Find(string.Format("Exit{0}", id))));
				id++;
			}
			seats = seatsList.ToArray();
			
			bodies = gameObject.GetComponentsInChildren<VehicleBodyCreator>();
			foreach (var body in bodies)
				body.Init();

			var detector = gameObject.GetComponent<CollisionDetector>();
			detector.onCollision = OnCollision;
			
			headlights = gameObject.transform.Find("Light").gameObject;
			headlights.SetActive(false);
		}
		
		private void OnCollision(Collision collision)
		{
			var collisionMagnitude = collision.relativeVelocity.magnitude;

			// Contacts with a relative speed under 2 are ignored. Harder hits play the sound, zero
			// the motor torque so it has to build up again, and are forwarded through the
			// manager's collision event.
			if (collisionMagnitude < 2.0f)
				return;
			
			collisionAudioSource.Play();
			motor = 0.0f;
			
			vehicleManager.InvokeCollisionEvent(this, collisionMagnitude);
		}

		internal void SetActive(bool active)
		{
			// Returns early when the object is already in the requested state, so body pieces are
			// toggled only on a real change.
			if (gameObject.activeSelf == active)
				return;
			
			gameObject.SetActive(active);
			
			foreach(var body in bodies)
				body.SetActive(active);
		}

		internal void Reset(int id, Vector3 position, Quaternion rotation, int healthOnSpawn)
		{
			Id = id;
			gameObject.name = string.Format("Vehicle ID: {0}", id);

			health = healthOnSpawn;
			// Maximum health is whatever the vehicle spawned with, so each reuse from the pool can
			// get a different maximum.
			MaxHealth = health;

			gameObject.transform.SetPositionAndRotation(position, rotation);

			// Clears inputs left over from the previous use of this pooled object.
			controls.throttle = 0;
			controls.steer = 0;
			controls.brake = false;
			
			headlights.SetActive(false);
			
			SetActive(true);
		}

		private void VisualizeWheel(VehicleWheelPair wheelPair)
		{
			if (!collisionEnabled)
				return;
			
			wheelPair.leftWheel.GetWorldPose(out var pos, out var quat);
			wheelPair.leftWheelMesh.transform.position = pos;
			wheelPair.leftWheelMesh.transform.rotation = quat;

			wheelPair.rightWheel.GetWorldPose(out pos, out quat);
			wheelPair.rightWheelMesh.transform.position = pos;
			wheelPair.rightWheelMesh.transform.rotation = quat;
		}

		internal void Update()
		{
			// With no driver, throttle and steer are forced to zero and the brake is held, so an
			// empty vehicle brakes to a stop.
			var driverId = GetSeat(1).avatarId;
			if (driverId == 0)
			{
				controls.throttle = 0;
				controls.steer = 0;
				controls.brake = true;
			}

			var velocitySqr = rigidBody.velocity.sqrMagnitude;
			// 0.01 is a squared speed, so anything below 0.1 units per second counts as standing
			// still.
			if (driverId == 0 && velocitySqr < 0.01f)
			{
				inactiveTime += Time.deltaTime;
				if (collisionEnabled && inactiveTime > 2.0f)
				{
					collisionEnabled = false;
					rigidBody.isKinematic = true;
					
					foreach(var wheelPair in wheelPairs)
					{
						wheelPair.leftWheel.enabled = false;
						wheelPair.rightWheel.enabled = false;
					}
				
					// Leaves the rest of Update, so no torque, steering or wheel pose work happens
					// while frozen. A driver, or speed above the threshold, unfreezes the vehicle
					// through the else branch on a later frame.
					return;
				}
			}
			else
			{
				inactiveTime = 0.0f;
				
				if (!collisionEnabled)
				{
					collisionEnabled = true;
					rigidBody.isKinematic = false;
					
					foreach(var wheelPair in wheelPairs)
					{
						wheelPair.leftWheel.enabled = true;
						wheelPair.rightWheel.enabled = true;
					}
				}
			}

			// The engine keeps running while there is a driver or while the speed is above 0.3
			// units per second (0.09 squared).
			if (driverId == 0 && velocitySqr < 0.09f)
			{
				engineAudioSource.Stop();
			}
			else
			{
				if (!engineAudioSource.isPlaying)
				{
					engineAudioSource.Play();
				}

				// Pitch rises with squared speed and saturates at 12 units per second. At 6 units
				// per second velocitySqr is 36, the factor is 0.25, and pitch is 0.1 + 0.9 × 0.25
				// = 0.325.
				engineAudioSource.pitch = Mathf.Lerp(0.1f, 1.0f, velocitySqr / 144.0f);
			}

			if (lastDriverId != driverId)
			{
				if (driverId == 0)
				{
					exitAudioSource.Play();
				}
				else
				{
					enterAudioSource.Play();
				}
			}

			lastDriverId = driverId;

			// Only the simulating client applies crush damage: the local driver, or every client
			// outside Normal mode.
			if (vehicleManager.gameManager.AvatarManager.LocalAvatarId == driverId || vehicleManager.gameManager.gameMode != GameManager.GameMode.Normal)
			{
				// Turns local physics back on for whichever client simulates this vehicle.
				IsEnabledLocalSimulation = true;
				botCrushTimer += Time.deltaTime;
				
				// This ticks at most once per frame, so if a frame is longer than the interval,
				// the surplus is left for the following frames.
				if (botCrushTimer > Settings.Instance.vehicleSettings.crushInterval)
				{
					botCrushTimer -= Settings.Instance.vehicleSettings.crushInterval;

					if (velocitySqr > Settings.Instance.vehicleSettings.crushMinSpeedSq)
					{
						for (var i = 0; i < damagePoints.Length; i++)
						{
							// Damage grows with squared speed. It is applied once for each damage
							// point per tick, and each bot explosion is centred on that damage
							// point.
							vehicleManager.gameManager.RequestExplosion(driverId, (int)Network.Game.DamageSource.Vehicle, damagePoints[i].position, Settings.Instance.vehicleSettings.crushRadius, (int) (velocitySqr * Settings.Instance.vehicleSettings.crushDamageFactor), 0, false);
							vehicleManager.gameManager.BotManager.ExplodeBots(driverId, damagePoints[i].position, Settings.Instance.vehicleSettings.crushRadius, (int) (velocitySqr * Settings.Instance.vehicleSettings.crushDamageFactor), BuffType.None, 0f, 0f, 0, 0f);
						}
					}
				}
			}

			var vel = rigidBody.velocity;
			var forwardSpeed = Vector3.Dot(vel.normalized, gameObject.transform.forward);

			float handbrake;
			// Brake torque applies when the brake is held, or when the throttle points against the
			// direction of travel above 0.4 units per second (0.16 squared), so pressing reverse
			// while rolling forward brakes first. forwardSpeed is only the cosine between velocity
			// and facing, so only its sign matters here.
			if (controls.brake || forwardSpeed * controls.throttle < 0 && velocitySqr > 0.16f)
			{
				handbrake = MaxBrakeTorque;
			}
			else
			{
				handbrake = 0.0f;
			}
			
			if (controls.steer > 0)
			{
				// Steering speed shrinks with squared speed and is floored at 0.35. At 6 units per
				// second the factor is 1 − 36/144 = 0.75, giving 155 × 0.75 = 116.25 degrees per
				// second. From about 9.7 units per second upward the floor holds.
				var steeringMul = 1.0f - velocitySqr / 144.0f;
				
				if (steeringMul < 0.35f)
					steeringMul = 0.35f;

				if (steeringMul > 1)
					steeringMul = 1;
				
				// Steering the other way first snaps the angle back to straight, so the wheels do
				// not have to unwind.
				if (steering < 0.0f)
					steering = 0.0f;
				steering += SteerSpeed * steeringMul * Time.deltaTime;
				if (steering > MaxSteerAngle)
					steering = MaxSteerAngle;
			}
			else if (controls.steer < 0)
			{
				var steeringMul = 1.0f - velocitySqr / 144.0f;
				
				if (steeringMul < 0.35f)
					steeringMul = 0.35f;

				if (steeringMul > 1)
					steeringMul = 1;
				
				if (steering > 0.0f)
					steering = 0.0f;
				steering -= SteerSpeed * steeringMul * Time.deltaTime;
				if (steering < -MaxSteerAngle)
					steering = -MaxSteerAngle;
			}
			else if (steering > 0)
			{
				// With no steer input the wheels return to straight at the full 155 degrees per
				// second, not scaled by speed, and stop at zero without overshooting.
				steering -= SteerSpeed * Time.deltaTime;
				if (steering < 0.0f)
					steering = 0.0f;
			}
			else if (steering < 0)
			{
				steering += SteerSpeed * Time.deltaTime;
				if (steering > 0.0f)
					steering = 0.0f;
			}

			if (controls.throttle > 0)
			{
				var accelerationMul = 1.0f;

				// Below 60% of maximum torque the build-up runs five times faster. From zero, 960
				// is reached after 0.192 s at 5000 per second, and the remaining 640 takes 0.64 s
				// at 1000 per second.
				if (motor / MaxMotorTorque < 0.6f)
					accelerationMul *= 5.0f;
				
				if (handbrake == 0.0f)
				{
					motor += Acceleration * accelerationMul * Time.deltaTime;
					if (motor > MaxMotorTorque)
						motor = MaxMotorTorque;
				}
				else
				{
					motor = 0.0f;
				}
			}
			else if (controls.throttle < 0)
			{
				var accelerationMul = 1.0f;

				// Dividing by the negative maximum mirrors the forward rule, so any motor value
				// above −960, including positive torque, builds at the fast rate.
				if (motor / -MaxMotorTorque < 0.6f)
					accelerationMul *= 5.0f;
				
				if (handbrake == 0.0f)
				{
					motor -= Acceleration * accelerationMul * Time.deltaTime;
					if (motor < -MaxMotorTorque)
						motor = -MaxMotorTorque;
				}
				else
				{
					motor = 0.0f;
				}
			}
			else if (motor > 0)
			{
				// Releasing the throttle bleeds torque away at 12000 per second, so full torque
				// falls to zero in about 0.13 s.
				motor -= Deceleration * Time.deltaTime;
				if (motor < 0.0f)
					motor = 0.0f;
			}
			else if (motor < 0)
			{
				motor += Deceleration * Time.deltaTime;
				if (motor > 0.0f)
					motor = 0.0f;
			}
			
			foreach(var wheelPair in wheelPairs)
			{
				if (wheelPair.steering)
					wheelPair.leftWheel.steerAngle = wheelPair.rightWheel.steerAngle = steering;

				// Motor torque is written only when no brake torque applies, and only to pairs
				// flagged as driven; brake torque is written to every pair each frame.
				if (handbrake == 0.0f && wheelPair.motor)
				{
					wheelPair.leftWheel.motorTorque = motor;
					wheelPair.rightWheel.motorTorque = motor;
				}
				
				wheelPair.leftWheel.brakeTorque = handbrake;
				wheelPair.rightWheel.brakeTorque = handbrake;

				VisualizeWheel(wheelPair);
			}
		}

		internal void Destroy()
		{
			// Zeroing health makes Destroyed true. Occupants are made to leave here, while
			// deactivation and pooling are done by VehicleManager.DestroyVehicle.
			health = 0;
			
			foreach (var seat in seats)
			{
				if (seat.avatarId != 0)
				{
					vehicleManager.gameManager.AvatarManager.GetAvatar(seat.avatarId).LeaveFromVehicle();
				}
			}
			
			vehicleManager.gameManager.GameAudioManager.PlayVehicleExplosion(gameObject.transform.position);
		}

		internal Seat GetSeat(int seatId)
		{
			// seatId is 1-based; any value outside 1 to the seat count throws.
			return seats[seatId - 1];
		}

		internal Seat TryGetEmptySeat()
		{
			// Scans in seat order, so the driver seat is handed out first when it is free; null
			// means every seat is taken.
			for (var i = 0; i < seats.Length; i++)
			{
				var seat = seats[i];

				if (seat.avatarId == 0)
				{
					return seat;
				}
			}

			return null;
		}
		
		internal class Seat
		{
			internal readonly int id;
			internal readonly Transform transform;
			internal readonly Transform exitTransform;
			
			internal int avatarId;

			internal Seat(int id, Transform transform, Transform exitTransform)
			{
				this.id = id;
				this.transform = transform;
				this.exitTransform = exitTransform;
			}
		}

		/// <summary>
		/// Packs the three inputs into five bits of one int: bits 0–1 hold throttle + 1, bits 2–3
		/// hold steer + 1, and bit 4 holds the brake.
		/// </summary>
		internal struct Controls
		{
			internal int throttle;
			internal int steer;
			internal bool brake;

			internal void LoadFromInt(int controls)
			{
				// Each two-bit field value of 0, 1 or 2 maps back to −1, 0 or 1; a field value of
				// 3 would decode to 2.
				throttle = (controls & 0x3) - 1;
				steer = ((controls >> 2) & 0x3) - 1;
				brake = ((controls >> 4) & 0x1) == 1;
			}

			internal int SaveToInt()
			{
				// Example: throttle 1, steer −1 and brake on give 2 | (0 << 2) | (1 << 4) = 18,
				// and LoadFromInt(18) restores the same three values.
				return (throttle + 1) | ((steer + 1) << 2) | ((brake ? 1 : 0) << 4);
			}
		}
	}
}
