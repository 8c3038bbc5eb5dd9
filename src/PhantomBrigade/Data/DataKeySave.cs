/*
 * Entitas component holding one string, tagged Unique and Persistent.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Data
{
    [Unique, Persistent]
    public sealed class DataKeySave : IComponent
    {
        public string s;
    }
}
