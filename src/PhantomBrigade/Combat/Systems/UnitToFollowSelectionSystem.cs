/*
 * Collects input entities flagged for confirm, cancel or camera move. Its Execute body is empty,
 * so collected entities are consumed and nothing else happens.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
    public class UnitToFollowSelectionSystem : ReactiveSystem<InputEntity>
    {
        private readonly InputContext input;

        public UnitToFollowSelectionSystem(Contexts contexts) : base(contexts.input)
        {
            input = contexts.input;
        }

        protected override ICollector<InputEntity> GetTrigger(IContext<InputEntity> context)
        {
            return context.CreateCollector
            (
                InputMatcher.AnyOf(InputMatcher.ActionConfirm, InputMatcher.ActionCancel, InputMatcher.ActionCameraMove)
            );
        }

        protected override bool Filter(InputEntity entity)
        {
            return entity.isActionConfirm || entity.isActionCancel || entity.isActionCameraMove;
        }

        protected override void Execute(List<InputEntity> entities)
        {
        }
    }
}
