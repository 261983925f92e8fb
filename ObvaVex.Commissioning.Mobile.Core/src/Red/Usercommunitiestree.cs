namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// A community of the user in the Red cloud, with its sub-communities and its plants (names as in the JSON).
    /// </summary>
    public class Usercommunitiestree
    {
        public string communityId { get; set; }

        public string communityName { get; set; }

        public Usercommunitiestree[] children { get; set; }

        public Communityplant[] communityPlants { get; set; }
    }

    /// <summary>
    /// A plant of a community (names as in the JSON).
    /// </summary>
    public class Communityplant
    {
        public string code { get; set; }

        public string description { get; set; }
    }
}
