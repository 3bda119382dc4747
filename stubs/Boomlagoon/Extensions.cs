// Stand-in for the Boomlagoon JSON library (Boomlagoon.JSON): its list helper Pop.
using System.Collections.Generic;

namespace Boomlagoon.JSON
{
	public static class Extensions
	{
		/// <summary>Removes the last item of the list and returns it.</summary>
		public static T Pop<T>(this List<T> list)
		{
			T last = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return last;
		}
	}
}
