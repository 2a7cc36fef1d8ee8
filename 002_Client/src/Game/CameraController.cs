using Client.Game.Attributes;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// The game camera behind the local avatar: it turns around the avatar by RotateCamera
    /// (degrees), rises by the avatar's CameraHeightOffset, kicks back on shots and hits, swings
    /// to the finishing angle during a finishing, eases in while the avatar idles, and stays put
    /// over the body after death (DeathCamMode). It moves the scene's main camera in LateUpdate.
    /// </summary>
    internal class CameraController
    {
        internal enum Mode
        {
            Avatar,
            AvatarFinishing,
            Death
        }

        private const float Distance = 9f;
        private const float Height = 11f;
        private const float FinishingTurnSpeed = 180f;
        private const float KickReturnSpeed = 8f;
        private const float ShotKick = 0.05f;
        private const float PunchKick = 0.3f;
        private const float IdleTime = 5f;
        private const float IdleCloseUp = 0.85f;
        private const float ZoomSpeed = 2f;

        private readonly GameManager gameManager;
        private float rotation;
        private float finishingRotation;
        private Vector3 finishingTarget;
        private Vector3 kick;
        private Vector3 lastTarget;
        private float lastMoveTime;
        private float zoom = 1f;

        internal CameraController(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal Mode CameraMode { get; private set; }

        /// <summary>
        /// Keeps the camera over where the local avatar died.
        /// </summary>
        internal bool DeathCamMode { get; set; }


        /// <summary>
        /// The camera's heading around the avatar, in degrees (0 looks along +z).
        /// </summary>
        internal float CameraRotationDeg { get { return rotation; } }

        internal float CameraRotationRad { get { return rotation * Mathf.Deg2Rad; } }

        /// <summary>
        /// The camera's forward direction on the ground plane.
        /// </summary>
        internal Vector3 DirectionHorizontal
        {
            get { return Quaternion.Euler(0f, rotation, 0f) * Vector3.forward; }
        }

        internal void RotateCamera(float degrees)
        {
            if (CameraMode == Mode.AvatarFinishing)
            {
                return;
            }

            rotation = Mathf.Repeat(rotation + degrees, 360f);
        }

        /// <summary>
        /// Swings the camera to the finishing's angle (degrees), looking at the target.
        /// </summary>
        internal void StartFinishing(float angle, Vector3 target)
        {
            CameraMode = Mode.AvatarFinishing;
            finishingRotation = angle;
            finishingTarget = target;
        }

        /// <summary>
        /// The local avatar moved, took damage or shot: the camera leaves its idle close-up.
        /// </summary>
        internal void UpdateLastMoveTime()
        {
            lastMoveTime = Time.time;
        }

        /// <summary>
        /// A shot of the local avatar: the camera kicks back by the weapon's recoil.
        /// </summary>
        internal void Fire(AttributesContainer attributes)
        {
            UpdateLastMoveTime();
            kick -= DirectionHorizontal * ShotKick * Mathf.Max(0f, attributes.GetCalculatedValue(AttributeType.WeaponRecoil));
        }

        /// <summary>
        /// The local avatar was hit from the direction: the camera is pushed along it.
        /// </summary>
        internal void AimPunch(Vector3 direction)
        {
            direction.y = 0f;
            kick += direction.normalized * PunchKick;
        }

        internal void LateUpdate()
        {
            AvatarController avatar = gameManager.AvatarManager.LocalAvatar;
            if (CameraMode == Mode.AvatarFinishing &&
                (avatar == null || avatar.CurrentState != AvatarController.State.Finishing))
            {
                CameraMode = Mode.Avatar;
            }

            if (DeathCamMode || avatar == null)
            {
                CameraMode = Mode.Death;
            }
            else if (CameraMode == Mode.Death)
            {
                CameraMode = Mode.Avatar;
            }

            Vector3 target = lastTarget;
            if (CameraMode == Mode.AvatarFinishing)
            {
                rotation = Mathf.MoveTowardsAngle(rotation, finishingRotation, FinishingTurnSpeed * Time.deltaTime);
                target = finishingTarget;
            }
            else if (CameraMode == Mode.Avatar)
            {
                target = avatar.character.transform.position +
                         Vector3.up * avatar.attributes.GetCalculatedValue(AttributeType.CameraHeightOffset);
            }

            lastTarget = target;
            kick = Vector3.Lerp(kick, Vector3.zero, Mathf.Clamp01(KickReturnSpeed * Time.deltaTime));

            Camera camera = Camera.main;
            if (camera == null)
            {
                return;
            }

            // After IdleTime without a move the camera eases in closer, and back out on a move.
            float targetZoom = Time.time - lastMoveTime > IdleTime ? IdleCloseUp : 1f;
            zoom = Mathf.MoveTowards(zoom, targetZoom, ZoomSpeed * Time.deltaTime);

            Quaternion heading = Quaternion.Euler(0f, rotation, 0f);
            camera.transform.position = target + heading * new Vector3(0f, Height, -Distance) * zoom + kick +
                                        CameraShake.Offset;
            camera.transform.rotation = Quaternion.LookRotation(target - camera.transform.position);
        }
    }
}
