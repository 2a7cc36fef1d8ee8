/*
 * Steering control for the HUD, made from left and right buttons under the canvas's Joysticks
 * object, with A and D as keyboard equivalents. Update moves Input toward -1 or 1 while a side is
 * held and eases it back to 0 on release. The Origin graphic is tilted to match. The control
 * starts hidden and fades at speed 10.
 */
using Client.MonoBehaviours;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
namespace Client.Game.HUD
{
	internal class SteerJoystick
	{
		public float Sensitivity { get; set; }
		public float Input { get; private set; }
		private Transform originTransform;
		private ExtendedButton buttonLeft;
		private ExtendedButton buttonRight;
		private float lastInput = 0;

		public readonly IObjectConcealer concealer;

		public SteerJoystick(HUDView hud)
		{
			// Units per second. At 60 fps, 7 moves Input about 0.117 per frame, so full deflection
			// takes about 0.14 s.
			Sensitivity = 7;

			var prefab = Resources.Load<Transform>(ResourcesInfo.steerJoystickPrefabPath);
			var joysticks = hud.canvas.transform.Find("Joysticks");

			var steerJoystick = UnityEngine.Object.Instantiate(prefab, joysticks, false);
			steerJoystick.name = prefab.name;

			originTransform = steerJoystick.Find("Origin");
			buttonLeft = steerJoystick.FindChildComponent<ExtendedButton>("ButtonLeft");
			buttonRight = steerJoystick.FindChildComponent<ExtendedButton>("ButtonRight");

			buttonLeft.pressOnPointerEnter = buttonRight.pressOnPointerEnter = true;

			var tempConc = new AlphaScaleConcealer(steerJoystick.gameObject, isVisibleAtStart: false);
			tempConc.Speed = 10;
			tempConc.SetUpdater(hud);
			concealer = tempConc;
		}

		public void Update()
		{
			// Left is checked first, so it wins when both sides are held.
			if (buttonLeft.IsPressed || UnityEngine.Input.GetKey(KeyCode.A))
			{
				Input -= Time.deltaTime * Sensitivity;
				if (Input < -1)
				{
					Input = -1;
				}
			}
			else if (buttonRight.IsPressed || UnityEngine.Input.GetKey(KeyCode.D))
			{
				Input += Time.deltaTime * Sensitivity;
				if (Input > 1)
				{
					Input = 1;
				}
			}
			else if(!Input.Equals(0))
			{
				// Lerp eases Input back toward 0 by a share of its current value each frame, not
				// by a fixed step.
				Input = Mathf.Lerp(Input, 0, Time.deltaTime * Sensitivity);
			}

			// The rotation is set only when Input has changed. Full input tilts Origin by -45 or
			// 45 degrees around Z.
			if(!lastInput.Equals(Input))
			originTransform.rotation = Quaternion.Euler(0, 0, Input * -45);

			lastInput = Input;
		}

	}
}
