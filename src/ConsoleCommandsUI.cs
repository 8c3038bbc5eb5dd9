/*
 * Console commands under the "ui." prefix that list the loaded views and enter or exit a view by
 * type name. Matching is a case-insensitive substring test on the view's type name, and only the
 * first match in load order is acted on. All three commands return silently when the loader or its
 * view list is missing.
 */
using QFSW.QC;
using System;
using PhantomBrigade.Data;
using PhantomBrigade.Combat;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;

[CommandPrefix("ui.")]
public static class ConsoleCommandsUI
{
    [Command]
    public static void List()
    {
        CIViewLoader cil = CIViewLoader.ins;
        if (cil == null || cil.viewsLoaded == null)
        {
            return;
        }

        QuantumConsole.Instance.LogToConsole(string.Format("{0} views loaded:\n", cil.viewsLoaded.Count));

        foreach (var view in cil.viewsLoaded)
        {
            if (view == null)
            {
                continue;
            }

            // Each line shows the parent anchor name without "Anchor_", then the view object name,
            // then its type name; the view needs a parent transform.
            QuantumConsole.Instance.LogToConsole("- " + view.transform.parent.name.Replace("Anchor_", "") + " / " + view.name + " (" + view.GetType().Name + ")");
        }
    }

    [Command]
    public static void TryEntry(string type)
    {
        CIViewLoader cil = CIViewLoader.ins;
        if (cil == null || cil.viewsLoaded == null)
        {
            return;
        }

        foreach (var view in cil.viewsLoaded)
        {
            if (view == null)
            {
                continue;
            }

            // A partial name such as "inventory" matches CIViewInventory, but a broad term can
            // match an earlier view first, and that view is the one entered.
            if (view.GetType().Name.Contains(type, StringComparison.InvariantCultureIgnoreCase))
            {
                QuantumConsole.Instance.LogToConsole("Entering view " + view.GetType().Name);
                view.TryEntry();
                return;
            }
        }
    }

    [Command]
    public static void TryExit(string type)
    {
        CIViewLoader cil = CIViewLoader.ins;
        if (cil == null || cil.viewsLoaded == null)
        {
            return;
        }

        foreach (var view in cil.viewsLoaded)
        {
            if (view == null)
            {
                continue;
            }

            if (view.GetType().Name.Contains(type, StringComparison.InvariantCultureIgnoreCase))
            {
                QuantumConsole.Instance.LogToConsole("Exiting view " + view.GetType().Name);
                // Exiting uses the same first-match rule as TryEntry, so the view closed is the
                // first one in load order whose type name contains the text.
                view.TryExit();
                return;
            }
        }
    }

}
