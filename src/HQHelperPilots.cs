/*
 * Picks up to four living pilots at random from the player base and shows them in the HQ pilot
 * views. ResetSelections rebuilds the candidate and selected lists and gives view i the pilot at
 * position i. RedrawPilot later finds a pilot by id in that selection and refreshes only its
 * paired view, so it depends on the order ResetSelections produced.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using System.Linq;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

public class HQHelperPilots : MonoBehaviour
{
    public List<PilotViewBase> viewsPilots;
    public Dictionary<int, PilotViewBase> links = new Dictionary<int, PilotViewBase>();

    private List<PersistentEntity> pilotsCandidates = new List<PersistentEntity>();
    private List<PersistentEntity> pilotsSelected = new List<PersistentEntity>();

    protected static readonly int propertyID_IsOverworld = Animator.StringToHash("inOverworld");
    protected static readonly int propertyID_IsStationary = Animator.StringToHash("stationaryPose");

    public void ResetSelections()
    {
        this.links.Clear();

        PersistentContext contextP = Contexts.sharedInstance.persistent;
        int id = IDUtility.playerBasePersistent.id.id;
        HashSet<PersistentEntity> candidatesOriginal = contextP.GetEntitiesWithEntityLinkPersistentParent(id);
        pilotsCandidates.Clear();
        pilotsSelected.Clear();
        foreach (PersistentEntity entity in candidatesOriginal)
        {
            // Only enabled, undestroyed children that carry the pilot tag and are neither deceased
            // nor ejected become candidates.
            if (entity != null && entity.isEnabled && !entity.isDestroyed)
            {
                if (entity.isPilotTag && !entity.isDeceased && !entity.isEjected)
                {
                    this.pilotsCandidates.Add(entity);
                }
            }
        }

        int iter = 0;
        // Each pick is removed from the candidates, so no pilot is drawn twice. The loop ends at
        // four picks or when candidates run out.
        while (pilotsCandidates.Count > 0 && pilotsSelected.Count < 4)
        {
            int index = Random.Range(0, this.pilotsCandidates.Count);
            PersistentEntity pilotToMove = pilotsCandidates[index];
            pilotsCandidates.RemoveAt(index);
            pilotsSelected.Add(pilotToMove);

            TextUtility.GetPilotIdentificationText(pilotToMove, out string m, out string n); 
            iter++;
            if (iter > 100)
            {
                Debug.LogWarning("Failed to randomly select pilots");
                break;
            }
        }

        for (int i = 0; i < viewsPilots.Count; i++)
        {
            PilotViewBase view = this.viewsPilots[i];
            // Views beyond the number of selected pilots receive null.
            PersistentEntity pilot = i.IsValidIndex(pilotsSelected) ? this.pilotsSelected[i] : null;
            this.UpdateViewFromPilot(view, pilot, i);
        }
    }

    public void RefreshPilotAnimations()
    {
        for (int i = 0; i < this.viewsPilots.Count; i++)
        {
            PilotViewBase view = this.viewsPilots[i];
            view.RefreshAnimations();
        }
    }

    public void RedrawPilot(PersistentEntity pilot)
    {
        if (pilot == null) { return; }
        for (int i = 0; i < pilotsSelected.Count; i++)
        {
            PersistentEntity pilotSelected = pilotsSelected[i];
            // Matches by id and stops at the first hit. A pilot that is not selected, or whose
            // index has no view, leaves every view unchanged.
            if (pilotsSelected != null && pilotSelected.id.id == pilot.id.id)
            {
                if (!i.IsValidIndex(this.viewsPilots))
                {
                    break;
                }

                PilotViewBase view = this.viewsPilots[i];
                this.UpdateViewFromPilot(view, pilot, i);
                break;
            }
        }
    }

    private void UpdateViewFromPilot(PilotViewBase view, PersistentEntity pilot, int index)
    {
        view.OnPilotChangedBase(pilot, -1f, index);
    }
}
