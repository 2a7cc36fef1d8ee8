/*
 * Death screen with a respawn countdown. The panel is created hidden under the HUD canvas. Each
 * Show method sets the death text, stores the timeout and shows the panel. Update counts down
 * every frame, redraws the seconds label when the value changes, and hides the panel once the time
 * runs out.
 */
using System;
using Client.Network.Game;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{   
    internal class RespawnTimer
    {
        private Text youKilledByLabel;
        private Text timeLeftLabel;
        private float timeLeft = 0.0f;
        private int lastTimeLeft = 0; //полезно использовать только секунды.
        private readonly IObjectConcealer concealer;

        public RespawnTimer(HUDView hud)
        {
            Transform root = UnityEngine.Object.Instantiate(Resources.Load<Transform>(ResourcesInfo.respawnTimerPrefabPath), hud.canvas.transform, false);
            youKilledByLabel = root.FindChildComponent<Text>("KilledBy");
            timeLeftLabel = root.FindChildComponent<Text>("RespawnTimer");
            // Starts hidden and is driven by the HUD as its updater.
            var tempConc = new AlphaScaleConcealer(root.gameObject, isVisibleAtStart: false);
            tempConc.SetUpdater(hud);
            concealer = tempConc;
        }

        public void ShowKilledByPlayer(string killerName, float timeout)
        {
			youKilledByLabel.text = string.Format("ВАС УБИЛ ИГРОК\n<color=red>{0}</color>", killerName);
			ShowMessage(timeout);
		}

		public void ShowKilledByForce(DamageSource damageSource, float timeout)
		{
			switch (damageSource)
			{
				case DamageSource.Height:
					youKilledByLabel.text = string.Format("Вы упали и разбились");
					break;

				case DamageSource.Vehicle:
					youKilledByLabel.text = string.Format("Вы попали под машину и погибли!");
					break;

				case DamageSource.VehicleExplosion:
					youKilledByLabel.text = string.Format("Вас убило взрывной волной!");
					break;

				case DamageSource.Zone:
					youKilledByLabel.text = string.Format("Вы погибли под воздействием зоны");
					break;

				default:
					// Any DamageSource value without a message throws instead of showing the
					// panel.
					throw new NotImplementedException();
			}

			ShowMessage(timeout);
		}

        public void Update()
        {
            // A value of 0 or less means no countdown is running, so nothing is updated.
            if (timeLeft <= 0.0f)
            {
                return;
            }

            timeLeft -= Time.deltaTime;

            if (timeLeft < 0.0f)
            {
                timeLeft = 0.0f;
                concealer.Hide();
            }

            // Whole seconds modulo 60. Example: 5.9 shows 5, and 65.2 also shows 5.
            int timer = ((int)timeLeft % 60);

            // The label is rewritten only when the shown second changes, so it is not reformatted
            // every frame.
            if (timer != lastTimeLeft)
            {
                lastTimeLeft = timer;
                timeLeftLabel.text = String.Format("Возрождение через: {0}", timer);
            }
        }

        public void Hide()
        {
            // Does not reset timeLeft, so a running countdown continues and hides the panel again
            // when it ends.
            concealer.Hide();
        }

        private void ShowMessage(float timeout)
        {
            timeLeft = timeout;
            concealer.Show();
        }
    }

}
