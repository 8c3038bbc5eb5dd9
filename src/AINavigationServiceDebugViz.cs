/*
 * Fetches a navigation cost table from the shared navigation service at this object's position. It
 * can also move itself onto the selected combat unit.
 */
using PhantomBrigade;
using PhantomBrigade.AI;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AINavigationServiceDebugViz : MonoBehaviour
{
    public bool m_movementRestricted;
    AINavCostTable m_table;

    void Fetch()
    {
        // Queries at the current transform position, so a snap done beforehand changes the area
        // the table covers.
        m_table = AINavigationService.ins.GetCostGraph(transform.position, m_movementRestricted);
    }

    void SnapToSelected()
    {
        CombatEntity combatEntity = IDUtility.GetSelectedCombatEntity();
        // With no unit selected the object stays where it is.
        if (combatEntity == null)
            return;

        transform.position = combatEntity.position.v;
    }
}
