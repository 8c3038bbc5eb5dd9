namespace PhantomBrigade.Data
{
    /// <summary>
    /// A level of overworld weather: it applies up to its threshold of the weather value, and
    /// scales the vision of the player and of enemies; shown with its icon.
    /// </summary>
    public class WeatherLevel
    {
        public string key;
        public float threshold;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        public float visionMultiplierPlayer = 1f;
        public float visionMultiplierEnemy = 1f;
    }
}
