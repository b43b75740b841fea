/*
 * Picks items at random with a chance in proportion to their integer weight. Add keeps only
 * positive weights. UpdateIndex must run after the last Add to sort the entries heaviest first and
 * total their weights, which GetRandomItem then walks cumulatively. WeightedListTest logs observed
 * draw percentages beside the weights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Util
{
	public class WeightedList<T>
	{
		public class Entry : IComparable<Entry>
		{
			public int weight;
			public T item;

			public Entry(int weight, T item)
			{
				this.weight = weight;
				this.item = item;
			}

			/// <summary>
			/// The order is reversed so that List.Sort puts larger weights first.
			/// </summary>
			public int CompareTo(Entry other)
			{
				if (weight == other.weight)
				{
					return 0;
				}
				else if (weight > other.weight)
				{
					return -1;
				}
				else
				{
					return 1;
				}
			}
		}
		
		public List<Entry> entries = new List<Entry>();

		int weightTotal;

		public WeightedList()
		{
		}

		public void Add(int weight, T item)
		{
			if (weight > 0)
			{
				entries.Add(new Entry(weight, item));
			}
		}

		public void UpdateIndex()
		{
			entries.Sort();
			weightTotal = 0;
			foreach (Entry e in entries)
			{
				weightTotal += e.weight;
			}
		}

		public T GetRandomItem()
		{
			// The integer Range excludes its maximum, so rand runs from 0 to weightTotal − 1. With
			// weights 25, 25, 20, 20, 10, rand 55 passes 25 and 50 and falls below 70, returning
			// the third entry.
			int rand = UnityEngine.Random.Range(0, weightTotal);
			int summedWeight = 0;
			foreach (Entry e in entries)
			{
				if (rand < (summedWeight + e.weight))
				{
					return e.item;
				}
				summedWeight += e.weight;
			}
			// Reached when no entry covers rand, as with an empty list.
			return default(T);
		}

	}

	public static class WeightedListTest
	{
		public static void Run()
		{
			int drawCount = 100000;
			WeightedList<string> list = new WeightedList<string>();
			list.Add(10, "Item A");
			list.Add(20, "Item B");
			list.Add(20, "Item C");
			list.Add(25, "Item D");
			list.Add(25, "Item E");
			// Add drops weight 0, so Item F gets no counter and never appears in the log.
			list.Add(0, "Item F");
			list.UpdateIndex();
			Dictionary<string, int> weightResults = new Dictionary<string, int>();
			Dictionary<string, int> countResults = new Dictionary<string, int>();
			foreach (WeightedList<string>.Entry e in list.entries)
			{
				countResults.Add(e.item, 0);
				weightResults.Add(e.item, e.weight);
			}
			for (int i = 0; i < drawCount; ++i)
			{
				countResults[list.GetRandomItem()] += 1;
			}

			string results = "Drew " + drawCount + " items and got the following results:\n";
			foreach (KeyValuePair<string, int> pair in countResults)
			{
				// The weights total 100, so each weight is also its expected percentage.
				results += pair.Key + " : " + pair.Value + " (Weight: " + weightResults[pair.Key] + ", Actual: " + Mathf.RoundToInt(((float)pair.Value / (float)drawCount) * 100f) + "%)\n";
			}
			Debug.Log(results);
		}
	}
}
