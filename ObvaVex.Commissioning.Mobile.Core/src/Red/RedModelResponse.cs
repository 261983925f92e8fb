using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// The models list (models.json) downloaded from the content manager for the Red tenant.
    /// </summary>
    public class RedModelResponse
    {
        /// <summary>The models a gateway can drive.</summary>
        public IEnumerable<RedModel> models { get; set; } = new List<RedModel>();
    }
}
