/*
 * Serializable base that gives every combat link one holder GameObject reference.
 */
using System;
using UnityEngine;
using Shapes;

[Serializable]
public class WorldUILink
{
    public GameObject holder;
}
