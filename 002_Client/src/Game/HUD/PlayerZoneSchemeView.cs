/*
 * Shows the zone scheme panel and drives zone effects through global shader values. The panel
 * starts hidden and Enabled shows or hides it. UpdatePlayerImage sends the escape distance, the
 * direction to the zone relative to the camera, a pulse value and a vignette colour that eases
 * over time. UpdateStateTime writes the countdown label.
 */
using Client.Game.Zone;
using Client.UI;
using Client.UI.Concealers;
using Client.UI.Concealers.Builders;
using UnityEngine;

namespace Client.Game.HUD
{    
    internal class PlayerZoneSchemeView
    {
        private readonly IObjectConcealer concealer;
        
        /// <summary>
        /// Persists between frames so the colour can blend gradually toward its target instead of
        /// jumping.
        /// </summary>
        private Color zoneVignetteColor = new Color32(0, 213, 255, 255);
        private CameraController camController;
        private ITextMeshProUGUIAdapter timeLabel;

        public PlayerZoneSchemeView(CameraController cameraController,
                                    Transform canvasTransform,
                                    ConcealerBuilder concealerBuilder)
        {
            camController = cameraController;

            Transform root = UnityEngine.Object.Instantiate(Resources.Load<Transform>(ResourcesInfo.playerZoneSchemePrefabPath));
            root.transform.SetParent(canvasTransform, false);

            timeLabel = root.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Time");

            concealerBuilder.IsVisibleAtStart = false;
            concealerBuilder.TargetObject = root.gameObject;
            concealer = concealerBuilder.BuildConcealer();
        }
        
        public bool Enabled
        {
            get { return concealer.IsVisible; }
            set
            {
                if (value)
                {
                    concealer.Show();
                }
                else
                {
                    concealer.Hide();
                }
            }
        }
        
        public void UpdatePlayerImage(float playerEscapeProgress, Vector2 directionToCurrentZone)
        {   
            // Rotating by the negative camera yaw gives the direction as seen from the camera.
            // Example: yaw 90 and direction (0,1) give (-1,0).
            var camRot = Quaternion.Euler(0.0f, -camController.CameraRotationDeg, 0);
                
            Vector3 zoneDirV = new Vector3(directionToCurrentZone.x, 0, directionToCurrentZone.y);
            zoneDirV = camRot * zoneDirV;
                
            Shader.SetGlobalFloat("_ZoneDistance", 1.0f - playerEscapeProgress);
            Shader.SetGlobalVector("_ZoneVector", new Vector2(zoneDirV.x, zoneDirV.z));
            // Sine pulse that swings between 0.62 and 1.38.
            Shader.SetGlobalFloat("_AnimationTime", Mathf.Sin(Time.time * 4.5f) * 0.38f + 1.0f);

            // Eases toward cyan while escape progress is positive, and toward red twice as fast
            // otherwise. The blend factor depends on frame time.
            if (playerEscapeProgress > 0.0f)
            {
                zoneVignetteColor = Color.Lerp(zoneVignetteColor, new Color32(0, 213, 255, 255), Time.deltaTime * 5.0f);
            }
            else
            {
                zoneVignetteColor = Color.Lerp(zoneVignetteColor, Color.red, Time.deltaTime * 10.0f);
            }
            Shader.SetGlobalColor("_ZoneVignetteColor", zoneVignetteColor);
        }

        public void UpdateStateTime(ZoneState state, int minutsLeft, int secondsLeft)
        {
            // In the ZoneLimited state the label keeps its last text.
            if (state.Equals(ZoneState.ZoneLimited))
            {
                return;
            }
            
            // Two-digit fields: 3 and 7 give "03:07".
            timeLabel.Text = string.Format("{0:00}:{1:00}", minutsLeft, secondsLeft);
        }
    }
}
