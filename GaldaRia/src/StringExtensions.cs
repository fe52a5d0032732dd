/*
 * Extracts the text between two optional anchors, searching for the end anchor only after the
 * start anchor.
 */
using System;

namespace GaldaRia
{
	public static class StringExtensions
	{
		public static string Between(this string @this, string from = null, string until = null, StringComparison comparison = StringComparison.InvariantCulture)
		{
			int fromLength = (from ?? string.Empty).Length;
			int startIndex = !string.IsNullOrEmpty(from) ? @this.IndexOf(from, comparison) + fromLength : 0;

			// IndexOf returns -1 when from is missing, which makes startIndex fromLength - 1. For
			// example, "a[b]c".Between("[", "]") finds startIndex 2 and endIndex 3 and returns
			// "b".
			if (startIndex < fromLength)
			{
				throw new ArgumentException("from: Failed to find an instance of the first anchor");
			}

			int endIndex = !string.IsNullOrEmpty(until) ? @this.IndexOf(until, startIndex, comparison) : @this.Length;

			if (endIndex < 0)
			{
				throw new ArgumentException("until: Failed to find an instance of the last anchor");
			}

			return @this.Substring(startIndex, endIndex - startIndex);
		}
	}
}
