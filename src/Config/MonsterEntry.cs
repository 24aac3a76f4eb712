namespace MonsterRoulette.Config
{
    /// <summary>
    /// One line of the monster config: the monster's name, its weight and whether it is used.
    ///
    /// Weight decides how likely the roulette is to land on that monster.
    /// </summary>
    public class MonsterEntry
    {
        public string name = "";
        public float weight = 1f;
        public bool enabled = true;

        /// <summary>
        /// Leaves the name empty, weight at 1 and enabled true.
        /// </summary>
        public MonsterEntry()
        {
        }

        /// <summary>
        /// Sets only name and weight; enabled keeps its default of true.
        /// </summary>
        public MonsterEntry(string name, float weight = 1f)
        {
            this.name = name;
            this.weight = weight;
        }
    }
}
