// Stand-in for PoolManager (PathologicalGames): named spawn pools that make prefabs from the prefab table and reuse despawned ones.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	/// <summary>The pools by name; a pool is created on first use (the scene has one for every name the game uses).</summary>
	public class SpawnPoolsDict
	{
		readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		public SpawnPool this[string poolName] {
			get {
				SpawnPool pool;
				if (!pools.TryGetValue(poolName, out pool) || pool == null) {
					GameObject go = new GameObject(poolName);
					pool = go.AddComponent<SpawnPool>();
					pool.poolName = poolName;
					pools[poolName] = pool;
				}
				return pool;
			}
		}

		public bool TryGetValue(string poolName, out SpawnPool spawnPool)
		{
			spawnPool = this[poolName];
			return true;
		}

		public bool ContainsKey(string poolName)
		{
			return this[poolName] != null;
		}
	}

	public class SpawnPool : MonoBehaviour
	{
		public string poolName = "";

		readonly HashSet<Transform> spawned = new HashSet<Transform>();
		readonly Dictionary<Transform, string> prefabOf = new Dictionary<Transform, string>();
		readonly Dictionary<string, List<Transform>> despawned = new Dictionary<string, List<Transform>>();
		readonly Dictionary<string, int> made = new Dictionary<string, int>();

		/// <summary>An instance of the prefab of that name (Resources.Load), reused if one was despawned, under parent and active.</summary>
		public Transform Spawn(string prefabName, Transform parent)
		{
			Transform inst = null;
			List<Transform> free;
			if (despawned.TryGetValue(prefabName, out free)) {
				while (inst == null && free.Count > 0) {
					inst = free[free.Count - 1];
					free.RemoveAt(free.Count - 1);
				}
			}
			if (inst == null) {
				GameObject prefab = Resources.Load<GameObject>(prefabName);
				if (prefab == null) {
					Debug.LogError("SpawnPool " + poolName + ": no prefab named " + prefabName);
					return null;
				}
				GameObject go = Object.Instantiate(prefab, parent, false);
				int n;
				made.TryGetValue(prefabName, out n);
				made[prefabName] = ++n;
				go.name = prefabName + n.ToString("000");
				inst = go.transform;
				prefabOf[inst] = prefabName;
			}
			inst.SetParent(parent, false);
			spawned.Add(inst);
			inst.gameObject.SetActive(true);
			return inst;
		}

		/// <summary>Deactivates the instance and keeps it under the pool for the next Spawn of its prefab.</summary>
		public void Despawn(Transform instance)
		{
			if (!spawned.Remove(instance)) {
				Debug.LogError("SpawnPool " + poolName + ": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool");
				return;
			}
			instance.gameObject.SetActive(false);
			instance.SetParent(transform, false);
			List<Transform> free;
			if (!despawned.TryGetValue(prefabOf[instance], out free)) despawned[prefabOf[instance]] = free = new List<Transform>();
			free.Add(instance);
		}

		public bool IsSpawned(Transform instance)
		{
			return instance != null && spawned.Contains(instance);
		}
	}
}
