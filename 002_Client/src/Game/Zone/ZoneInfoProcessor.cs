/*
 * Turns game time into the state of a shrinking play zone and applies it each frame. GetZoneInfo
 * walks a timeline from the zone settings: first a freeze period with a circle of half the map
 * diagonal, then a static and a dynamic phase for each step, and finally a fixed last circle. In
 * each dynamic phase the circle slides and shrinks toward the next center and radius. Update
 * caches that result, publishes it to shaders, HUD, minimap and audio, damages bots once per
 * displayed second, and computes how far the local player is through the shrink. SetupZone must
 * supply centers before the first Update.
 */
using System.Collections.Generic;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Zone
{
	internal class ZoneInfoProcessor
	{
		private GameManager gameManager;
		/// <summary>
		/// Added to zone centers, with the center's x going to world x and its y to world z, to
		/// place circles in world space for shaders and point tests.
		/// </summary>
		private Vector3 mapOffset;
		private Vector3 leftBottomCorner;
		internal bool disableZones;

		internal Vector2 DirectionToCurrentZone { get; private set; }
		internal float PlayerEscapeProgress { get; private set; }
		
		internal bool IsLocalAvatarInZone
		{
			get
			{
				return GetLocalPlayerZoneType() == ZoneType.Danger;
			}
		}
		
		/// <summary>
		/// Starts as ZoneLimited, so the first Update with any other state raises
		/// ShowZoneStateChanged, which ignores Blue.
		/// </summary>
		private ZoneState lastState = ZoneState.ZoneLimited;
		
		private List<Vector2> centers = new List<Vector2>();
		
		/// <summary>
		/// Whole seconds of remainingTime last seen; the once-per-second work in Update runs only
		/// when this value changes.
		/// </summary>
		private int lastSecondsLeft;
		private ZoneInfo cachedZoneInfo;
		
		private ZoneCircle zoneCircle;
		
		private bool firstMessageShowed;

		public ZoneInfoProcessor(GameManager gameManager, Vector3 mapOffset)
		{
			this.gameManager = gameManager;
			this.mapOffset = mapOffset;
			
			zoneCircle = new ZoneCircle(gameManager);
			
			leftBottomCorner = new Vector3(gameManager.World.left, 0, gameManager.World.bottom);
		}

		internal ZoneType GetLocalPlayerZoneType()
		{
			// Progress at or below zero means the player is outside the current circle, one or
			// more means already inside the next circle, and anything in between is mid-way.
			if (PlayerEscapeProgress <= 0.0f)
			{
				return ZoneType.Danger;
			}
			
			if (PlayerEscapeProgress >= 1.0f)
			{
				return ZoneType.Safe;
			}
			
			return ZoneType.Neutral;
		}

		public void SetupZone(List<Vector2> centers)
		{
			// The list is kept by reference. GetZoneInfo reads centers[0] up to centers[step count
			// − 1], so it needs at least one center per zone step.
			this.centers = centers;
		}

		public ZoneInfo GetZoneInfo(float timeOffset = 0)
		{
			var time = gameManager.GameTime + timeOffset;
			var curTime = 0.0f;
			var zoneCount = Settings.Instance.zoneSettings.zoneSteps.Length;

			var width = gameManager.World.right - gameManager.World.left;
			var height = gameManager.World.top - gameManager.World.bottom;
			// Half the world diagonal; this radius is used for the circle during the freeze and as
			// the starting radius of step 0.
			var defRadius = Mathf.Sqrt(width * width + height * height) * 0.5f;
			
			ZoneInfo res = new ZoneInfo();
			
			// Disabling zones pushes the end of the freeze to float.MaxValue, so the result stays
			// Blue with no damage.
			if (disableZones)
				curTime = float.MaxValue;
			else
				curTime += Settings.Instance.zoneSettings.zoneFreezeTime;
			
			if (time < curTime)
			{
				res.nextZone = res.prevZone = res.curZone = new ZoneEntry {center = centers[0], radius = defRadius};
				res.state = ZoneState.Blue;
				res.damage = 0;
				res.remainingTime = curTime - time;
				return res;
			}
			

			int i;

			// Each pass adds the step's static time and then its dynamic time to curTime. Example:
			// freeze 60, step 0 static 120 and dynamic 60. At time 200 the static check (200 <
			// 180) fails and the dynamic check (200 < 240) passes, so lerp is 20/60 ≈ 0.33 and
			// remainingTime is 40.
			for (i = 0; i < zoneCount - 1; ++i)
			{
				var step = Settings.Instance.zoneSettings.zoneSteps[i];
				var nextStep = Settings.Instance.zoneSettings.zoneSteps[i + 1];
				
				curTime += step.staticTime;
				
				if (time < curTime)
				{
					if (i == 0)
						res.prevZone = res.curZone = new ZoneEntry {center = centers[i], radius = defRadius};
					else
						res.prevZone = res.curZone = new ZoneEntry {center = centers[i], radius = step.radius};
					
					res.state = ZoneState.BlueRedStatic;
					res.nextZone = new ZoneEntry {center = centers[i + 1], radius = nextStep.radius};
					res.damage = step.damage;
					res.remainingTime = curTime - time;
					// index is 1-based: step i reports i + 1.
					res.index = i + 1;
					return res;
				}
				
				if (time < curTime + step.dynamicTime)
				{
					var lerp = (time - curTime) / step.dynamicTime;

					if (i == 0)
					{
						float radius = Mathf.Lerp(defRadius, nextStep.radius, lerp);
						Vector2 position = Vector2.Lerp(centers[i], centers[i + 1], lerp);
						
						res.prevZone = new ZoneEntry {center = centers[i], radius = defRadius};
						res.curZone = new ZoneEntry {center = position, radius = radius};
					}
					else
					{
						Vector2 position = Vector2.Lerp(centers[i], centers[i + 1], lerp);
						float radius = Mathf.Lerp(step.radius, nextStep.radius, lerp);
						
						res.prevZone = new ZoneEntry {center = centers[i], radius = step.radius};
						res.curZone = new ZoneEntry {center = position, radius = radius};
					}
					
					res.nextZone = new ZoneEntry {center = centers[i + 1], radius = nextStep.radius};
					res.state = ZoneState.BlueRedDynamic;
					res.damage = step.damage;
					res.remainingTime = curTime + step.dynamicTime - time;
					res.index = i + 1;
					return res;
				}

				curTime += step.dynamicTime;
			}

			// Past every step, i equals the last step index. Here remainingTime counts the time
			// elapsed since the last dynamic phase ended, not a countdown.
			var lastStep = Settings.Instance.zoneSettings.zoneSteps[i];
			res.prevZone = res.curZone = res.nextZone = new ZoneEntry {center = centers[i], radius = lastStep.radius};
			res.state = ZoneState.ZoneLimited;
			res.damage = lastStep.damage;
			res.remainingTime = time - curTime;
			res.index = i + 1;
			return res;
		}

		public void Update()
		{
			// Computed once per frame and reused by the point tests and the progress calculation
			// until the next Update.
			cachedZoneInfo = GetZoneInfo();
			
			zoneCircle.Update(cachedZoneInfo);
			
			// _Zone packs the current circle's world x and z, its radius and its squared radius;
			// _SafeZone holds the next circle.
			Shader.SetGlobalVector("_Zone", new Vector4(cachedZoneInfo.curZone.center.x + mapOffset.x, cachedZoneInfo.curZone.center.y + mapOffset.z, cachedZoneInfo.curZone.radius, cachedZoneInfo.curZone.radius * cachedZoneInfo.curZone.radius));
			Shader.SetGlobalVector("_SafeZone", new Vector4(cachedZoneInfo.nextZone.center.x + mapOffset.x, cachedZoneInfo.nextZone.center.y + mapOffset.z, cachedZoneInfo.nextZone.radius));
			
			gameManager.GameAudioManager.zoneInfo = cachedZoneInfo;
			gameManager.HUD.SetSafeZoneInfo(cachedZoneInfo);
			gameManager.HUD.minimap.SetSafeZoneInfo(cachedZoneInfo);

			// The int cast truncates, so this block runs once each time the displayed second
			// changes, not every frame.
			if ((int)cachedZoneInfo.remainingTime != lastSecondsLeft)
			{
				lastSecondsLeft = (int)cachedZoneInfo.remainingTime;
				var minutesLeft = ((int)cachedZoneInfo.remainingTime) / 60;
				var secondsLeft = ((int)cachedZoneInfo.remainingTime) % 60;
				
				gameManager.HUD.zoneSchemeView.UpdateStateTime(cachedZoneInfo.state, minutesLeft, secondsLeft);

				var botCount = gameManager.BotManager.bots.Count;
				for (var i = 0; i < botCount; i++)
				{
					var botController = gameManager.BotManager.bots[i];
					
					if(botController.surpriseAmbush)
						continue;
					
					// IsPointInZone is true outside the current circle, so bots outside it are
					// hit; kneeling bots take 1000, and others take the step damage rounded up.
					if (IsPointInZone(botController.avatarController.character.transform.position, cachedZoneInfo))
					{
						var preHealth = botController.avatarController.Health;
						var damage = botController.avatarController.CurrentState == AvatarController.State.Knee
							? 1000
							: Mathf.CeilToInt(cachedZoneInfo.damage);
						
						gameManager.BotManager.HitBot((int)Network.Game.DamageSource.Zone, botController.avatarController, -1, damage, false, true);
					}
				}

				var localAvatar = gameManager.AvatarManager.LocalAvatar;

				if (localAvatar != null && localAvatar.CurrentState != AvatarController.State.Dead)
				{
					// Only a floating damage label is shown here; this method deals no damage to
					// the local avatar.
					if (IsLocalAvatarInZone)
						gameManager.EffectManager.CreateDotLabel(gameManager.AvatarManager.LocalAvatar.character.head.position + Vector3.up, cachedZoneInfo.damage);
				}
			}

			// Progress is only refreshed while a local avatar exists; otherwise the last value
			// stays.
			if (gameManager.AvatarManager.LocalAvatar != null)
				PlayerEscapeProgress = GetPlayerProgress(gameManager.AvatarManager.LocalAvatar, true);

			gameManager.HUD.zoneSchemeView.UpdatePlayerImage(PlayerEscapeProgress, DirectionToCurrentZone);

			if (lastState != cachedZoneInfo.state)
			{
				ShowZoneStateChanged(cachedZoneInfo);
				lastState = cachedZoneInfo.state;
			}
		}

		private void ShowZoneStateChanged(ZoneInfo zoneInfo)
		{
			switch (zoneInfo.state)
			{
				case ZoneState.BlueRedStatic:
					// The first static phase announces that a zone was detected; later static
					// phases report that a move has finished.
					if (!firstMessageShowed)
					{
						firstMessageShowed = true;
						gameManager.NotificationManager.ZoneDetected();
					}
					else
					{
						gameManager.NotificationManager.ZoneMoveComplete();
					}
					gameManager.GameAudioManager.newZoneAudioSource.Play();
					break;
				case ZoneState.BlueRedDynamic:
					gameManager.NotificationManager.ZoneMoved();
					gameManager.GameAudioManager.zoneMoveStartAudioSource.Play();
					break;
			}
		}

		internal bool IsPointInRedZone(Vector3 position)
		{
			return IsPointInZone(position, cachedZoneInfo);
		}

		/// <summary>
		/// Once the freeze is over, this is true outside the next circle; it uses the cache from
		/// the last Update.
		/// </summary>
		internal bool IsPointInUnsafeZone(Vector3 position)
		{
			if (cachedZoneInfo.state == ZoneState.Blue)
				return false;
			
			var dist = new Vector2(cachedZoneInfo.nextZone.center.x + mapOffset.x, cachedZoneInfo.nextZone.center.y + mapOffset.z).SqrDistance(new Vector2(position.x,position.z));
			
			return dist > cachedZoneInfo.nextZone.radius * cachedZoneInfo.nextZone.radius;
		}
		
		internal bool IsPointInGreenZone(Vector3 position)
		{
			// Unlike the other tests this computes fresh zone info. During the freeze it returns
			// true; otherwise it is true outside the next circle.
			var zoneInfo = GetZoneInfo();
			
			if (zoneInfo.state == ZoneState.Blue)
				return true;
			
			var dist = new Vector2(zoneInfo.nextZone.center.x + mapOffset.x, zoneInfo.nextZone.center.y + mapOffset.z).SqrDistance(new Vector2(position.x,position.z));
			
			return dist > zoneInfo.nextZone.radius * zoneInfo.nextZone.radius;
		}

		internal bool IsPointInZone(Vector3 position, ZoneInfo zoneInfo)
		{
			// "In zone" here means outside the current circle, in the damaging area; the result is
			// always false during the freeze.
			if (zoneInfo.state == ZoneState.Blue)
				return false;
			
			var dist = new Vector2(zoneInfo.curZone.center.x + mapOffset.x, zoneInfo.curZone.center.y + mapOffset.z).SqrDistance(new Vector2(position.x,position.z));
			
			return dist > zoneInfo.curZone.radius * zoneInfo.curZone.radius;
		}

		/// <summary>
		/// Returns 0 outside the start circle and 1 inside the next circle. Otherwise it returns
		/// the fraction t of the shrink at which the moving circle's edge passes the player.
		/// Positions are taken relative to the world's left-bottom corner, and isCurrent picks the
		/// current or previous circle as the start.
		/// </summary>
		private float GetPlayerProgress(AvatarController avatar, bool isCurrent)
		{
			var playerPosition = new Vector2(avatar.character.transform.position.x - leftBottomCorner.x, avatar.character.transform.position.z - leftBottomCorner.z);
			var zoneCenter = isCurrent ? cachedZoneInfo.curZone.center : cachedZoneInfo.prevZone.center;
			var zoneRadius = isCurrent ? cachedZoneInfo.curZone.radius : cachedZoneInfo.prevZone.radius;

			// A unit vector from the current center toward the player, set as a side effect for
			// the HUD.
			DirectionToCurrentZone = (playerPosition - cachedZoneInfo.curZone.center).normalized;
			
			var distToNewCenter = (playerPosition - cachedZoneInfo.nextZone.center).magnitude;
			var distToCurrentCenter = (playerPosition - zoneCenter).magnitude;

			if (distToCurrentCenter >= zoneRadius)
				return 0.0f;
			
			if (distToNewCenter <= cachedZoneInfo.nextZone.radius)
				return 1.0f;

			// The circle's center moves from the start center by t·P and its radius goes from r0
			// to r0 + t·Δr. The player lies on its edge when |D − tP|² = (r0 + tΔr)², which
			// expands to a·t² + b·t + c = 0 with the coefficients below.
			var P = cachedZoneInfo.nextZone.center - zoneCenter;
			var D = playerPosition - zoneCenter;

			var x0 = P.x;
			var y0 = P.y;
			var xp = D.x;
			var yp = D.y;

			var radius0 = zoneRadius;
			var radius1 = cachedZoneInfo.nextZone.radius - zoneRadius;
			
			var a = (x0 * x0 + y0 * y0) - (radius1 * radius1);
			var b = -2.0f * (x0 * xp + y0 * yp + radius0 * radius1);
			var c = (xp * xp + yp * yp) - (radius0 * radius0);

			// The larger root is taken and clamped to the 0..1 range of the shrink.
			var fat = (-b + Mathf.Sqrt(b * b - 4 * a * c)) / (2 * a);
				
			return Mathf.Clamp01(fat);
		}
	}
}
