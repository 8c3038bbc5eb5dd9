/*
 * Static Action hook that stays null until assigned, and invoking a null delegate throws.
 */
using System;
using UnityEngine;

public static class EntitySceneTest
{
	public static Action updateAction;
}
