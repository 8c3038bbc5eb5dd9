using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Reflection;
using Sirenix.OdinInspector;

public struct DataContainerLink<T> where T : DataContainer
{
    static Dictionary<Type, Type> containerToLinkerLookup = new Dictionary<Type, Type>();

    public string key;

    public DataContainerLink(T input)
    {
        key = input != null ? input.key : null;
    }

    [Button("Go to Key")]
    void TryOpeningLinker()
    {
        if (string.IsNullOrEmpty(key))
            return;

        Type typeContainer = typeof(T);

        if (!containerToLinkerLookup.TryGetValue(typeContainer, out var typeLinker))
        {
            typeLinker = typeof(DataMultiLinker<>).MakeGenericType(typeContainer);
            containerToLinkerLookup.Add(typeContainer, typeLinker);
        }

        var linker = UnityEngine.Object.FindObjectOfType(typeLinker);
        if (linker == null)
        {
            UnityEngine.Debug.Log($"Failed to find any GameObjects with component of type {typeLinker}");
            return;
        }

        const BindingFlags flags = BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Instance;
        var methodInfo = typeLinker.GetMethod("SetFilterAndSelect", flags);
        if (methodInfo == null) // DataEditor, DataEditorLocalization (which still inherit this method)
        {
            var methods = typeLinker.GetMethods(flags);
            UnityEngine.Debug.Log($"Failed to find SetAndApplyFilter method on type {typeLinker} | Methods:\n{methods.ToStringFormatted(multiLine: true, conversion: (x) => x.Name, prefix: "- ")}");
            return;
        }

        methodInfo.Invoke(linker, new object[] { key });
    }
}
