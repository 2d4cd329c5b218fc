/*
 * Keeps the ordered list of drawing primitives that belong to one BaseView2DBox, with an optional
 * lookup by name. New primitives come only from Add, which builds them for the parent and hands
 * them to parent.InitNewPrimitive. The name dictionary is created on the first named Add. Removing
 * a primitive disposes it and drops its name. The IList members that would insert or replace items
 * throw, so every item passes through Add.
 */
using System;
using System.Collections.Generic;
using AvlNet;

namespace HMI.Controls {
	public sealed class View2DBoxPrimitivesCollection : IList<View2DBoxPrimitive> {
		BaseView2DBox parent;
		List<View2DBoxPrimitive> items;
		/// <summary>
		/// Created on the first Add(string); while it is null no name exists, and the name lookups
		/// treat that as not found.
		/// </summary>
		Dictionary<string, View2DBoxPrimitive> nameMap;
		
		internal View2DBoxPrimitivesCollection(BaseView2DBox parent) {
			if (parent == null) {
				throw new ArgumentNullException("parent");
			}
			this.parent = parent;
			this.items = new List<View2DBoxPrimitive>();
		}
		
		public int Count {get {return items.Count;}}
		public View2DBoxPrimitive this[int index] {get {return items[index];}}
		public View2DBoxPrimitive this[string name] {
			get {
				// Throws KeyNotFoundException both when no name map exists yet and, through the
				// dictionary, when the name is missing.
				if (nameMap == null) {
					throw new KeyNotFoundException();
				}
				return nameMap[name];
			}
		}
		
		public int IndexOf(View2DBoxPrimitive item) {return items.IndexOf(item);}

		public int IndexOf(string name) {
			if (nameMap == null) {
				return -1;
			}
			View2DBoxPrimitive foundItem;
			if (!nameMap.TryGetValue(name, out foundItem)) {
				return -1;
			}
			return items.IndexOf(foundItem);
		}

		public bool Contains(View2DBoxPrimitive item) {return items.Contains(item);}

		public IEnumerator<View2DBoxPrimitive> GetEnumerator() {return items.GetEnumerator();}

		public View2DBoxPrimitive Add() {
			View2DBoxPrimitive newItem = new View2DBoxPrimitive(parent);
			items.Add(newItem);
			// The item is added to the list before the parent sets it up, so it is already there
			// when InitNewPrimitive runs.
			parent.InitNewPrimitive(newItem);
			return newItem;
		}

		public View2DBoxPrimitive Add(string name) {
			if (string.IsNullOrWhiteSpace(name)) {
				throw new ArgumentException("Invalid primitive name specified.", "name");
			}
			// Names are checked before Add(), so a rejected name leaves the list unchanged.
			if (nameMap == null) {
				nameMap = new Dictionary<string, View2DBoxPrimitive>();
			} else if (nameMap.ContainsKey(name)) {
				throw new ArgumentException("Primitive with specified name is already registered.");
			}
			View2DBoxPrimitive item = Add();
			nameMap.Add(name, item);
			return item;
		}
		
		void RemoveFromNameMap(View2DBoxPrimitive item) {
			if (nameMap == null) {
				return;
			}
			// Searches by value. The break is needed because removing from a Dictionary inside
			// foreach makes the next step throw. An item has at most one name, since Add(string)
			// always registers a new item.
			foreach (var pair in nameMap) {
				if (pair.Value == item) {
					nameMap.Remove(pair.Key);
					break;
				}
			}
		}
		
		public bool Remove(View2DBoxPrimitive item) {
			if (item == null) {
				return false;
			}
			if (!items.Remove(item)) {
				return false;
			}
			// Only an item that was really in this collection gets disposed; any other item
			// returns false and is left untouched.
			item.Dispose();
			RemoveFromNameMap(item);
			return true;
		}

		public bool Remove(string name) {
			if (nameMap == null) {
				return false;
			}
			View2DBoxPrimitive item;
			if (!nameMap.TryGetValue(name, out item)) {
				return false;
			}
			return Remove(item);
		}
		
		public void RemoveAt(int index) {
			// A bad index throws here, before anything is removed or disposed.
			var item = items[index];
			items.RemoveAt(index);
			item.Dispose();
			RemoveFromNameMap(item);
		}
		
		public void Clear() {
			// Each item is disposed, last to first, before the list and the name map are emptied.
			for (int i = items.Count - 1; i >= 0; i--) {
				items[i].Dispose();
			}
			items.Clear();
			if (nameMap != null) {
				nameMap.Clear();
			}
		}
		
		#region IList implementation
		
		/// <summary>
		/// Reports read-only to ICollection users even though Remove and Clear work; only the
		/// generic Add, Insert and the index setter are blocked.
		/// </summary>
		bool ICollection<View2DBoxPrimitive>.IsReadOnly {get {return true;}}
		
		View2DBoxPrimitive IList<View2DBoxPrimitive>.this[int index] {
			get {return items[index];}
			set {throw new InvalidOperationException("Collection items cannot be set manually.");}
		}
		
		void IList<View2DBoxPrimitive>.Insert(int index, View2DBoxPrimitive item) {
			throw new InvalidOperationException("Collection items cannot be set manually.");
		}
		
		void ICollection<View2DBoxPrimitive>.Add(View2DBoxPrimitive item) {
			throw new InvalidOperationException("Collection items cannot be set manually.");
		}
		
		void ICollection<View2DBoxPrimitive>.CopyTo(View2DBoxPrimitive[] array, int arrayIndex) {
			items.CopyTo(array, arrayIndex);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return ((System.Collections.IEnumerable)items).GetEnumerator();
		}
		
		#endregion
	}
}
