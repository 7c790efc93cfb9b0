/*
 * Holds SearchItem objects in an ArrayList and skips nulls on add. It can set every item's Updated
 * flag at once, or pick the value of the longest run of equal neighbouring values.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace AddinExpress.FuzzyDuplicateFinder
{
	[ComVisible(false)]
	internal class SearchItems : ArrayList
	{
		public SearchItems(bool ownObjects)
		{
		}
		
		internal void Dispose()
		{
			Clear();
		}

		internal int AddObject(SearchItem obj) 
		{
			if (obj != null)
				Add(obj);
			return 0;
		}

		internal void SetUpdatedState(bool isUpdated)
		{
			foreach (SearchItem item in this)
			{
				item.Updated = isUpdated;
			}
		}

		internal string GetOftenUsedValue()
		{
			String curVal = String.Empty;
			String maxVal = String.Empty;
			int curCnt = 0;
			int maxCnt = 0;

			// Counts runs, not totals: A,A,B,A gives runs A2, B1, A1 and returns A. On a tie the
			// earlier run wins, and an empty list returns String.Empty.
			foreach (SearchItem item in this)
			{
				if (curVal == item.Value)
				{
					curCnt++;
				}
				else
				{
					if (curCnt > maxCnt)
					{
						maxCnt = curCnt;
						maxVal = curVal;
					}
					curVal = item.Value;
					curCnt = 1;
				}
			}
			if (curCnt > maxCnt)
				return (curVal);
			else
				return (maxVal);
		}
	}
}
