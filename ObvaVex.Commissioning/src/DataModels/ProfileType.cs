namespace ObvaVex.Commissioning.DataModels {

    /// <summary>
    /// The use of a profile.
    /// </summary>
    public enum ProfileType {
        /// <summary>
        /// A profile of parameters (what a user can see and edit).
        /// </summary>
        Standard,
        /// <summary>
        /// The profile that decides which parameters the user interface shows.
        /// </summary>
        UI,
    }
}
