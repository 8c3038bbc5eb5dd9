/*
 * Callback receiving the available events as a list of strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Linking
{
    public interface IOverworldEventsAvailableLink
    {
        void OnEventsAvailable(List<string> eventsAvailable);
    }
}
