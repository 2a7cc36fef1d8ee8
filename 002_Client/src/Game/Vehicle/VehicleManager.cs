/*
 * Keeps the active vehicles by id and recycles their objects through a stack. Twenty-one vehicles
 * are built and hidden up front. CreateVehicle pops one, or builds a new one when the stack is
 * empty, and resets it. DestroyVehicle plays the explosion, empties the seats, removes the id and
 * pushes the object back onto the stack. Update drives every active vehicle once per frame, and
 * the two events forward vehicle collisions and weapon hits by vehicle id.
 */
using System;
using System.Collections.Generic;
using Client.MonoBehaviours;
using Client.Game;
using UnityEngine;

namespace Client.Game.Vehicle
{
	internal class VehicleManager
	{
		internal event Action<int, int, int, Vector3> OnVehicleHit;
		internal event Action<int, float> OnVehicleCollision;

		internal readonly GameManager gameManager;
		
		internal readonly Dictionary<int, Vehicle> vehicles = new Dictionary<int, Vehicle>();
		private readonly Stack<Vehicle> vehiclePool = new Stack<Vehicle>();

		private Vehicle GetVehicleFromPool()
		{
			Vehicle vehicle;
			if (vehiclePool.Count == 0)
			{
				vehicle = new Vehicle(this);
			}
			else
			{
				vehicle = vehiclePool.Pop();
				vehicle.SetActive(true);
			}

			return vehicle;
		}
		
		private void PutVehicleIntoPool(Vehicle vehicle)
		{
			vehicle.SetActive(false);
			vehiclePool.Push(vehicle);
		}

		internal VehicleManager(GameManager gameManager)
		{
			this.gameManager = gameManager;

			for (var i = 0; i < 21; i++)
			{
				var vehicle = new Vehicle(this);
				vehicle.SetActive(false);
				vehiclePool.Push(vehicle);
			}
		}

		internal Vehicle CreateVehicle(int id, Vector3 spawnPoint, Quaternion rotation, int health)
		{
			// Ids must be unique among active vehicles; a duplicate throws before a pooled object
			// is taken.
			if (vehicles.ContainsKey(id))
			{
				throw new Exception(string.Format("Vehicle with id {0} already created!", id));
			}

			var vehicle = GetVehicleFromPool();
			vehicle.Reset(id, spawnPoint, rotation, health);

			return vehicles[id] = vehicle;
		}

		internal Vehicle GetVehicle(int id)
		{
			if (vehicles.TryGetValue(id, out var res))
				return res;
			
			return null;
		}

		internal Vehicle GetNearestVehicleInRange(Vector3 pos, float maxDistance)
		{
			Vehicle nearest = null;
			var bestDist = float.MaxValue;

			foreach (var rec in vehicles)
			{
				var dist = Vector3.Distance(rec.Value.gameObject.transform.position, pos);
				
				// Vehicles farther than maxDistance are skipped, and when distances are equal the
				// later one in enumeration wins; the result is null when no vehicle is in range.
				if (dist > maxDistance || dist > bestDist)
					continue;

				nearest = rec.Value;
				bestDist = dist;
			}

			return nearest;
		}

		internal Vehicle GetVehicleByGameObject(GameObject gameObject)
		{
			foreach (var vehicle in vehicles.Values)
			{
				if (vehicle.gameObject == gameObject)
				{
					return vehicle;
				}
			}

			return null;
		}

		internal void InvokeCollisionEvent(Vehicle vehicle, float magnitude)
		{
			OnVehicleCollision?.Invoke(vehicle.Id, magnitude);
		}

		internal bool ProcessVehicleHit(GameObject gameObject, int shooterId, int damage)
		{
			// A hit on a child collider that carries ColliderParent is redirected to its parent
			// object before being matched against the vehicle roots.
			var parent = gameObject.GetComponent<ColliderParent>();
			if (parent != null)
			{
				gameObject = parent.parent;
			}
			
			foreach (var vehicle in vehicles.Values)
			{
				if (gameObject.GetInstanceID() == vehicle.gameObject.GetInstanceID())
				{
					OnVehicleHit?.Invoke(shooterId, vehicle.Id, damage, vehicle.rigidBody.transform.position);
					return true;
				}
			}

			// False tells the caller that the object is not an active vehicle.
			return false;
		}

		internal void Update()
		{
			foreach(var rec in vehicles)
			{
				rec.Value.Update();
			}
		}

		internal void DestroyVehicle(int id)
		{
			if (!vehicles.TryGetValue(id, out var vehicle))
				return;
			
			gameManager.EffectManager.CreateVehicleExplosion(vehicle.gameObject.transform.position, vehicle.gameObject.transform.rotation);
			vehicle.Destroy();

			// The id is removed before pooling, so the same id can be created again.
			vehicles.Remove(id);
			PutVehicleIntoPool(vehicle);
		}
	}
}
