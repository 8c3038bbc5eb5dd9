/*
 * Connects Unity physics contacts to a combat entity stored by ID. LinkBoxCollision links the
 * entity, sets up a kinematic trigger box and rigidbody on this object and records that rigidbody
 * on the entity. Unity's trigger callback creates a new combat entity describing each contact. The
 * collision callback instead writes the same kinds of components onto the linked entity itself.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Combat.View
{
    public class PhysicsLinkView : MonoBehaviour, PhantomBrigade.Linking.IOnDestroyLink, PhantomBrigade.Linking.ICombatEntityLink
    {
        private int linkedCombatEntityID = IDUtility.invalidID;

        public void LinkBoxCollision(Vector3 center, Vector3 halfSize, CombatEntity entity)
        {
            OnLink(entity);

            // Existing BoxCollider and Rigidbody components are reused, so calling again
            // reconfigures them rather than adding duplicates.
            BoxCollider boxCollider = GetComponent<BoxCollider>();
            if (boxCollider == null)
                boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.center = center;
            boxCollider.size = halfSize;
            boxCollider.isTrigger = true;

            Rigidbody rigidbody = GetComponent<Rigidbody>();
            if (rigidbody == null)
                rigidbody = gameObject.AddComponent<Rigidbody>();
            rigidbody.mass = 0.1f;                                              // Minimum mass
            // A kinematic body moves only through its transform and ignores forces and gravity,
            // yet Unity still reports trigger contacts for it.
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
            rigidbody.interpolation = RigidbodyInterpolation.None;              // No interpolation because it greatly increases collider lag
            rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

            // Keep track of the dependent rigidbody for *queries only*, physics mutations could be out of sync
            entity.ReplaceDependentRigidbody(rigidbody);
        }

        private void OnTriggerEnter(Collider other)
        {
            CombatEntity entity = GetLinkedCombatEntity();
            if (entity == null)
                return;

            CombatEntity entityShooter = entity;

            // Each trigger entry makes its own entity, so two overlaps in one physics step produce
            // two collision entities.
            CombatEntity entityCollision = Contexts.sharedInstance.combat.CreateEntity();
            entityCollision.CollisionEnter = true;
            entityCollision.ReplaceCollisionSource(entity.id.id);

            PhantomBrigade.Linking.ICombatEntityLink otherLinkedEntity = Utilities.GetComponentInChildOrParent<PhantomBrigade.Linking.ICombatEntityLink>(other.transform);
            CombatEntity entityCollided = null;
            if (otherLinkedEntity != null)
                entityCollided = otherLinkedEntity.GetLinkedCombatEntity();
               
            if (entityCollided != null)
            {
                entityCollision.ReplaceCollidedEntity(entityCollided.id.id);
            }

            entityCollision.ReplaceCollisionOther(other.transform);

            Vector3 relativeVelocity = Vector3.zero;
            float deltaTime = Contexts.sharedInstance.combat.simulationDeltaTime.f;
            if (entityShooter.hasPosition && entityShooter.hasPreviousPosition)
            {
                // Velocity is estimated from the position delta over the simulation step: moving
                // 0.5 units in a 0.02 step gives 25 units per second.
                relativeVelocity = (entityShooter.position.v - entityShooter.previousPosition.v) / deltaTime;
            }
            entityCollision.ReplaceCollisionRelativeVelocity(relativeVelocity);

            // The contact point is the point on the other collider closest to the entity's
            // position; the normal is taken from the other object's pivot toward that point.
            Vector3 contactPoint = other.ClosestPoint(entityShooter.position.v);
            Vector3 contactNormal = Utilities.GetDirection(other.transform.position, contactPoint);
            entityCollision.ReplaceCollisionContactPoint(contactPoint, contactNormal);
        }

        private void OnCollisionEnter(Collision collision)
        {
            CombatEntity entity = GetLinkedCombatEntity();
            if (entity == null)
                return;

            // Writes onto the linked entity itself, so a later collision replaces the values from
            // an earlier one.
            CombatEntity entityCollision = entity;
            entityCollision.CollisionEnter = true;
            entityCollision.ReplaceCollisionSource(entity.id.id);

            PhantomBrigade.Linking.ICombatEntityLink otherLinkedEntity = Utilities.GetComponentInChildOrParent<PhantomBrigade.Linking.ICombatEntityLink>(collision.collider.transform);
            CombatEntity entityCollided = null;
            if (otherLinkedEntity != null)
                entityCollided = otherLinkedEntity.GetLinkedCombatEntity();

            if (entityCollided != null)
            {
                entityCollision.ReplaceCollidedEntity(entityCollided.id.id);
            }

            entityCollision.ReplaceCollisionOther(collision.collider.transform);
            entityCollision.ReplaceCollisionRelativeVelocity(collision.relativeVelocity);
            entityCollision.ReplaceCollisionImpulse(collision.impulse);
            // Only the first contact point and its normal are recorded.
            entityCollision.ReplaceCollisionContactPoint(collision.contacts[0].point, collision.contacts[0].normal);
        }

        public void OnDestroyLink()
        {
            Destroy(gameObject);
        }

        public CombatEntity GetLinkedCombatEntity()
        {
            return IDUtility.GetCombatEntity(linkedCombatEntityID);
        }

        public void OnLink(CombatEntity unitCombat)
        {
            // A null entity stores the invalid ID, so later lookups through GetLinkedCombatEntity
            // do not resolve to an entity.
            linkedCombatEntityID = unitCombat != null ? unitCombat.id.id : IDUtility.invalidID;
        }
    }
}
