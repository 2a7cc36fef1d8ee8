/*
 * Drives a single airdrop from announcement to landing and opening: a beacon marks the spot while
 * the box waits hidden above it, then the box falls to the ground and can be opened. Update,
 * called each frame by its owner, adds to the lifetime and runs the step for the current state;
 * Drop moves the airdrop from Prepare to DropInProgress, and landing moves it to Dropped. Open
 * progress feeds a progress mesh, and visibility is reported by the beacon before landing and by
 * the box afterwards.
 */
using System;
using Client.MonoBehaviours;
using UnityEngine;

namespace Client.Game.Airdrop
{
	class Airdrop
	{
		internal readonly int id;
		internal readonly GameObject airdropBox;
		private readonly GameObject progressObject;
		private readonly Material progressMaterial;
		private readonly GameObject openIndicator;
		private readonly Vector3 targetPosition;
		private GameObject beacon;
		private bool startedDrop;
		private float openTime;
		private float openProgress;

		internal bool vehicleChecked;

		internal float LifeTime { get; private set; }
		internal bool IsVisible { get; private set; }
		internal State CurrentState { get; private set; }
		internal bool IsOpened { get; private set; }

		/// <summary>
		/// Clamped to 0..1; e.g. 1.3 becomes 1, which writes 0 to the material while the progress
		/// object stays shown, and 0 hides the progress object.
		/// </summary>
		internal float OpenProgress
		{
			get => openProgress;
			set
			{
				openProgress = value;
				if (openProgress > 1)
				{
					openProgress = 1;
				}

				if (openProgress < 0)
				{
					openProgress = 0;
				}

				progressObject.SetActive(openProgress != 0);
				progressMaterial.SetFloat("_Progress", openProgress == 1f ? 0f : openProgress);
			}
		}

		internal enum State
		{
			Prepare,
			DropInProgress,
			Dropped
		}

		internal Airdrop(int id, Vector3 position, Action<GameObject> onCollisionHandler)
		{
			this.id = id;

			// Casts down from the drop height above the point onto the Default layer to find the
			// ground; on a miss the box lands at the given point.
			if (!Physics.Raycast(new Ray(position + new Vector3(0f, Settings.Instance.airdropSettings.height, 0f), Vector3.down), out var hitInfo, Settings.Instance.airdropSettings.height + 10f, LayerMask.GetMask("Default")))
			{
				targetPosition = position;
			}
			else
			{
				targetPosition = hitInfo.point;
			}

			beacon = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Airdrop/Beacon"));
			beacon.transform.position = position;

			airdropBox = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Airdrop/AirdropBox"));
			airdropBox.transform.position = position + new Vector3(0f, Settings.Instance.airdropSettings.height, 0f);

			// Collisions are forwarded only while the box has not yet landed.
			airdropBox.transform.GetComponentInChildren<AirdropBehaviour>().onEnter = go =>
			{
				if (CurrentState != State.Dropped)
				{
					onCollisionHandler(go);
				}
			};

			airdropBox.transform.GetComponentInChildren<VisibleBehaviour>().setVisible = isVisible =>
			{
				if (CurrentState != State.Dropped)
				{
					return;
				}
				IsVisible = isVisible;
			};

			beacon.transform.GetComponentInChildren<VisibleBehaviour>().setVisible = isVisible =>
			{
				if (CurrentState == State.Dropped)
				{
					return;
				}
				IsVisible = isVisible;
			};

			airdropBox.SetActive(false);
			openIndicator = airdropBox.transform.Find("Airdrop_box/Red_indicator").gameObject;
			openIndicator.SetActive(false);

			progressObject = airdropBox.transform.Find("Progress").gameObject;
			progressMaterial = progressObject.GetComponent<MeshRenderer>().material;
			OpenProgress = 0;
		}

		internal void Open()
		{
			if (IsOpened)
			{
				return;
			}

			IsOpened = true;
			openTime = Time.time;
			airdropBox.transform.Find("Airdrop_box/Green_indicator").gameObject.SetActive(false);
			progressObject.SetActive(false);
		}

		internal void Update()
		{
			LifeTime += Time.deltaTime;
			switch (CurrentState)
			{
				case State.DropInProgress:
					UpdateDropInProgress();
					break;
				case State.Dropped:
					UpdateDropped();
					break;
			}
		}

		internal void Drop()
		{
			if (CurrentState != State.Prepare)
			{
				throw new InvalidOperationException("Drop enable from Prepare state only!");
			}

			CurrentState = State.DropInProgress;
		}

		private void UpdateDropInProgress()
		{
			if (startedDrop)
			{
				airdropBox.transform.position = Vector3.MoveTowards(airdropBox.transform.position, targetPosition, Settings.Instance.airdropSettings.landingSpeed * Time.deltaTime);
				// MoveTowards returns the target exactly once it is within one step, so the
				// equality check ends the fall.
				if (airdropBox.transform.position == targetPosition)
				{
					CurrentState = State.Dropped;
					airdropBox.GetComponent<Animation>().Play();
					airdropBox.GetComponent<AudioSource>().Play();
					airdropBox.transform.Find("Dust").GetComponent<ParticleSystem>().Play();
					// Clearing the handler stops further collision reports once landed.
					airdropBox.transform.GetComponentInChildren<AirdropBehaviour>().onEnter = null;
				}
			}
			else
			{
				// The box stays hidden until the lifetime, counted from construction, reaches
				// dropDelay; it then appears and the beacon's particles stop.
				if (LifeTime >= Settings.Instance.airdropSettings.dropDelay)
				{
					startedDrop = true;
					airdropBox.SetActive(true);
					foreach (var ps in beacon.GetComponentsInChildren<ParticleSystem>())
					{
						ps.Stop();
					}
				}
			}
		}

		private void UpdateDropped()
		{
			if (IsOpened)
			{
				// Once openIndicatorTime has passed since opening, the indicator stays on.
				if (Time.time - openTime > Settings.Instance.airdropSettings.openIndicatorTime)
				{
					openIndicator.SetActive(true);
				}
				else
				{
					// Blinks with a period of two loop durations; e.g. duration 0.5 and time 1.2
					// give int(2.4) = 2, which is even, so the indicator is on.
					openIndicator.SetActive((int)(Time.time / Settings.Instance.airdropSettings.openIndicatorLoopDuration) % 2 == 0);
				}
			}
		}
	}
}
