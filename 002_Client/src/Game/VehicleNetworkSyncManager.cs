/*
 * Keeps the latest packet per vehicle id, stamped with the local clock when it arrives, and each
 * frame eases every known vehicle towards where that packet's velocity carries it. The two
 * Update…NetworkData calls only store data, and Update alone moves vehicles, so a packet shows
 * from the next Update on.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Client.Game
{
    /// <summary>
    /// Moves the vehicles that other players drive (or nobody drives) from their packets: the
    /// last known place, turn and velocity, and for a driven one its driver's controls. Update
    /// blends each towards where that motion leads now; the vehicle the local player drives is
    /// left to its own physics.
    /// </summary>
    internal class VehicleNetworkSyncManager
    {
        private const float MaxExtrapolation = 0.5f;
        /// <summary>
        /// Fraction of the remaining gap closed a second; at 60 frames a second each frame moves
        /// about 0.13 of the way.
        /// </summary>
        private const float BlendSpeed = 8f;

        private class NetworkData
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 velocity;
            public int controls;
            /// <summary>
            /// Local Time.time at arrival, not a server time, so network delay is not counted in
            /// the extrapolation.
            /// </summary>
            public float receiveTime;
        }

        private readonly GameManager gameManager;
        private readonly Dictionary<int, NetworkData> data = new Dictionary<int, NetworkData>();

        internal VehicleNetworkSyncManager(GameManager gameManager)
        {
            this.gameManager = gameManager;
        }

        internal void UpdateNotControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation,
            Vector3 velocity)
        {
            // A vehicle nobody drives gets controls 0, which Update loads into it each frame.
            Set(vehicleId, position, rotation, velocity, 0);
        }

        internal void UpdateControlledVehicleNetworkData(int vehicleId, Vector3 position, Quaternion rotation,
            Vector3 velocity, int controls)
        {
            Set(vehicleId, position, rotation, velocity, controls);
        }

        internal void Update()
        {
            int localId = gameManager.AvatarManager.LocalAvatarId;
            foreach (KeyValuePair<int, NetworkData> pair in data)
            {
                Vehicle.Vehicle vehicle = gameManager.VehicleManager.GetVehicle(pair.Key);
                // A negative local id means no local avatar, so then no vehicle counts as driven
                // locally. Entries whose vehicle is missing or destroyed stay stored but are
                // skipped.
                if (vehicle == null || vehicle.Destroyed || (localId >= 0 && vehicle.DriverId == localId))
                {
                    continue;
                }

                NetworkData entry = pair.Value;
                // Example: velocity (10,0,0) and a packet 0.2 s old give a target 2 units ahead;
                // past 0.5 s the target stops advancing.
                float ahead = Mathf.Clamp(Time.time - entry.receiveTime, 0f, MaxExtrapolation);
                Vector3 target = entry.position + entry.velocity * ahead;
                // A frame of 0.125 s or longer gives t = 1, a snap to the target.
                float t = Mathf.Clamp01(BlendSpeed * Time.deltaTime);
                Transform transform = vehicle.gameObject.transform;
                transform.position = Vector3.Lerp(transform.position, target, t);
                transform.rotation = Quaternion.Slerp(transform.rotation, entry.rotation, t);
                vehicle.controls.LoadFromInt(entry.controls);
            }
        }

        private void Set(int vehicleId, Vector3 position, Quaternion rotation, Vector3 velocity, int controls)
        {
            // Each packet replaces the last one received, with no check of order.
            NetworkData entry;
            if (!data.TryGetValue(vehicleId, out entry))
            {
                entry = new NetworkData();
                data[vehicleId] = entry;
            }

            entry.position = position;
            entry.rotation = rotation;
            entry.velocity = velocity;
            entry.controls = controls;
            entry.receiveTime = Time.time;
        }
    }
}
