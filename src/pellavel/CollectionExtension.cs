using System;
using System.Collections;
using System.Collections.Generic;

namespace pellavel
{
	public static class CollectionExtension
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}

		/// <summary>
		/// For untyped collections such as a Transform's children; each item is cast to T.
		/// </summary>
		public static void ForEach<T>(this IEnumerable items, Action<T> action)
		{
			foreach (T item in items)
				action(item);
		}

		/// <summary>
		/// A new array holding first, then the array's own elements.
		/// </summary>
		public static object[] AddToBegin(this object[] array, params object[] first)
		{
			var result = new object[first.Length + array.Length];
			first.CopyTo(result, 0);
			array.CopyTo(result, first.Length);
			return result;
		}
	}
}
