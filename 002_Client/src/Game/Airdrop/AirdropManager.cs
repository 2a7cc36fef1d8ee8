/*
 * Runs the airdrop schedule in normal game mode only: each wave from settings is announced, its
 * airdrops created at seeded random spawn points, then dropped together. Each frame Update
 * advances every airdrop, lets landed boxes destroy nearby vehicles, tracks the nearest unopened
 * airdrop for the marker, and fills open progress while the local player stands still beside a
 * landed box. Finishing sends an open request through the game manager and drops chest items at
 * the box. Spawn points share one array split at minAirdropAvailableSpawnPoint: entries before it
 * are spent, the rest available.
 */
using System.Collections.Generic;
using System.Linq;
using Client.Game.HUD;
using Client.Game.Items;
using Client.Game.Zone;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Airdrop
{
	class AirdropManager
	{
		internal readonly GameManager gameManager;
		internal Airdrop NearestAirdrop { get; private set; }
		internal ICollection<Airdrop> Airdrops => airdrops.Values;
		/// <summary>
		/// True between a wave's announcement and its drop.
		/// </summary>
		internal bool DropInProgress => message1Showed;
		internal float DropTimeLeft => Settings.Instance.airdropSettings.airdropWaves[currentAirdropWaveIndex].dropDelay - gameManager.GameTime;

		private readonly Dictionary<int, Airdrop> airdrops = new Dictionary<int, Airdrop>();
		private readonly Vector3[] airdropSpawnPoints;
		private int minAirdropAvailableSpawnPoint;
		private int airdropSequenceId;
		private Airdrop nearestAvailableForOpenAirdrop;
		private Vector3 lastPlayerPos;
		private bool message1Showed;
		private int currentAirdropWaveIndex;

		internal AirdropManager(GameManager gameManager)
		{
			this.gameManager = gameManager;
			// Outside normal mode no spawn points are read and Update returns at once.
			if (gameManager.gameMode != GameManager.GameMode.Normal)
			{
				return;
			}
			var airdropSpawnPointsParent = GameObject.Find("AirdropSpawnPoints").transform;
			airdropSpawnPoints = new Vector3[airdropSpawnPointsParent.childCount];
			for (var i = 0; i < airdropSpawnPoints.Length; i++)
			{
				airdropSpawnPoints[i] = airdropSpawnPointsParent.GetChild(i).position;
			}
		}

		internal void OpenAirdrop(int id)
		{
			// Unknown ids are ignored.
			if (!airdrops.TryGetValue(id, out var airdrop))
			{
				return;
			}

			airdrop.Open();
		}

		internal void Update()
		{
			if (gameManager.gameMode != GameManager.GameMode.Normal)
			{
				return;
			}

			var localAvatar = gameManager.AvatarManager.LocalAvatar;

			var previousAvailableForOpenAirdrop = nearestAvailableForOpenAirdrop;
			nearestAvailableForOpenAirdrop = null;

			NearestAirdrop = null;
			float nearestPlayerDist = float.MaxValue;

			foreach (var airdrop in airdrops.Values)
			{
				airdrop.Update();

				if (airdrop.CurrentState == Airdrop.State.Dropped && !airdrop.vehicleChecked)
				{
					bool hasVehicleCrashed = false;
					// At most one vehicle is destroyed per airdrop per frame; the flag is set only
					// on a frame with no vehicle in range, so checks repeat until the landing spot
					// is clear.
					foreach (var vehicle in gameManager.VehicleManager.vehicles.Values)
					{
						if (!vehicle.Destroyed && (vehicle.gameObject.transform.position - airdrop.airdropBox.transform.position).sqrMagnitude <= Settings.Instance.airdropSettings.vehicleCrashDistance *
							Settings.Instance.airdropSettings.vehicleCrashDistance)
						{
							gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
							localAvatar = gameManager.AvatarManager.LocalAvatar;
							hasVehicleCrashed = true;
							break;
						}
					}

					if (!hasVehicleCrashed)
					{
						airdrop.vehicleChecked = true;
					}
				}

				if (!airdrop.IsOpened)
				{
					if (localAvatar != null)
					{
						var playerDist = (localAvatar.character.transform.position - airdrop.airdropBox.transform.position).sqrMagnitude;
						if (airdrop.CurrentState == Airdrop.State.Dropped && playerDist < Settings.Instance.airdropSettings.openDistance * Settings.Instance.airdropSettings.openDistance)
						{
							// If several landed boxes are in range, the later one in iteration
							// replaces the earlier, whose progress is reset.
							if (nearestAvailableForOpenAirdrop != null && nearestAvailableForOpenAirdrop != airdrop)
							{
								nearestAvailableForOpenAirdrop.OpenProgress = 0f;
							}

							nearestAvailableForOpenAirdrop = airdrop;
						}

						// The marker target is the closest unopened airdrop whose lifetime is
						// still within worldMarkerMaxTime.
						if (airdrop.LifeTime <= Settings.Instance.airdropSettings.worldMarkerMaxTime && playerDist < nearestPlayerDist)
						{
							nearestPlayerDist = playerDist;
							NearestAirdrop = airdrop;
						}
					}
					else
					{
						nearestAvailableForOpenAirdrop = null;
					}
				}
			}

			// Leaving range, or switching to another box, resets the old box's progress.
			if (previousAvailableForOpenAirdrop != null && previousAvailableForOpenAirdrop != nearestAvailableForOpenAirdrop)
			{
				previousAvailableForOpenAirdrop.OpenProgress = 0f;
			}

			if (localAvatar != null && nearestAvailableForOpenAirdrop != null)
			{
				var pos = localAvatar.character.transform.position;
				// Progress grows only while the player moved less than maxMoveSpeedForOpen since
				// the last frame with a box in range; e.g. openTime 3 fills it after 3 seconds of
				// standing still.
				if ((pos - lastPlayerPos).sqrMagnitude < Settings.Instance.airdropSettings.maxMoveSpeedForOpen * Settings.Instance.airdropSettings.maxMoveSpeedForOpen)
				{
					nearestAvailableForOpenAirdrop.OpenProgress += Time.deltaTime / Settings.Instance.airdropSettings.openTime;
					if (nearestAvailableForOpenAirdrop.OpenProgress >= 1f)
					{
						nearestAvailableForOpenAirdrop.Open();
						gameManager.RequestAirdropOpen(nearestAvailableForOpenAirdrop.id);
						GetAirdropItems(nearestAvailableForOpenAirdrop.airdropBox.transform.position);
						nearestAvailableForOpenAirdrop = null;
					}
				}
				else
				{
					nearestAvailableForOpenAirdrop.OpenProgress = 0f;
				}

				lastPlayerPos = pos;
			}

			var waveSettings = Settings.Instance.airdropSettings.airdropWaves;
			if (currentAirdropWaveIndex < waveSettings.Length)
			{
				var currentWave = waveSettings[currentAirdropWaveIndex];

				// Announcement step: once game time passes messageDelay, points inside the green
				// zone leave the available set, the wave's amount of airdrops is created in
				// Prepare state, and a notification shows for 5 seconds.
				if (!message1Showed && gameManager.GameTime > currentWave.messageDelay)
				{
					message1Showed = true;

					RefreshSpawnPoints();

					for (var i = 0; i < currentWave.amount; i++)
					{
						CreateAirdrop();
					}

					gameManager.HUD.ShowNotification(HUDView.NotificationType.Airdrop,  LocalizationManager.GetLocalizedValue("notificationAirdrop1"), 5f);
				}

				// Drop step: after dropDelay every airdrop still in Prepare starts falling, the
				// next wave becomes current and the announcement flag is reset for it.
				if (gameManager.GameTime > currentWave.dropDelay)
				{
					foreach (var airdrop in airdrops.Values)
					{
						if (airdrop.CurrentState == Airdrop.State.Prepare)
						{
							airdrop.Drop();
						}
					}

					currentAirdropWaveIndex++;
					message1Showed = false;
					gameManager.HUD.ShowNotification(HUDView.NotificationType.Airdrop, LocalizationManager.GetLocalizedValue("notificationAirdrop2"), 5f);
				}
			}
		}

		/// <summary>
		/// Partitions the available tail so points in the green zone move before the boundary and
		/// are spent; e.g. min 0 and points G, N, G become G, G, N with min 2, leaving only N
		/// available.
		/// </summary>
		private void RefreshSpawnPoints()
		{
			ZoneInfoProcessor zoneInfoProcessor = gameManager.ZoneInfoProcessor;
			var notGreenZoneCount = 0;
			for (var index = minAirdropAvailableSpawnPoint; index < airdropSpawnPoints.Length; index++)
			{
				var airdropSpawnPoint = airdropSpawnPoints[index];

				if (!zoneInfoProcessor.IsPointInGreenZone(airdropSpawnPoint))
				{
					++notGreenZoneCount;
					continue;
				}

				if (notGreenZoneCount > 0)
				{
					airdropSpawnPoints[index] = airdropSpawnPoints[minAirdropAvailableSpawnPoint];
					airdropSpawnPoints[minAirdropAvailableSpawnPoint] = airdropSpawnPoint;
				}

				++minAirdropAvailableSpawnPoint;
			}
		}

		private Vector3 GetRandomSpawnPoint()
		{
			var availableCount = airdropSpawnPoints.Length - minAirdropAvailableSpawnPoint;
			// With no points left an error is logged and the world origin is returned.
			if (availableCount == 0)
			{
				Debug.LogError("Could not get airdrop spawn point!");
				return Vector3.zero;
			}

			// Seeding from the game seed plus the available count makes the choice repeatable for
			// the same seed and the same order of points.
			var seed = gameManager.random.GetSeed() + (ulong)availableCount;
			var seedRNG = default(RNGState);
			RandomXoroshiro.Seed(ref seedRNG, seed);
			var num = RandomXoroshiro.NextInt(ref seedRNG, availableCount) + minAirdropAvailableSpawnPoint;
			var spawnPoint = airdropSpawnPoints[num];
			// The chosen point is swapped to the boundary and the boundary advanced, so each point
			// is used at most once.
			airdropSpawnPoints[num] = airdropSpawnPoints[minAirdropAvailableSpawnPoint];
			airdropSpawnPoints[minAirdropAvailableSpawnPoint] = spawnPoint;
			++minAirdropAvailableSpawnPoint;

			return spawnPoint;
		}

		private void CreateAirdrop()
		{
			var position = GetRandomSpawnPoint();
			var id = airdropSequenceId++;
			airdrops[id] = new Airdrop(id, position, OnAirdropCollision);
		}

		private void OnAirdropCollision(GameObject gameObject)
		{
			// The same request is used for both bots and players: the avatar's own id is passed as
			// attacker, together with the Airdrop weapon id and 500 damage.
			var avatar = gameManager.AvatarManager.avatars.FirstOrDefault(a => a.character.gameObject == gameObject);

			if (avatar != null)
			{
				if (avatar.IsBot)
				{
					gameManager.RequestHitBot(avatar.id, avatar.id, (int)Network.Game.DamageSource.Airdrop, 500, (int)DamageType.Explosion, false);
				}
				else
				{
					gameManager.RequestHitPlayer(avatar.id, avatar.id, (int)Network.Game.DamageSource.Airdrop, 500, false);
				}
			}
			else
			{
				// Otherwise a vehicle not yet destroyed whose object was hit is destroyed; other
				// objects are ignored.
				var vehicle = gameManager.VehicleManager.vehicles.Values.FirstOrDefault(v => !v.Destroyed && v.gameObject == gameObject);
				if (vehicle != null)
				{
					gameManager.VehicleManager.DestroyVehicle(vehicle.Id);
				}
			}
		}

		private void GetAirdropItems(Vector3 pos)
		{
			gameManager.ChestManager.DropChestItems(0, Rarity.Epic, pos);
		}
	}
}
