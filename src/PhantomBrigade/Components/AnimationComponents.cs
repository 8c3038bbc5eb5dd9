using PhantomBrigade.Functions;
using Unity.Entities;

namespace PhantomBrigade.Components
{
}
