/*
 * Static registry of GameObjects, each tagged with an instance id and a description string.
 * Callers add entries to instances themselves, since the constructor does not register one.
 * Lookups scan the whole list in order, and DestroyDesc destroys the matching objects and drops
 * their entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CRClassModule
{
	public class ComponentTracker
	{
		public static List<ComponentTracker> instances = new List<ComponentTracker>();

		//What instance does this belong to
		public int instanceID;

		//What this is in the heirarchy
		public GameObject component;

		//To be used to describe what this component does - Component/Item/Buff/etc
		public string componentDesc;

		public ComponentTracker(int InstanceID, GameObject Component, string ComponentDesc)
		{
			instanceID = InstanceID;
			component = Component;
			componentDesc = ComponentDesc;
		}

		/// <summary>
		/// Returns the first entry with this id, whatever its description, or null if none matches.
		/// </summary>
		public static GameObject FindID(int ID)
		{
			for (int i = 0; i < instances.Count; i++)
			{
				if (instances[i].instanceID == ID) return instances[i].component;
			}
			return null;
		}

		public static GameObject FindDesc(int ID, string desc)
		{
			for (int i = 0; i < instances.Count; i++)
			{
				if (instances[i].componentDesc == desc && instances[i].instanceID == ID) return instances[i].component;
			}
			return null;
		}

		public static List<GameObject> FindDescList(int ID, string desc)
		{
			// Returns an empty list, never null, when nothing matches.
			List<GameObject> list = new List<GameObject>();
			for (int i = 0; i < instances.Count; i++)
			{
				if (instances[i].componentDesc == desc && instances[i].instanceID == ID)
				{
					list.Add(instances[i].component);
				}
			}
			return list;
		}

		public static void DestroyDesc(int ID, string desc)
		{
			for (int i = 0; i < instances.Count; i++)
			{
				if (instances[i].componentDesc == desc && instances[i].instanceID == ID)
				{
					UnityEngine.Object.Destroy(instances[i].component);
					instances.RemoveAt(i);
					// RemoveAt shifts later entries down by one, so i steps back to check the
					// entry that moved into this slot.
					i--;
				}
			}
		}
	}
}
