/*
 * Adds In, which tells whether a value equals any of the listed values.
 */
using System;
using System.Linq;

internal static class Extensions
{
	public static bool In<T>(this T item, params T[] checkValues)
    {
    return checkValues.Contains(item);
	}
}
