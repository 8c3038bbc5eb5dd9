/*
 * Adds a Type extension that reports whether a type implements an interface.
 */
using System;
using UnityEngine;

internal static class Extensions
{
	public static bool ImplementsInterface(this Type type, Type i)
	{
		Type[] interfaces = type.GetInterfaces();
		if (!i.IsGenericTypeDefinition)
		{
			foreach (Type x in interfaces)
			{
				if (x == i)
				{
					return true;
				}
			}
		}
		else
		{
			// For an open generic such as IList<>, any closed IList<T> the type implements counts
			// as a match.
			foreach (Type type2 in interfaces)
			{
				if (type2.IsGenericType && type2.GetGenericTypeDefinition() == i)
				{
					return true;
				}
			}
		}
		return false;
	}
}
