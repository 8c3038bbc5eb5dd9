/*
 * Field-only attribute that carries an optional alias string; the parameterless constructor leaves
 * alias null.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public class BinaryDataAttribute : Attribute
    {
        public string alias;

        public BinaryDataAttribute()
        {
        }

        public BinaryDataAttribute(string alias)
        {
            this.alias = alias;
        }
    }
}
