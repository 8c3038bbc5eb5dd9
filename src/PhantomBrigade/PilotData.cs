/*
 * Serializable record of a pilot's full name plus its given and family parts.
 */
namespace PhantomBrigade
{
    [System.Serializable]
    public class PilotData
    {
        public string name;
        public string givenName;
        public string familyName;
    }
}
